/*
 * Runs a panel with three tabs, for news, ranking and messages, each selected by a toggle. Each
 * tab handler shows its own GameObject and hides the other two, then either initializes that tab's
 * UI on the first true call or scrolls it to the top on a repeated one. Init clears the tab flags,
 * sends a "feed" message, opens the news tab and refreshes the message red dot. The show methods
 * subscribe MsgRedEvent to PlayerData.OnMsgTimeChange, and the hide methods and OnDestroy
 * unsubscribe it. BackHide also cleans all three tab UIs.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[XLua.Hotfix(XLua.HotfixFlag.Stateless), XLua.ReflectionUse]
public class NewsPanelMgr : MonoBehaviour, IPanelUIBase
{
    public Button btnClose = default;
    public Button btnBack = default;

    public Toggle togFirst = default;
    public Toggle msgRank = default;
    public Toggle togRank = default;

    public NewsUI newsUI = default;
    public RankingUI rankingUI = default;
    public MessageUI messageUI = default;

    public GameObject newsGo = default;
    public GameObject rankingGo = default;
    public GameObject messageGo = default;

    public GameObject msgRedGo = default;

    /// <summary>
    /// Each flag holds the last isOn value its handler received, so a true call on a tab already
    /// marked on counts as a repeat tap.
    /// </summary>
    private bool isOnNews;
    private bool isOnRank;
    private bool isOnMsg;

    private int helpId;


    #region HEAD-INIT

    /// <summary>
    /// Set when OnClickNews runs the guide step, and passed to newsUI.Init so the news list does
    /// not reopen this panel during the guide.
    /// </summary>
    private bool isGuide;

    #endregion

    // 初始化
    public void Init()
    {
        #region INIT-AFTER
        isGuide = false;
        #endregion

        // Cleared before the tabs are opened so each handler treats its tab as not yet shown.
        isOnNews = false;
        isOnRank = false;
        isOnMsg = false;

        togFirst.isOn = true;
        msgRank.isOn = false;
        togRank.isOn = false;

        // Keeps the FAQ id that OnClickHelp opens in step with the selected tab; the news and
        // message tabs share this value and the ranking tab uses its own.
        helpId = 10201;

        NetWork.Instance.SendMsg("feed", 0);

        OnClickNews(true);
        MsgRedEvent();
    }

    // 新作品展示
    public void OnClickNews(bool isOn)
    {
        #region OnClickNews-INIT-BEFORE

        // Guide progress is a character string in which position 5 set to '2' marks this step
        // done. Otherwise that character is replaced with '2' and guideDate is rebuilt, and only
        // then is it saved to PlayerPrefs under a key holding the user id and sent to the server,
        // so both store the updated value.
        if (PlayerData.Instance.guideDate1[5] != '2')
        {
            isGuide = true;
            string newGuide = PlayerData.Instance.guideDate1.Remove(5, 1).Insert(5, "2");
            PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(newGuide, 1);
            PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
            GuideMgr.Instance.SendMessage();
            // The named options of this call (arrow, image alpha...) do not exist on GuideMgr.
            GuideMgr.Instance.InitFullScreenType(1, false, new List<int> { 20172 });
            //服务器记录引导数据
            NetWork.Instance.NetWortRequest("info_guide", JsonUtility.ToJson(new NormalInfoSend()
            {
                value = 98,
                msg = PlayerData.Instance.guideDate.ToString()
            }), (x) => { });
        }
        #endregion
        MusicTool.Instance.PlaySound();

        // An off-to-on call shows this tab and initializes it, an on-to-on call scrolls to top,
        // and a false call only records the flag. For example, tapping news twice runs newsUI.Init
        // first and ToTop second.
        if (!isOnNews && isOn)
        {
            newsGo.SetActive(true);
            rankingGo.SetActive(false);
            messageGo.SetActive(false);

            newsUI.Init(isGuide);
            helpId = 10201;
        }
        else if (isOnNews && isOn)
        {
            newsUI.ToTop();
        }

        isOnNews = isOn;
    }

    // 排行榜展示
    public void OnClickRanking(bool isOn)
    {
        MusicTool.Instance.PlaySound();

        if (!isOnRank && isOn)
        {
            newsGo.SetActive(false);
            rankingGo.SetActive(true);
            messageGo.SetActive(false);

            rankingUI.Init();
            helpId = 11001;
        }
        else if (isOnRank && isOn)
        {
            rankingUI.ToTop();
        }

        isOnRank = isOn;
    }

    // 消息展示
    public void OnClickMessage(bool isOn)
    {
        MusicTool.Instance.PlaySound();

        if (!isOnMsg && isOn)
        {
            newsGo.SetActive(false);
            rankingGo.SetActive(false);
            messageGo.SetActive(true);

            messageUI.Init();
            helpId = 10201;
        }
        else if (isOnMsg && isOn)
        {
            messageUI.ToTop();
        }

        isOnMsg = isOn;

        // The message flag is set only when this tab turns on; OnClickClose clears it. The red dot
        // is refreshed after the flag changes.
        if (isOn)
        {
            DataCache.Instance.isMessage = true;
        }

        MsgRedEvent();

    }

    private void MsgRedEvent()
    {
        // The red dot object is optional, so the refresh is skipped when it is unassigned.
        if (msgRedGo != null)
        {
            msgRedGo.SetActive(DataCache.Instance.GetMsgRed());
        }
    }

    // 关闭按钮
    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePanel();
        rankingUI.haveInit = false;
        DataCache.Instance.isMessage = false;
    }

    // 帮助按钮
    public void OnClickHelp()
    {
        MainUI.Instance.ShowFaq(helpId);
    }

    public void SkipShow(bool isBack)
    {
        #region SkipShow-INIT-AFTER
        // Each show adds the handler once, so every show must be matched by SkipHide, BackHide or
        // OnDestroy, or MsgRedEvent will run several times per event.
        PlayerData.Instance.OnMsgTimeChange += MsgRedEvent;
        #endregion
        btnClose.gameObject.SetActive(!isBack);
        btnBack.gameObject.SetActive(isBack);
    }

    public void SkipHide()
    {
        #region SkipHide-INIT-AFTER
        PlayerData.Instance.OnMsgTimeChange -= MsgRedEvent;
        #endregion
    }

    public void BackShow(bool isBack)
    {
        #region BackShow-INIT-AFTER
        PlayerData.Instance.OnMsgTimeChange += MsgRedEvent;
        #endregion
        btnClose.gameObject.SetActive(!isBack);
        btnBack.gameObject.SetActive(isBack);
    }

    public void BackHide()
    {
        #region BackHide-INIT-AFTER
        PlayerData.Instance.OnMsgTimeChange -= MsgRedEvent;
        #endregion

        // Emptying the news list here makes the next NewsUI.Init fetch the whole list again.
        newsUI.Clean();
        rankingUI.Clean();
        messageUI.Clean();
    }

    void OnDestroy()
    {
        #region OnDestroy-INIT-AFTER
        PlayerData.Instance.OnMsgTimeChange -= MsgRedEvent;
        #endregion
    }

}
