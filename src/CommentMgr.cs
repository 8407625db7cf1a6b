/*
 * Panel shell for the comment view, as its own summary states: both Init overloads forward
 * unchanged to CommentUI. The panel stack's lifecycle hooks show either the close button or the
 * back button, depending on whether there is a layer to return to, and BackHide clears CommentUI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using XLua;

/// <summary>
/// 相关全局API全部放中间体，如无要求，UI或部件里不可直接调用全局API类
/// </summary>

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class CommentMgr : MonoBehaviour, IPanelUIBase {
    public Button btnClose;
    public Button btnBack;
    public CommentUI commentUI;

    #region 面板的显示
    public void Init(Feed1Bean feed, AccountBean account, Action callback, bool isArticle) {
        commentUI.Init(feed, account, callback, isArticle);
    }

    public void Init(Feed1Bean feed, AccountBean account, List<Comment1Bean> comments, long replyId, int lastNum) {
        commentUI.Init(feed, account, comments, replyId, lastNum);
    }
    #endregion

    public void OnClickClose() {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePanel();
    }

    public void OnClickHelp() {
        MainUI.Instance.ShowFaq(10201);
    }

    #region 面板生命周期
    /// <summary>
    /// 层级最上级
    /// 仅在第一个打开
    /// </summary>
    public void SkipShow(bool isBack) {
        // Exactly one of the two buttons is visible: back when isBack is true, close otherwise.
        btnClose.gameObject.SetActive(!isBack);
        btnBack.gameObject.SetActive(isBack);
    }

    /// <summary>
    /// 隐藏
    /// 仅在最后一层关闭
    /// </summary>
    public void SkipHide() {
    }

    /// <summary>
    /// 层级回退
    /// 回退到该层级时
    /// </summary>
    public void BackShow(bool isBack) {
        btnClose.gameObject.SetActive(!isBack);
        btnBack.gameObject.SetActive(isBack);
    }

    /// <summary>
    /// 下退    
    /// 仅在最后一层关闭
    /// </summary>
    public void BackHide() {
        // Clearing runs only here, when the panel is backed out of. SkipHide leaves CommentUI's
        // contents in place.
        commentUI.Clean();
    }
    #endregion
}
