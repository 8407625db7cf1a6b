/*
 * Comment-detail panel that passes its data straight to Comment2UI. The skip and back hooks show
 * either the close button or the back button, never both. Leaving through BackHide clears the
 * comment UI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class Comment2Mgr : MonoBehaviour, IPanelUIBase
{
	public Button btnClose;

	public Button btnBack;

	public Comment2UI commentUI;

	/// <summary>
	/// This overload has an empty body and ignores every argument.
	/// </summary>
	public void Init(Feed1Bean feed, Comment1Bean comment, AccountBean account, Action<List<Comment1Bean>> callback)
	{
	}

	public void Init(Feed1Bean feed, Comment1Bean comment, AccountBean worksAccount, List<Comment1Bean> comments, long replyId, int lastNum, string txt)
	{
		commentUI.Init(feed, comment, worksAccount, comments, replyId, lastNum, txt);
	}

	public void OnClickClose()
	{
		MusicTool.Instance.PlaySound();
		MainUI.Instance.HidePanel();
	}

	public void OnClickHelp()
	{
		MainUI.Instance.ShowFaq(10201);
	}

	public void SkipShow(bool isBack)
	{
		btnClose.gameObject.SetActive(!isBack);
		btnBack.gameObject.SetActive(isBack);
	}

	public void SkipHide()
	{
	}

	public void BackShow(bool isBack)
	{
		btnClose.gameObject.SetActive(!isBack);
		btnBack.gameObject.SetActive(isBack);
	}

	public void BackHide()
	{
		commentUI.Clean();
	}
}
