/*
 * Hosts a FollowerUI list and forwards Init and its callback to it. The navigation hooks choose
 * between the close and back buttons, and BackHide clears the list through FollowerUI.Clean.
 */
using UnityEngine.UI;
using System;
using UnityEngine;
using XLua;
using UnityEngine.SceneManagement;

[ReflectionUse]
[Hotfix(HotfixFlag.Stateless)]
//粉丝/关注
public class FollowerPanelMgr : MonoBehaviour, IPanelUIBase
{
    public Button btnClose;
    public Button btnBack;
    public FollowerUI followerUI;

    [SerializeField]
    private Action<int> fansCount;  
    //界面初始化
    public void Init(AccountBean account, Action<int> callback = null)
    {
        followerUI.Init(account, callback);
    }

    //点击关闭界面
    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePanel();
    }
    //点击显示帮助
    public void OnClickHelp()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowFaq(10901);
    }
    //跳面板处理(判断back或者close)
    public void SkipShow(bool isBack)
    {
        // Exactly one of the close and back buttons is visible, depending on how the panel was
        // reached.
        btnClose.gameObject.SetActive(!isBack);
        btnBack.gameObject.SetActive(isBack);
    }
    public void SkipHide()
    {
    }
    //返回显示时的处理(判断back或者close)
    public void BackShow(bool isBack)
    {
        btnClose.gameObject.SetActive(!isBack);
        btnBack.gameObject.SetActive(isBack);
    }
    public void BackHide()
    {
        // Clearing here means the next Init starts from an empty list.
        followerUI.Clean();
    }
}
