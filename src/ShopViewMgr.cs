/*
 * Plain shop view that keeps all of ShopViewCore's behaviour. Its Init only forwards to the base,
 * with the close callback and slider made optional.
 */
using UnityEngine;
using System;
using DG.Tweening;
using UnityEngine.UI;
using XLua;

[XLua.ReflectionUse]
[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
public class ShopViewMgr : ShopViewCore
{
	public override void Init(MissionMeta missionMeta, TypeIconMeta typeIconMeta, Action<bool> finishCallback, Action closeCallback = null, MissionSlider slider = null)
	{
		base.Init(missionMeta, typeIconMeta, finishCallback, closeCallback, slider);
	}
}
