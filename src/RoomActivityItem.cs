/*
 * Shows one activity mission card. It loads the scene picture remotely and sets buttons and
 * countdown texts from a state derived from finish records, the mission's time window and a
 * PlayerPrefs key. From the card the player can open the design view or an info popup. Init must
 * run first: it stores the mission, the TypeIconMeta for its first scene entry, a callback, and a
 * popup RectTransform that EnterDesign moves between the full-panel and popup roots. RefreshPopup
 * is handed to the design view, and it brings that popup back into view before running the
 * callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// 活动关卡
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class RoomActivityItem : MonoBehaviour
{

    [SerializeField] private GameObject designBtnGo;
    [SerializeField] private GameObject designInGo;
    [SerializeField] private GameObject notStartBtnGo;
    [SerializeField] private GameObject expiredGo;
    [SerializeField] private GameObject labelGo;
    [SerializeField] private GameObject loadingGo;

    [SerializeField] private GameObject infoPrefab;

    [SerializeField] private Text txtNotStart;
    [SerializeField] private Text txtEndTime;
    [SerializeField] private RawImage rawScene;

    private MissionMeta mission;
    private TypeIconMeta typeIcon;
    private Action callback;
    /// <summary>
    /// Popup that EnterDesign re-parents under the full-panel root while the design view loads, and
    /// under the popup root once loading reports back.
    /// </summary>
    private RectTransform popupRt;

    /// <summary>
    /// Failed design loads since the last OnClickDesign; it is reset there and compared with 1 to
    /// pick the retry popup.
    /// </summary>
    private int errorNum;

    public void Init(MissionMeta mission, Action callback, RectTransform popupRt)
    {
        this.mission = mission;
        // Only the first scene entry picks the icon, so Scene must be non-empty.
        typeIcon = TypeIconMeta.Get(mission.Scene[0]);
        this.callback = callback;
        this.popupRt = popupRt;
        InitScene();
        InitMissionState();
    }

    //<-----初始化场景
    private void InitScene()
    {
        loadingGo.SetActive(true);
        // Clearing the texture stops a reused item from showing the previous mission's picture
        // while the new one loads.
        rawScene.texture = null;
        RemoteTextureManager.Instance.AddScenePicTask(typeIcon.MissionScene, rawScene.gameObject, (tex) =>
        {
            loadingGo.SetActive(false);
            rawScene.texture = tex;
        });
    }

    //<-----初始化关卡状态
    public void InitMissionState()
    {
        int state = GetMissionState();
        // States 1 and 2 both show the design button; state 2 also shows designInGo.
        designBtnGo.SetActive(state == 1 || state == 2);
        designInGo.SetActive(state == 2);
        notStartBtnGo.SetActive(state == 0);
        expiredGo.SetActive(state == 4);
        labelGo.SetActive(state == 3);

        // Both countdown texts are filled in every state; only which objects are visible differs.
        string time1 = GlobalTools.CountDown(mission.GetStartTimeRemaining());
        txtNotStart.text = string.Format(TextContentMeta.GetText(11215), time1);

        string time2 = GlobalTools.CountDown(mission.GetMissionTimeRemaining());
        txtEndTime.text = string.Format(TextContentMeta.GetText(11488), time2);
    }

    //<-----获取关卡设计状态0-未开始、1-可以开始设计、2-继续开始设计、3-已完成、4-已过期
    private int GetMissionState()
    {
        // A finish record is checked before time, so a finished mission reads 3 even after it
        // expires.
        if (PlayerData.Instance.MissionFinish(mission.MissionId) != 0)
        {
            return 3;
        }

        // Outside the mission window, a remaining time of zero or less means expired (4);
        // otherwise the mission has not started (0).
        if (!mission.IsMissionNow())
        {
            if (mission.GetMissionTimeRemaining() <= 0)
            {
                return 4;
            }
            return 0;
        }

        // The key joins user id and mission id, e.g. user 42 and mission 1001 give "42-1001"; if
        // it exists the state is 2, else 1.
        if (PlayerPrefs.HasKey(string.Format("{0}-{1}", PlayerData.Instance.UserId, mission.MissionId)))
        {
            return 2;
        }
        return 1;
    }

    //<-----进入关卡设计
    private void EnterDesign()
    {
        // Time is checked again at click time, since the shown state may be stale after the
        // mission ends.
        if (mission.GetMissionTimeRemaining() <= 0)
        {
            GuideMgr.Instance.LightHint(14013);
        }
        else
        {
            MainUI.Instance.LoadingStart();
            // Type icons with MissionId below 30000 open ShopViewMgr, others ShopViewFullMgr; both
            // branches pass the same callbacks.
            if (typeIcon.MissionId < 30000)
            {
                MainUI.Instance.ShowFullPanel<ShopViewMgr>(false, false).Init(mission, typeIcon, (finish) =>
                {
                    MainUI.Instance.LoadingEnd();
                    // On failure the popup and shadow go back under the popup root and an error is
                    // reported. The first failure shows a plain retry popup, and later ones show a
                    // popup with a help action. Both retry through EnterDesign without resetting
                    // errorNum.
                    if (!finish)
                    {
                        MainUI.Instance.popUpShadow.rectTransform.parent = MainUI.Instance.popupRoot;
                        popupRt.parent = MainUI.Instance.popupRoot;
                        errorNum++;
                        NetWork.Instance.SendError(923, string.Empty, 1);
                        if (errorNum > 1)
                        {
                            CommonPopupMgr.Instance.ShowErrorPopup(13132, 13133, 12011, 12002, 12106, () => { EnterDesign(); },
                                null, () =>
                                {
                                    CommonPopupMgr.Instance.ShowHelp(13140, 13141);
                                }, null);
                        }
                        else
                        {
                            CommonPopupMgr.Instance.ShowPopup(13036, 13037, 12011, 12002, () => { EnterDesign(); },
                                null, null);
                        }
                    }
                    else
                    {
                        // On success both stay under the popup root but sit 10000 units to the
                        // side until RefreshPopup sets them back to zero.
                        MainUI.Instance.popUpShadow.rectTransform.parent = MainUI.Instance.popupRoot;
                        popupRt.parent = MainUI.Instance.popupRoot;
                        popupRt.anchoredPosition = new Vector2(10000, 0);
                        MainUI.Instance.popUpShadow.rectTransform.anchoredPosition = new Vector2(10000, 0);
                    }
                }, RefreshPopup, null);
            }
            else
            {
                MainUI.Instance.ShowFullPanel<ShopViewFullMgr>(false, false).Init(mission, typeIcon, (finish) =>
                {
                    MainUI.Instance.LoadingEnd();
                    if (!finish)
                    {
                        MainUI.Instance.popUpShadow.rectTransform.parent = MainUI.Instance.popupRoot;
                        popupRt.parent = MainUI.Instance.popupRoot;
                        errorNum++;
                        NetWork.Instance.SendError(923, string.Empty, 1);
                        if (errorNum > 1)
                        {
                            CommonPopupMgr.Instance.ShowErrorPopup(13132, 13133, 12011, 12002, 12106, () => { EnterDesign(); },
                                null, () =>
                                {
                                    CommonPopupMgr.Instance.ShowHelp(13140, 13141);
                                }, null);
                        }
                        else
                        {
                            CommonPopupMgr.Instance.ShowPopup(13036, 13037, 12011, 12002, () => { EnterDesign(); },
                                null, null);
                        }
                    }
                    else
                    {
                        MainUI.Instance.popUpShadow.rectTransform.parent = MainUI.Instance.popupRoot;
                        popupRt.parent = MainUI.Instance.popupRoot;
                        popupRt.anchoredPosition = new Vector2(10000, 0);
                        MainUI.Instance.popUpShadow.rectTransform.anchoredPosition = new Vector2(10000, 0);
                    }
                }, RefreshPopup, null);
            }
            // These run once the view's Init call returns, placing the popup and shadow first
            // among the full-panel root's children, so that later siblings draw over them.
            popupRt.parent = MainUI.Instance.fullPanelRoot;
            popupRt.SetAsFirstSibling();
            MainUI.Instance.popUpShadow.rectTransform.parent = MainUI.Instance.fullPanelRoot;
            MainUI.Instance.popUpShadow.rectTransform.SetAsFirstSibling();
        }
    }

    //<-----刷新弹窗
    private void RefreshPopup()
    {
        // Undoes the offset set on success. The shadow is switched on with black at alpha 128 only
        // if it was hidden, and the popup is then moved to the top.
        popupRt.anchoredPosition = Vector2.zero;
        MainUI.Instance.popUpShadow.rectTransform.anchoredPosition = Vector2.zero;
        if (!MainUI.Instance.popUpShadow.gameObject.activeSelf)
        {
            MainUI.Instance.popUpShadow.gameObject.SetActive(true);
            MainUI.Instance.popUpShadow.GetComponent<Image>().color = new Color32(0, 0, 0, 128);
        }
        popupRt.transform.SetAsLastSibling();
        if (callback != null)
        {
            callback();
        }
    }

    //<-----更新一帧，再显示弹窗
    private IEnumerator UpdateOneFrameForPopup(GameObject popup)
    {
        (popup.transform as RectTransform).localScale = Vector3.zero;
        // The popup stays at zero scale until the end of this frame, when ShowPopup2 displays it.
        yield return new WaitForEndOfFrame();
        MainUI.Instance.ShowPopup2(popup, null, null);
    }

    //<-----点击设计
    public void OnClickDesign()
    {
        MusicTool.Instance.PlaySound();
        // A user click starts a fresh error count; retries from the error popups call EnterDesign
        // directly and keep counting.
        errorNum = 0;
        EnterDesign();
    }

    //<-----点击未开始
    public void OnClickNotDesign()
    {
        // Only plays the click sound; the not-started button has no other action.
        MusicTool.Instance.PlaySound();
    }

    //<-----点击信息
    public void OnClickInfo()
    {
        MusicTool.Instance.PlaySound();
        GameObject view = Instantiate(infoPrefab, MainUI.Instance.popupRoot);
        view.GetComponent<RoomInfoPopupMgr>().Init(mission);
        // The coroutine runs on this item, so disabling the item before the frame ends stops the
        // popup from being shown.
        StartCoroutine(UpdateOneFrameForPopup(view));
    }

    //<-----立绘不再渲染
    private void OnDisable()
    {
        if (RemoteTextureManager.Instance != null)
        {
            // Cancels a pending picture load using the raw image's GameObject, the same key
            // InitScene registered it under.
            RemoteTextureManager.Instance.CancelTask(rawScene.gameObject);
        }
    }

}
