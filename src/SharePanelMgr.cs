/*
 * Wraps ShareUI in a panel. Init forwards its arguments with count and worksId swapped into
 * ShareUI's order, the show hooks choose between the close and back buttons, and BackHide clears
 * the list cells.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class SharePanelMgr : MonoBehaviour, IPanelUIBase
{
    public Button btnClose;
    public Button btnBack;

    public ShareUI shareUI;

    public void Init(long worksId, int count, Action<int> callback = null)
    {
        shareUI.Init(count, worksId, callback);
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

    public void SkipShow(bool isBack)
    {
        // Exactly one of the two buttons is visible: back when isBack is true, close otherwise.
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
        shareUI.Clean();
    }
}
