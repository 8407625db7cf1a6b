/*
 * Plain data for one popup award: an id, an amount and a fragment flag.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using XLua;

[ReflectionUse]
[Hotfix(HotfixFlag.Stateless)]
public class AwardsPopupBean
{
    public int id;
    public int count;
    public bool isFlowerFragme;
}
