/*
 * Drives the tutorial overlays: paged full-screen text, numbered "space" panels placed around UI
 * elements, a rename panel, a furniture reward popup and a rate-us prompt, most of them voiced by
 * a clip loaded from Resources under music/Guide/. Progress lives in PlayerData's guide string,
 * whose sections guideDate1, guideDate2 and guideDate3 are edited one character at a time,
 * rejoined by ConnetGuideData and saved to PlayerPrefs under "Guide" plus the user id; SendPoint
 * and SendType also report the new string through an info_guide request. The full-screen flow
 * shares proIndex, contentList and endCallback. InitFullScreenType stores the callback and shows
 * contentList[proIndex], BackFunc wires the button, plays the voice and advances proIndex, and
 * FullGuideClick either shows the next page or hides the panels, resets that state and calls the
 * callback. The first Awake sets the static Instance, and OnDestroy clears it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;
using DG.Tweening;
using XLua;
using System.Collections;

[ReflectionUse]
[Hotfix(HotfixFlag.Stateless)]
public class GuideMgr : MonoBehaviour
{
    public static class GuideType { public const int Furniture = 1; } // guide string section numbers of PlayerData.ConnetGuideData
    /// <summary>
    /// Any assignment, true or false, stops the voice if a clip is loaded; the assigned value is
    /// not read and there is no getter.
    /// </summary>
    public bool playLogue
    {
        set
        {
            if (monologue.clip!=null)
            {
                monologue.Stop();
            }
        }
    }

    /// <summary>
    /// Panels are addressed by 1-based number through InitSpace, so panel n is element n-1. Each
    /// needs an "Image" child whose first child carries a SetText, because its TextNumber names the
    /// voice clip.
    /// </summary>
    [SerializeField] List<GameObject> spaceGuideList;

    //全屏文本框
    [SerializeField] GameObject fullScreenGroup;
    [SerializeField] GameObject fullScreenGroupBig;
    [SerializeField] Text fullScreenText;
    [SerializeField] Text fullScreenTextBig;
    [SerializeField] Button fullScreenButton;
    [SerializeField] Button fullScreenButtonBig;

    //重命名面板
    [SerializeField] GameObject renamePanel;

    //家具奖励
    [SerializeField] GameObject rewardFurnitureObj;
    [SerializeField] GameObject rewardObj;
    [SerializeField] Button rewardButton;
    [SerializeField] GameObject furniturePre;
    [SerializeField] RectTransform content;

    //撒花
    [SerializeField] GameObject fiveStar;

    //项目说明音效
    [SerializeField] AudioSource monologue;


    public bool wait = true;
    /// <summary>
    /// Index of the next page in contentList. BackFunc increments it after a page is shown, so
    /// during a click it already points past the visible page; it returns to 0 only when the
    /// sequence ends.
    /// </summary>
    int proIndex;
    /// <summary>
    /// Kept across single-page steps because WaitFullScreenType replaces it only when a non-null
    /// list is passed; set to null when the sequence ends.
    /// </summary>
    List<int> contentList;

    /// <summary>
    /// Called once after the last page is dismissed; the single-page path hands it back into
    /// InitFullScreenType, which overwrites it on every call.
    /// </summary>
    System.Action endCallback;

    /// <summary>
    /// True while the reward close animation runs, so repeated presses on the reward button are
    /// ignored until it finishes.
    /// </summary>
    bool isPlayingAni;

    /// <summary>
    /// Both offsets turn 1-based point and type numbers into string indices, e.g. point 9 is
    /// guideDate2[8] and type 3 is guideDate3[2].
    /// </summary>
    const int pointStart = -1;
    const int typeStart = -1; 

    public GameObject roomGo;
    public GameObject nextSceneGo;
    public GameObject nextLoadGo;

    /// <summary>
    /// Counts failed load attempts since EnterNextScene reset it and picks which retry popup
    /// LoadScene shows.
    /// </summary>
    int errorNum;

    public RectTransform rtOwned;

    public RectTransform rtShop;

    public GameObject shopShade;
    /// <summary>
    /// Image dimmed to 0.4 alpha black once the shop frame's grandparent is found inactive.
    /// </summary>
    Image select;

    /// <summary>
    /// True between ShopModel and ShopModelPos; while set, LabelModel does not open panel 12.
    /// </summary>
    bool isSpace9;

    public RectTransform rtLabelUp;
    public RectTransform rtLabelDown;
    public RectTransform rtLabelTxt;
    public RectTransform rtLabelTxtBig;
    /// <summary>
    /// Last isShow passed to LabelModel; both InitSpace overloads refuse panel 12 while it is
    /// false.
    /// </summary>
    bool isShowLabelModel;

    public RectTransform rtDailyTrans;
    public RectTransform rtDailyFinger;

    /// <summary>
    /// 非新手高亮提示
    /// </summary>
    [SerializeField]
    Hint hintScr;
    /// <summary>
    /// 展示全屏引导
    /// </summary>
    /// <param name="index">第几条</param>
    /// <param name="isBig">是否按背景变化长短</param>
    /// <param name="textContentList">需要覆盖后面的引导时,采用的引导数组</param>
    /// <param name="isPageTrun">按背景翻页</param>
    /// <param name="isfirst">是否带动画</param>
    /// <param name="wait">延时显示</param>
    /// <param name="callback">回调</param>
    public void InitFullScreenType(int index, bool isBig, List<int> textContentList, bool isPageTrun = false, bool isfirst = false, float wait = 0f, System.Action callback = null)
    {
        endCallback = callback;
        StartCoroutine(WaitFullScreenType(index, isBig, textContentList, isPageTrun, isfirst, wait));
    }

    /// <summary>
    /// Uses unscaled time, so the delay still elapses with Time.timeScale at 0. The page shown is
    /// contentList[proIndex]; the index argument does not select it.
    /// </summary>
    IEnumerator WaitFullScreenType(int index, bool isBig, List<int> textContentList, bool isPageTrun, bool isfirst, float wait)
    {
        yield return new WaitForSecondsRealtime(wait);
        // A null list keeps the current sequence and position, which is how FullGuideClick
        // continues it one page at a time.
        if (textContentList != null)
        {
            contentList = textContentList;
        }
        //在canvas下面起动画,因为canvas升高了
        (isBig ? fullScreenGroupBig : fullScreenGroup).SetActive(true);
        (isBig ? fullScreenTextBig : fullScreenText).text = TextContentMeta.GetText(contentList[proIndex]);
        //在打开幕布时记录,上一个页面已经加载过了
        if (contentList[proIndex]==20022)
        {
            GuideMgr.Instance.SendPoint(2);
        }
        MainUI.Instance.firstUIMgr.FreshGuideHand(true);
        // With isfirst, BackFunc, and with it the new click listener, the voice and the proIndex
        // step, runs only after the fade in Ani ends.
        if (isfirst)
        {
            StartCoroutine(Ani((isBig ? fullScreenGroupBig : fullScreenGroup).GetComponent<CanvasGroup>(), isBig, isPageTrun));
        }
        else {
            BackFunc(isBig, isPageTrun);
        }
    }

    /// <summary>
    /// Starts transparent, waits 1.2 scaled seconds, then adds 3 × fixedDeltaTime per physics step.
    /// At the default 0.02 step that is 0.06 per step, about 17 steps. Both waits use scaled time,
    /// so a timeScale of 0 stalls the fade.
    /// </summary>
    IEnumerator Ani(CanvasGroup useCanvas, bool isBig, bool isPageTrun)
    {
        useCanvas.alpha = 0;
        yield return new WaitForSeconds(1.2f);
        while (useCanvas.alpha < 1)
        {
            useCanvas.alpha += Time.fixedDeltaTime *3;
            yield return new WaitForFixedUpdate();
        }
        useCanvas.alpha = 1;
        BackFunc(isBig, isPageTrun);
    }

    /// <summary>
    /// Must run after the page text is set: the clip is named from contentList[proIndex] before the
    /// increment. Clearing listeners first leaves one handler per button, whichever mode set it
    /// last.
    /// </summary>
    private void BackFunc(bool isBig, bool isPageTrun)
    {
        (isBig ? fullScreenButtonBig : fullScreenButton).onClick.RemoveAllListeners();
        (isBig ? fullScreenButtonBig : fullScreenButton).onClick.AddListener(()=> {
            FullGuideClick(isBig, isPageTrun);
        });

        if (MusicTool.Instance.sound)
        {
            if (monologue.clip!=null)
            {
                monologue.Stop();
            }
            // The clip name is the text id itself, e.g. id 20022 loads music/Guide/20022.
            AudioClip prefabref = Resources.Load<AudioClip>("music/Guide/" + contentList[proIndex]);

            monologue.clip = prefabref;
            monologue.Play();
        }
        proIndex++;
    }

    /// <summary>
    /// 全屏引导点击
    /// </summary>
    private void FullGuideClick(bool isBig, bool isPageTrun)
    {
        // In page-turn mode the text is swapped inside the same open panel. Otherwise the panel is
        // closed and reopened for the next page through InitFullScreenType.
        MusicTool.Instance.PlaySound();
        if (monologue.clip != null)
        {
            monologue.Stop();
        }
        //翻引导页
        if (isPageTrun)
        {
            // Example with three ids: after page 1 shows, proIndex is 1, so clicks show pages 2
            // and 3. The next click sees proIndex 3 and ends the sequence.
            if (proIndex < contentList.Count)
            {
                (isBig ? fullScreenTextBig : fullScreenText).text = TextContentMeta.GetText(contentList[proIndex]);
                BackFunc(isBig, isPageTrun);
            }
            else
            {
                // Both panels are hidden whichever one was used.
                fullScreenGroup.SetActive(false);
                fullScreenGroupBig.SetActive(false);
                proIndex = 0;
                contentList = null;
                MainUI.Instance.firstUIMgr.FreshGuideHand(false);
                if (endCallback != null)
                {
                    endCallback();
                }
                return;
            }
        }
        else {
            // Records which panel was open before hiding both, so the next page reopens at the
            // same size.
            bool isbig = fullScreenGroup.activeSelf ? false : true;
            fullScreenGroup.SetActive(false);
            fullScreenGroupBig.SetActive(false);
            //全部进完了
            if (proIndex >= contentList.Count)
            {
                proIndex = 0;
                contentList = null;
                MainUI.Instance.firstUIMgr.FreshGuideHand(false);
                if (endCallback != null)
                {
                    endCallback();
                }
                return;
            }
            //单次
            InitFullScreenType(1, isbig, null, false, false, 0, endCallback);
        }
    }

    /// <summary>
    /// 在下导的每一帧调用去展示第seq条文字，如果是进放置页，进按钮等非滑动组件周围
    /// </summary>
    /// <param name="index"></param>
    public void InitSpace(int index)
    {
        // Panel 12 is refused until LabelModel has been called with isShow true. InitSpace(2)
        // activates spaceGuideList[1]; this class only activates panels and never hides them.
        if (index==12&&!isShowLabelModel)
        {
            return;
        }
        MainUI.Instance.firstUIMgr.FreshGuideHand(true);
        spaceGuideList[index- 1].SetActive(true);
        if (MusicTool.Instance.sound)
        {
            if (monologue.clip != null)
            {
                monologue.Stop();
            }
            // The voice clip is named by the panel's own SetText number, so a panel's text and
            // audio stay paired.
            AudioClip prefabref = Resources.Load<AudioClip>("music/Guide/" + spaceGuideList[index - 1].transform.Find("Image").GetChild(0).GetComponent<SetText>().TextNumber);

            monologue.clip = prefabref;
            monologue.Play();
        }
    }
    /// <summary>
    /// Delayed variant. The panel 12 check runs now, before the delay, and is not repeated after
    /// it.
    /// </summary>
    public void InitSpace(int index, float time)
    {
        if (index == 12 && !isShowLabelModel)
        {
            return;
        }
        StartCoroutine(Func(index, time));
    }

    IEnumerator Func(int index, float time)
    {
        // A time of -1 means wait one frame; any other value, 0 included, waits that many unscaled
        // seconds.
        if (time!=-1)
        {
            yield return new WaitForSecondsRealtime(time);
        }
        else
        {
            yield return null;
        }
        MainUI.Instance.firstUIMgr.FreshGuideHand(true);
        spaceGuideList[index - 1].SetActive(true);
        if (MusicTool.Instance.sound)
        {
            if (monologue.clip != null)
            {
                monologue.Stop();
            }
            AudioClip prefabref = Resources.Load<AudioClip>("music/Guide/" + spaceGuideList[index - 1].transform.Find("Image").GetChild(0).GetComponent<SetText>().TextNumber);

            monologue.clip = prefabref;
            monologue.Play();
        }
    }


    public void InitRename()
    {
        // The panel opens at once, and the voice starts at the end of the frame in PlaySound.
        StartCoroutine(PlaySound());
        renamePanel.SetActive(true);
    }

    IEnumerator PlaySound()
    {
        yield return new WaitForEndOfFrame();
        if (MusicTool.Instance.sound)
        {
            if (monologue.clip != null)
            {
                monologue.Stop();
            }
            AudioClip prefabref = Resources.Load<AudioClip>("music/Guide/" + 20062);

            monologue.clip = prefabref;
            monologue.Play();
        }
    }

    public void InitGuideReward(RewardBean rb, UnityAction buttonFunc)
    {
        // Clones are appended after whatever content already holds; GuideRewardButton later keeps
        // only child 0.
        for (int i = 0; i < rb.stocks.Length; i++)
        {
            var fp = Instantiate(furniturePre, content);
            fp.SetActive(true);
            fp.GetComponent<FurnitureItem>().Init(rb.stocks[i]);
        }
        rewardFurnitureObj.SetActive(true);
        rewardButton.onClick.RemoveAllListeners();
        // Replaces earlier listeners, so only the latest buttonFunc runs on a press.
        rewardButton.onClick.AddListener(() =>
        {
            // Ignored while the close animation runs, so buttonFunc fires once per close.
            if (isPlayingAni)
            {
                return;
            }
            MusicTool.Instance.PlaySound();
            buttonFunc();
            StartCoroutine(CloseRewardAnimation());
        });
    }

    /// <summary>
    /// Shrinks the first child of rewardObj by 5 × fixedDeltaTime per physics step, 0.1 at the
    /// default 0.02 step, so about ten steps from scale 1. Only then does it update the guide data
    /// and show panel 2.
    /// </summary>
    IEnumerator CloseRewardAnimation()
    {
        isPlayingAni = true;
        Transform useTrans = rewardObj.transform.GetChild(0);
        while (useTrans.localScale.x > 0)
        {
            useTrans.localScale -= new Vector3(Time.fixedDeltaTime * 5, Time.fixedDeltaTime * 5, Time.fixedDeltaTime * 5);
            yield return new WaitForFixedUpdate();
        }
        // Moves a flag within section 1. The character at index 1 is removed, and a '1' (if it was
        // '0') or otherwise a '2' is inserted at index 3 of the shortened string. Example: "a0bcd"
        // becomes "abcd", then "abc1d".
        char type = PlayerData.Instance.guideDate1[1] == '0' ? '1' : '2';
        string str = PlayerData.Instance.guideDate1.Remove(1, 1).Insert(3, type.ToString());
        PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(str, 1);
        PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());

        SendMessage();
        InitSpace(2);
        SendPoint(9);
        rewardObj.SetActive(false);
        isPlayingAni = false;
    }

    public void GuideRewardButton()
    {
        // Shows rewardObj in place of the furniture list and destroys every content child after
        // the first.
        MusicTool.Instance.PlaySound();
        rewardFurnitureObj.SetActive(false);
        rewardObj.SetActive(true);
        DestroyCell(content, 1);
    }

    /// <summary>
    /// 销毁多余的Item
    /// </summary>
    /// <param name="index">从第几个开始销毁</param>
    void DestroyCell(Transform parent, int index)
    {
        // Children from index onward are collected first, then destroyed. Destroy takes effect at
        // the end of the frame, so they still count in childCount until then. With four children
        // and index 1, children 1 to 3 go.
        var temp = new List<GameObject>();
        for (; index < parent.childCount; index++)
        {
            temp.Add(parent.GetChild(index).gameObject);
        }
        for (int j = 0; j < temp.Count; j++)
        {
            Destroy(temp[j]);
        }
    }
    /// <summary>
    /// Marks point pointIndex as '1' at index pointIndex-1 of section 2, saves it and reports it.
    /// If that character is already '1' it returns early, so a point is saved and sent once per
    /// stored state. An index past the string's end throws.
    /// </summary>
    public void SendPoint(int pointIndex)
    {
        if (PlayerData.Instance.guideDate2[pointStart + pointIndex] == '1')
        {
            return;
        }
        string str = PlayerData.Instance.guideDate2.Remove(pointStart + pointIndex, 1).Insert(pointStart + pointIndex, "1");
        PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(str, 2);
        PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());

        // The response callback is empty; the local save above happens before the request and does
        // not depend on its result.
        NetWork.Instance.NetWortRequest("info_guide",
            JsonUtility.ToJson(new NormalInfoSend()
            {
                value = pointIndex,
                msg = PlayerData.Instance.guideDate.ToString()
            })
            , (x) =>
            {
            });
    }

    public void SendType(int sceneId)
    {
        // The first three characters of the scene's MissionScene select a slot: r11→1, r12→2,
        // r02→3, r03→4. Any other prefix gives 5, which returns without change. Example: r02 gives
        // f = 3 and sets guideDate3[2].
        string str = TypeIconMeta.Get(sceneId).MissionScene.Substring(0, 3);
        int f = (str == "r11") ? 1 : (str == "r12") ? 2 : (str == "r02") ? 3 : (str == "r03") ? 4 : 5;
        if (f> 4 ||PlayerData.Instance.guideDate3[typeStart + f] == '1')
        {
            return;
        }
        string ss = PlayerData.Instance.guideDate3.Remove(typeStart + f, 1).Insert(typeStart + f, "1");
        PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(ss, 3);
        PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());

        NetWork.Instance.NetWortRequest("info_guide",
            JsonUtility.ToJson(new NormalInfoSend()
            {
                value = f,
                msg = PlayerData.Instance.guideDate.ToString()
            })
            , (x) =>
            {
            });
    }

    /// <summary>
    /// 判断此类型是否解锁,解锁则跳过介绍
    /// </summary>
    /// <param name="sceneId"></param>
    /// <returns></returns>
    public bool IsDidType(int sceneId)
    {
        // Uses the same prefix-to-slot mapping as SendType and reads guideDate3[0..3]. An unknown
        // prefix leaves isDid true, so its introduction is treated as already done.
        string str = TypeIconMeta.Get(sceneId).MissionScene.Substring(0, 3);
        bool isDid = true;
        switch (str)
        {
            case "r11":
                isDid = (PlayerData.Instance.guideDate3[0] == '1') ? true : false;
                break;
            case "r12":
                isDid = (PlayerData.Instance.guideDate3[1] == '1') ? true : false;
                break;
            case "r02":
                isDid = (PlayerData.Instance.guideDate3[2] == '1') ? true : false;
                break;
            case "r03":
                isDid = (PlayerData.Instance.guideDate3[3] == '1') ? true : false;
                break;
            default:
                break;
        }
        return isDid;
    }

    public void SendMessage()
    {
    }

    /// <summary>
    /// 自建房间是否展示，10-客厅无装饰是用
    /// </summary>
    /// <returns></returns>
    public bool IsRoomShow()
    {
        return roomGo.activeSelf;
    }

    /// <summary>
    /// 进入矿区
    /// </summary>
    public void EnterNextScene()
    {
        // Records point 15 and resets the failure count before the first load attempt; retries
        // from the popups go straight to LoadScene and keep counting.
        this.SendPoint(15);
        errorNum = 0;
        LoadScene();
    }

    void LoadScene()
    {
        // Opens ShopViewMgr as a full panel for mission 10000 and the type of its first scene;
        // nextLoadGo stays visible until the result callback.
        var mm = MissionMeta.Get(10000);
        nextLoadGo.SetActive(true);
        MainUI.Instance.ShowFullPanel<ShopViewMgr>(false, true).Init(mm, TypeIconMeta.Get(mm.Scene[0]),
            (finish) =>
            {
                nextLoadGo.SetActive(false);
                if (!finish)
                {
                    // Each failure reports error 923 and offers a retry that calls LoadScene
                    // again. The first failure shows ShowPopup. Later failures show
                    // ShowErrorPopup, whose last callback opens the help popup.
                    errorNum++;
                    NetWork.Instance.SendError(923, string.Empty, 1);
                    if (errorNum > 1)
                    {
                        CommonPopupMgr.Instance.ShowErrorPopup(13132, 13133,
                            12011, 12002, 12106, () =>
                            {
                                LoadScene();
                            }, null, () =>
                            {
                                CommonPopupMgr.Instance.ShowHelp(13140, 13141);
                            });
                    }
                    else
                    {
                        CommonPopupMgr.Instance.ShowPopup(13036, 13037,
                        12011, 12002, () =>
                        {
                            LoadScene();
                        }
                        , null);
                    }
                }
                else
                {
                    nextSceneGo.SetActive(false);
                    // On success, section 1 is passed back through ConnetGuideData as it is and
                    // saved, then point 16 is recorded.
                    string strInv = PlayerData.Instance.guideDate1;
                    PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(strInv, 1);
                    PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
                    SendPoint(16);
                }
            }, null, null);
    }

    //放置文字框
    public void OwnedModel(Vector2 pos, Vector2 size)
    {
        // Positions and sizes the placement frame before showing panel 11 around it.
        rtOwned.anchoredPosition = pos;
        rtOwned.sizeDelta = size;
        InitSpace(11);
    }

    public void ShopModel()
    {
        // Collapses the shop frame to zero and shows the shade. isSpace9 keeps LabelModel from
        // opening panel 12 until ShopModelPos clears it.
        rtShop.sizeDelta = new Vector2(0, 0);
        isSpace9 = true;
        shopShade.SetActive(true);
    }
    public void ShopModelPos(Vector2 pos, Image select)
    {
        this.select = select;
        rtShop.position = pos;
        // Sets the frame to 311 by 292 at the given world position and shows panel 9.
        rtShop.sizeDelta = new Vector2(311, 292);
        InitSpace(9);
        shopShade.SetActive(false);
        isSpace9 = false;
        // After a zero-second realtime wait, and then every 0.1 s through CheckRtShopState, it
        // polls the frame's grandparent. Once that is inactive, select is dimmed and polling
        // stops; while it stays active, polling goes on.
        StartCoroutine(Wait(0, () =>
        {
            if (!rtShop.parent.parent.gameObject.activeSelf)
            {
                if (select!=null)
                {
                    select.color = new Color(0, 0, 0, 0.4f);
                }
            }
            else
            {
                CheckRtShopState();
            }
        }));
    }

    void CheckRtShopState()
    {
        // Each pass starts one new coroutine, so only one poll is pending at a time.
        StartCoroutine(Wait(0.1f, () =>
        {
            if (!rtShop.parent.parent.gameObject.activeSelf)
            {
                if (select != null)
                {
                    select.color = new Color(0, 0, 0, 0.4f);
                }
            }
            else
            {
                CheckRtShopState();
            }
        }));
    }

    //店长对白文字框
    public void LabelModel(Vector2 pos, bool isShow)
    {
        // Both bubbles are placed at the world point. rtLabelUp's anchored y then picks the shape:
        // above 200 the upper bubble shows, otherwise the lower one.
        rtLabelUp.position = pos;
        rtLabelDown.position = pos;
        float xxx = rtLabelUp.anchoredPosition.x;
        float yyy = rtLabelUp.anchoredPosition.y;
        rtLabelUp.gameObject.SetActive(yyy > 200);
        rtLabelDown.gameObject.SetActive(yyy <= 200);
        // Text x is derived from the anchor x and offset by -960. Example: x 500 is below 620,
        // becomes 1240, and the big box sits at 280. Middle case: x 800 gets +583 to 1383, which
        // gives 423. x 1000 gets -583 to 417, is clamped to 443 and gives -517.
        if (xxx<620)
        {
            xxx += 740;
            rtLabelTxtBig.anchoredPosition = new Vector2(xxx - 960, 0);
            rtLabelTxtBig.gameObject.SetActive(true);
            rtLabelTxt.gameObject.SetActive(false);
        }
        else if (xxx>1300)
        {
            xxx -= 740;
            rtLabelTxtBig.anchoredPosition = new Vector2(xxx - 960, 0);
            rtLabelTxtBig.gameObject.SetActive(true);
            rtLabelTxt.gameObject.SetActive(false);
        }
        else
        {
            xxx = xxx > 900 ? xxx - 583 : xxx + 583;
            xxx = xxx > 1477 ? 1477 : xxx < 443 ? 443 : xxx;
            rtLabelTxt.anchoredPosition = new Vector2(xxx - 960, 0);
            rtLabelTxt.gameObject.SetActive(true);
            rtLabelTxtBig.gameObject.SetActive(false);
        }
        // isShow is stored before the check so that InitSpace(12) passes its own guard. Panel 12
        // opens only outside shop mode and while panel 9, element 8, is not showing.
        isShowLabelModel = isShow;
        if (!isSpace9 && !spaceGuideList[8].activeSelf && isShow)
        {
            InitSpace(12);
        }
    }

    public void DailyModel()
    {
        InitSpace(7);
        // rw is GameHeight minus 1080. Example: a height of 1200 gives rw 120 and a frame y of 607
        // when SeasonId is above 0, otherwise 757.
        float rw = RateAdaptation.Instance.GameHeight - 1080;
        if (FirstUIMgr.Instance.SeasonId>0)
        {
            rtDailyTrans.anchoredPosition = new Vector3(141.7f, 487 + rw, 0);
            rtDailyFinger.anchoredPosition = new Vector2(142, -590);
        }
        else
        {
            rtDailyTrans.anchoredPosition = new Vector3(141.7f, 637 + rw, 0);
            rtDailyFinger.anchoredPosition = new Vector2(142, -450);
        }
    }

    public void GuideCommendStar()
    {
        // The last character of section 2 is a once-only flag. If it is set the method returns;
        // otherwise it sets it, saves with no network request and shows the five-star panel.
        if (PlayerData.Instance.guideDate2[PlayerData.Instance.guideDate2.Length-1]=='1')
        {
            return;
        }
        string str = PlayerData.Instance.guideDate2.Remove(PlayerData.Instance.guideDate2.Length - 1, 1).Insert(PlayerData.Instance.guideDate2.Length - 1, "1");
        PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(str, 2);

        PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
        fiveStar.SetActive(true);
    }

    public void CommendFiveStarButton()
    {
        MusicTool.Instance.PlaySound();
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaClass jclass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaClass jclass1 = new AndroidJavaClass("android.net.Uri");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaObject jo1 = jclass1.CallStatic<AndroidJavaObject>("parse", "market://details?id=" + Application.identifier);
        AndroidJavaObject jo2 = new AndroidJavaObject("android.content.Intent");
        jo2.Call<AndroidJavaObject>("setAction", jclass.GetStatic<string>("ACTION_VIEW"));
        jo2.Call<AndroidJavaObject>("setData", jo1);
        jo2.Call<AndroidJavaObject>("setPackage", "com.android.vending");
        jo.Call("startActivity", jo2);

        MainUI.Instance.CheckPassUpgrade();
    }

    public void GuideCommendStarCancel()
    {
        // Hides the panel and then runs CheckPassUpgrade, as the rate button also does.
        MusicTool.Instance.PlaySound();
        fiveStar.SetActive(false);

        MainUI.Instance.CheckPassUpgrade();
    }

    public void LightHint(int index)
    {
        // Both overloads only forward to the Hint component.
        hintScr.Init(index);
    }
    
    public void LightHint(string str)
    {
        hintScr.Init(str);
    }
    public bool IsGuidePlay()
    {
        // True when any space panel is active; the full-screen, rename and reward panels are not
        // checked.
        for (int i = 0; i < spaceGuideList.Count; i++)
        {
            if (spaceGuideList[i].activeSelf)
            {
                return true;
            }
        }

        return false;
    }
    IEnumerator Wait(float second, System.Action callback)
    {
        // Unscaled delay before the callback; even a zero delay defers it by at least one frame.
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    public static GuideMgr Instance { get; private set; }
    void Awake()
    {
        // The first instance wins. A later one leaves Instance unchanged and is not destroyed, and
        // OnDestroy clears Instance only for the registered object.
        if (Instance != null) return;
        Instance = this;
    }
    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}
