/*
 * Hosts the like list: Init passes its arguments on to LikeUI, and the show callbacks switch
 * between the close and back buttons depending on how the panel was reached.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless), ReflectionUse]
public class LikePanelMgr : MonoBehaviour, IPanelUIBase
{
    public Button btnClose, btnBack;

    public LikeUI likeUI;

    /// <summary>
    /// 界面初始化
    /// </summary>
    public void Init(long worksId, int count, int isComment, Action<int> callback = null, long replyID = 0)
    {
        // The arguments are reordered to fit LikeUI.Init, which takes count first and worksId
        // second.
        likeUI.Init(count, worksId, callback, isComment, replyID);
    }

    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePanel();
    }

    public void OnClickHelp()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowFaq(10201);
    }

    /// <summary>
    /// 展示隐藏特定功能界面
    /// </summary>
    /// <param name="isBack">true触控点击的是返回按键</param>
    public void SkipShow(bool isBack)
    {
        // Exactly one of the two buttons is visible: back when reached through a back press, close
        // otherwise.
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
        // Leaving by back destroys the list's cells through LikeUI.Clean.
        likeUI.Clean();
    }
}
