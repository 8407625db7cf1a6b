/*
 * Runs the story chapter selection panel: it reads the player's packed progress string
 * `PlayerData.Instance.storyPro`, builds one list item per current plot task, and animates the
 * progress bar and the chapter effects as tasks finish. `Init` opens the story tab through
 * `ChangePanelButtonFunc`, which calls `StoryPanelInit` and `InitStoryPanelItem`. When an item
 * reports back through `BackToSelectEvent`, the string is rewritten and
 * `BackToSelectPanelAnimation` grows the bar. It then plays either the chapter-complete effect or
 * the swap to the next tasks. `GetReward` asks the server for the chapter reward, and its callback
 * leads to `AppearNewTaskAni`, which shows the next chapter or the all-done view. `BackHide`
 * clears all of this through `CleanData`, so the next `Init` rebuilds everything.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class StorySelectMgr : MonoBehaviour, IPanelUIBase
{
    /// <summary>
    /// Set by the first `Awake` to run and cleared in `OnDestroy` only by that same instance.
    /// </summary>
    public static StorySelectMgr Instance { get; private set; }

    [SerializeField]
    private GameObject panelObj;
    [SerializeField]
    private StoryClickSpace storyCS;
    [SerializeField]
    private GraphicRaycaster panelGR;
    #region ButtonGroup

    [SerializeField]
    private GameObject storyPanel;
    [SerializeField]
    private GameObject characterPanel;
    [SerializeField]
    private GameObject recallPanel;

    [SerializeField]
    private RawImage storyButtonImg;
    [SerializeField]
    private RawImage storyTextImg;
    [SerializeField]
    private RawImage characterButtonImg;
    [SerializeField]
    private RawImage characterTextImg;
    [SerializeField]
    private RawImage recallButtonImg;
    [SerializeField]
    private RawImage recallTextImg;

    /// <summary>
    /// Only indices 0 to 3 are read: 0 and 1 are the unselected and selected tab button, 2 and 3
    /// the unselected and selected tab label.
    /// </summary>
    [SerializeField]
    private List<Texture2D> buttonTextureList;

    #endregion

    #region StoryGroup

    [SerializeField]
    private RectTransform proBar;
    /// <summary>
    /// Full bar width in UI units; `Init` recomputes it from the bar's parent width, so the
    /// serialized value is overwritten.
    /// </summary>
    [SerializeField]
    private float barLenth;
    [SerializeField]
    private Text barText;
    [SerializeField]
    private Text chapterText;
    [SerializeField]
    private Text medalText;
    [SerializeField]
    private GameObject medelObj;

    [SerializeField]
    private RectTransform itemGroup;
    [SerializeField]
    private GameObject itemPrefab;

    [SerializeField]
    private RawImage giftForAniImg;
    [SerializeField]
    private ParticleSystem giftParticle;
    [SerializeField]
    private CanvasGroup completeGroup;
    [SerializeField]
    private ParticleSystem completeSystem;
    [SerializeField]
    private List<Image> chaperComplteTextList;

    [SerializeField]
    private Image blackMask;
    [SerializeField]
    private Image flashImg;

    [SerializeField]
    private CanvasGroup newChapterGroup;
    [SerializeField]
    private ParticleSystem newChapterSystem;
    [SerializeField]
    private List<Image> newChapterTextList;
    [SerializeField]
    private Image newChapterLineImg;

    [SerializeField]
    private GameObject rewardGo;
    [SerializeField]
    private GameObject giftGo;
    [SerializeField]
    private Animator rewardAni;

    [SerializeField]
    private Image fingerImg;
    [SerializeField]
    private Image fingerCircleImg;
    [SerializeField]
    private Animation fingerAni;
    [SerializeField]
    private Animation fingerCircleAni;

    [SerializeField]
    private GameObject aniGroup;
    [SerializeField]
    private Animation groupAni;
    [SerializeField]
    private RawImage groupImg;
    [SerializeField]
    private List<Texture2D> imglistForGroup;

    [SerializeField]
    private GameObject normalImg;
    [SerializeField]
    private GameObject allDoneImg;

    [SerializeField]
    private ParticleSystem part;

    /// <summary>
    /// Tasks shown in the story tab, in item order; index 0 supplies the chapter number, and its
    /// order matches the three done flags in `storyPro`.
    /// </summary>
    private List<PlotTaskMeta> currentTaskMetaList;

    #endregion

    [NonSerialized]
    public PlotTaskMeta currentTaskMeta;
    [NonSerialized]
    public StorySekectItemScr currentItemScr;

    private bool guideStory;
    /// <summary>
    /// -1 means no tab is open yet, so the first `ChangePanelButtonFunc` call is never skipped as a
    /// repeat.
    /// </summary>
    private int currentGroup = -1;
    [SerializeField]
    private int proBarValue;
    public int ProBarValue { get { return proBarValue; } }

    public Button botton1, botton2, botton3;
    /// <summary>
    /// Setting true turns raycasting on `storyCS` off, and setting false turns it on; the getter
    /// returns `storyCS.raycastTarget` as it stands.
    /// </summary>
    public bool canClick
    {
        get { return storyCS.raycastTarget; }
        set { storyCS.raycastTarget = !value; }
    }//ON canClick

    public void Init()
    {
        canClick = true;
        guideStory = false;
        // At rate 1 the panel width is forced to 1532, keeping its height.
        if (RateAdaptation.Instance.Rate == 1)
        {
            RectTransform panelRect = panelObj.GetComponent<RectTransform>();
            panelRect.sizeDelta = new Vector2(1532, panelRect.sizeDelta.y);
        }
        // Bar width is 950/1013 of the parent's width; a parent 1013 wide gives a full bar of 950.
        barLenth = proBar.transform.parent.GetComponent<RectTransform>().rect.size.x * 950 / 1013;
        // Character 7 of the guide data marks this guide step; if it is not yet '2', it is written
        // as '2' and saved under a per-user key, and `guideStory` is raised so the first item
        // callback finishes the guide.
        if (PlayerData.Instance.guideDate1[7] != '2')
        {
            string guideData = PlayerData.Instance.guideDate1.Remove(7, 1).Insert(7, "2");
            PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(guideData, 1);
            PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
            guideStory = true;
            GuideMgr.Instance.SendMessage();
            GuideMgr.Instance.InitSpace(3, 0.5f);
        }//if StoryGuide
        // Opens the story tab; `currentGroup` is -1 here after construction or `CleanData`, so the
        // call always goes through.
        ChangePanelButtonFunc(0);
        MedalChangeEvent();
    }//ON Init

    /// <summary>
    /// 切换页面
    /// </summary>
    /// <param name="groupIndex">0-故事 1-角色 2-并没有实装 3-并没有实装</param>
    public void ChangePanelButtonFunc(int groupIndex)
    {
        // A repeat click on the open tab does nothing, which also keeps story items from being
        // rebuilt.
        if (groupIndex == currentGroup)
        {
            return;
        }//if Repeate1

        // Only the matching panel is shown; an index above 2 hides all three and leaves every tab
        // unselected.
        storyPanel.SetActive(groupIndex == 0);
        characterPanel.SetActive(groupIndex == 1);
        recallPanel.SetActive(groupIndex == 2);

        currentGroup = groupIndex;

        storyButtonImg.texture = buttonTextureList[groupIndex == 0 ? 1 : 0];
        storyTextImg.texture = buttonTextureList[groupIndex == 0 ? 3 : 2];
        characterButtonImg.texture = buttonTextureList[groupIndex == 1 ? 1 : 0];
        characterTextImg.texture = buttonTextureList[groupIndex == 1 ? 3 : 2];
        recallButtonImg.texture = buttonTextureList[groupIndex == 2 ? 1 : 0];
        recallTextImg.texture = buttonTextureList[groupIndex == 2 ? 3 : 2];

        switch (groupIndex)
        {
            case 0:
                // Items are built only while the group is empty, so coming back to the story tab
                // keeps the existing items and their state.
                if (itemGroup.childCount == 0)
                {
                    StoryPanelInit();
                }//if CreateItem
                break;
            case 1:
                CharacterPanelInit();
                break;
            case 2:
                RecallPanelInit();
                break;
            default:
                break;
        }//switch GroupIndex
    }//ON ChangePanelButtonFunc

    private void StoryPanelInit()
    {
        // `storyPro` is read by position: characters 0 to 4 are the last task ID, 5 to 7 three
        // done flags, 8 and 9 the bar percent, and 10 a single flag. The string is assumed to be
        // at least 11 characters, or `Substring` throws.
        proBarValue = int.Parse(PlayerData.Instance.storyPro.Substring(8, 2));

        string proString = PlayerData.Instance.storyPro.Substring(5, 3);
        PlotTaskMeta haveDonePlot = PlotTaskMeta.Get(int.Parse(PlayerData.Instance.storyPro.Substring(0, 5)));
        currentTaskMetaList = new List<PlotTaskMeta>();
        // `PlotTaskMeta.Get` returned a task for the saved ID, so the list is rebuilt from that
        // task's `PretaskID` entries; with no match the player starts at task 10011.
        if (haveDonePlot != null)//ON haveDonePlot
        {
            for (int i = 0; i < haveDonePlot.PretaskID.Length; i++)//FOR EachChild
            {
                // A first pretask of 0 with flag 10 set to "1" stops the loop with nothing added,
                // so the empty list leads to the all-done view below.
                if (haveDonePlot.PretaskID[0] == 0
                   && PlayerData.Instance.storyPro.Substring(10, 1) == "1")
                {
                    break;
                }//if 

                // A first pretask of 0, or a pretask in another chapter while flag 10 is "0",
                // means the saved task ended its chapter. The bar is then shown full, the first
                // done flag is set, and the reward animation plays.
                if (haveDonePlot.PretaskID[0] == 0 //结束判定
                    || (PlotTaskMeta.Get(haveDonePlot.PretaskID[i]).ChapterID != haveDonePlot.ChapterID
                    && PlayerData.Instance.storyPro.Substring(10, 1) == "0"))
                {
                    proBarValue = 100;
                    proString = proString.Remove(0, 1).Insert(0, "1");
                    RewardPlayAni();
                    currentTaskMetaList.Add(haveDonePlot);
                }//if currenIsEnd
                else
                {
                    // Otherwise the pretask is listed as a task to play, and the reward object is
                    // swapped back to the gift.
                    RewardStopAni();
                    currentTaskMetaList.Add(PlotTaskMeta.Get(haveDonePlot.PretaskID[i]));
                }//else PlayIsNPC

            }//FOR
        }//if PlayerSetData
        else//if PlayFirstTime
        {
            currentTaskMetaList = PlotTaskMeta.GetAll().ToList().FindAll(x => x.TaskID == 10011);
        }//else PlayerNoData    
        // The bar width scales linearly: at 40 percent with `barLenth` 950, the width is 380.
        proBar.sizeDelta = new Vector2(proBarValue * barLenth / 100, proBar.sizeDelta.y);
        barText.text = proBarValue + "%";

        // With no task left, the chapter label shows one past `ChapterMaxCount`, and the bar and
        // medal are hidden.
        if (currentTaskMetaList.Count == 0)
        {
            normalImg.SetActive(false);
            allDoneImg.SetActive(true);
            chapterText.text = TextContentMeta.GetText(11076) + (ConfigMeta.Get(1).ChapterMaxCount + 1);
            proBar.sizeDelta = new Vector2(0, proBar.sizeDelta.y);
            barText.text = 0 + "%";
            medelObj.SetActive(false);
            return;
        }
        normalImg.SetActive(true);
        allDoneImg.SetActive(false);
        medelObj.SetActive(true);
        chapterText.text = TextContentMeta.GetText(11076) + currentTaskMetaList[0].ChapterID.ToString();
        InitStoryPanelItem(currentTaskMetaList, proString);
    }//ON StoryPanelInit

    private void InitStoryPanelItem(List<PlotTaskMeta> useList, string pro)
    {
        for (int i = 0; i < useList.Count; i++)
        {
            GameObject CreateItem = Instantiate(itemPrefab, itemGroup);
            // Item i gets done flag `pro[i]` for i 0 and 1; every later item reads `pro[2]`. Each
            // item calls back into `BackToSelectEvent`.
            CreateItem.GetComponent<StorySekectItemScr>().Init
                (useList[i], i == 0 ? pro[0] == '1' : (i == 1 ? pro[1] == '1' : pro[2] == '1'), BackToSelectEvent);
        }
    }//ON InitStoryPanelItem

    private void CharacterPanelInit()
    {

    }//ON CharacterPanelInit

    private void RecallPanelInit()
    {

    }//ON RecallPanelInit

    private void BackToSelectEvent(bool preBackEvent)
    {
        // The first callback after the guide started writes the guide step again and resets
        // progress to task 10011, flags "000", bar "10", flag "0".
        if (guideStory)
        {
            string guideData = PlayerData.Instance.guideDate1.Remove(7, 1).Insert(7, "2");
            PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(guideData, 1);
            PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
            GuideMgr.Instance.SendMessage();
            PlayerData.Instance.storyPro = "10011000100";
            guideStory = false;
        }//if StoryGuide

        // True only marks the current task done and hides its go button; nothing is saved and no
        // animation starts.
        if (preBackEvent)//if IsLastPlot
        {
            currentTaskMeta.haveDone = true;
            currentItemScr.setGoButtonActive = false;
        }//if 1
        else
        {
            // One flag per listed task, taken from `haveDone`; tasks past the third would overrun
            // this three-slot array.
            char[] charTemp = new char[] { '0', '0', '0' };
            // The first task's ID is saved only when every listed task is done; if any is not, the
            // saved ID from `storyPro` is kept.
            string curID = currentTaskMetaList[0].TaskID.ToString();
            for (int i = 0; i < currentTaskMetaList.Count; i++)
            {
                charTemp[i] = currentTaskMetaList[i].haveDone ? '1' : '0';
                if (charTemp[i] != '1')
                {
                    curID = PlayerData.Instance.storyPro.Substring(0, 5);
                }//if IsDoneRemaining            
            }//FOR SetCurrentPlot

            
            // The new bar value is stored as two digits, and reaching 100 stores "00". For example
            // 40+30 stores "70", while 80+30 stores "00". Flag 10 is carried over unchanged.
            PlayerData.Instance.storyPro = curID +
                                       new string(charTemp) +
                                       (proBarValue + currentTaskMeta.RewardProValue >= 100 ? "00" : (proBarValue + currentTaskMeta.RewardProValue).ToString("00")) +
                                       PlayerData.Instance.storyPro.Substring(10, 1);

            StartCoroutine(BackToSelectPanelAnimation());
        }//else
    }//ON BackToSelectEvent

    private IEnumerator BackToSelectPanelAnimation()
    {
        // The music setting defaults to 1; both branches restart track 0, and the off branch also
        // clears `audioPlaying`.
        int music = PlayerPrefs.GetInt(PlayerData.Instance.UserId + "music", 1);
        if (music == 1)
        {
            MusicTool.Instance.PlayBackMusic(0);
        }
        else
        {
            MusicTool.Instance.PlayBackMusic(0);
            MusicTool.Instance.audioPlaying = false;
        }

        // Resets the main camera so its orthographic view spans the screen in pixels, centred on
        // the screen, halfway along the far clip distance.
        Camera.main.orthographicSize = Screen.height / 2f;
        Camera.main.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, -Camera.main.farClipPlane / 2);

        currentItemScr.setCompleteImgActive = true;
        currentItemScr.setParticleActive = true;
        currentItemScr.completeImgAlpha = 0;

        // The bar grows by a fixed 2 percent of `addSize` per fixed update, about 50 steps. With
        // `barLenth` 950 and a reward of 20, `addSize` is 190 and each step adds 3.8; a reward of
        // 0 skips the loop.
        float addSize = barLenth * currentTaskMeta.RewardProValue / 100;
        float useBarValue = proBarValue;
        float oldSize = proBar.sizeDelta.x;
        while (proBar.sizeDelta.x < oldSize + addSize)
        {
            currentItemScr.completeImgAlpha += 0.04f;
            useBarValue += 0.02f * currentTaskMeta.RewardProValue;
            barText.text = Mathf.FloorToInt(useBarValue) + "%";
            proBar.sizeDelta += new Vector2(addSize * 0.02f, 0);
            yield return new WaitForFixedUpdate();
        }//While AnimationToBarProValue

        // The loop may overshoot slightly, so the alpha and the label are snapped to their exact
        // final values.
        currentItemScr.completeImgAlpha = 1;
        barText.text = (proBarValue + currentTaskMeta.RewardProValue) + "%";
        // The chapter step runs only once every listed task is done.
        if (currentTaskMetaList.TrueForAll(x => x.haveDone))//ON IsDoneCurrentSet
        {
            if (proBarValue + currentTaskMeta.RewardProValue >= 100)
            {
                // Full bar: the flags are cleared and flag 10 is set to "0", which
                // `StoryPanelInit` reads as a finished chapter whose reward is still unclaimed.
                PlayerData.Instance.storyPro = PlayerData.Instance.storyPro.Substring(0, 5) + "000" + PlayerData.Instance.storyPro.Substring(8, 2) + "0";                
                MainUI.Instance.CheckPassUpgrade();
                yield return StartCoroutine(CompleteImgLighting());
            }//if FinalChapter
            else
            {
                yield return new WaitForSeconds(1);
                // The next tasks are those whose `LastTaskID` contains the task just finished.
                currentTaskMetaList = PlotTaskMeta.GetAll().ToList().FindAll(x => x.LastTaskID.ToList().Contains(currentTaskMeta.TaskID));
                yield return StartCoroutine(AppearNewTask());
            }//else
        }//if CurrentDone          
        // `proBarValue` is raised only after the animation, because the loop above starts counting
        // from the old value.
        if (currentTaskMeta.RewardProValue < 100)//if NoReceive
        {
            proBarValue += currentTaskMeta.RewardProValue;
        }//if NoReceive
        else
        {
            proBarValue = 0;
            proBar.sizeDelta = new Vector2(0, proBar.sizeDelta.y);
            chapterText.text = TextContentMeta.GetText(11076) + (currentTaskMetaList[0].ChapterID + 1);
        }//else TrueReceive
        // Input is restored only after every branch's animation has been awaited.
        canClick = true;
        botton1.interactable = true;
        botton2.interactable = true;
        botton3.interactable = true;

    }//ON BackToSelectPanelAnimation

    private IEnumerator GiftImgLighting()
    {
        giftForAniImg.gameObject.SetActive(true);
        giftParticle.gameObject.SetActive(true);
        giftParticle.Play();
        // Each fixed update adds 0.04 to the scale and removes 0.02 alpha, so the fade lasts 50
        // steps and ends near scale 3.
        while (giftForAniImg.color.a > 0)
        {
            giftForAniImg.transform.localScale += new Vector3(0.04f, 0.04f, 0.04f);
            giftForAniImg.color -= new Color(0, 0, 0, 0.02f);
            yield return new WaitForFixedUpdate();
        }//While AniStart

        giftForAniImg.gameObject.SetActive(false);
        giftParticle.gameObject.SetActive(false);
        StartCoroutine(DeAcitveGiftParticle());
        // Scale and colour are restored so the next reward animation starts from a visible image
        // at normal size.
        giftForAniImg.transform.localScale = new Vector3(1, 1, 1);
        giftForAniImg.color = new Color(1, 1, 1, 1);
    }//ON GiftImgLighting

    private IEnumerator DeAcitveGiftParticle()
    {
        yield return new WaitForSeconds(2);
        giftParticle.gameObject.SetActive(false);
    }//ON DeAcitveGiftParticle

    private IEnumerator CompleteImgLighting()
    {
        completeSystem.Play();
        float changeA = 0;
        // Fades in over 25 fixed updates while the black mask rises to 130/255 alpha.
        while (completeGroup.alpha < 1)
        {
            changeA += 0.04f;
            completeGroup.alpha = changeA;
            blackMask.color = new Color(0, 0, 0, changeA * 130 / 255);
            yield return new WaitForFixedUpdate();
        }//While ShowComplete

        for (int i = 0; i < chaperComplteTextList.Count; i++)
        {
            chaperComplteTextList[i].gameObject.SetActive(false);
            // Each letter image starts its own appear animation 0.025 seconds after the previous
            // one, so they pop in staggered.
            StartCoroutine(CompeletTextAppear(chaperComplteTextList[i]));
            yield return new WaitForSeconds(0.025f);
        }//FOR ShowEachTExt

        flashImg.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.125f);
        // Starts above 1 so `Mathf.Min` keeps the flash fully opaque for the first few steps
        // before fading. The flash widens by 250 each step.
        changeA = 1.2f;
        while (changeA > 0)
        {
            changeA -= 0.035f;
            flashImg.color = new Color(flashImg.color.r, flashImg.color.g, flashImg.color.b, Mathf.Min(1, changeA));
            (flashImg.transform as RectTransform).sizeDelta += new Vector2(250, 0);
            yield return new WaitForFixedUpdate();
        }//While Flash

        flashImg.gameObject.SetActive(false);
        (flashImg.transform as RectTransform).sizeDelta = new Vector2(1000, 98);
        flashImg.color = Color.white;

        yield return new WaitForSeconds(0.33333333f);
        changeA = 1;
        while (changeA > 0)
        {
            changeA -= 0.04f;
            completeGroup.alpha = changeA;
            blackMask.color -= new Color(0, 0, 0, 0.04f);
            yield return new WaitForFixedUpdate();
        }//While DeAcitveComplete

        completeGroup.alpha = 0;
        blackMask.color = new Color(0, 0, 0, 0);
        fingerImg.color = new Color(0, 0, 0, 0);
        fingerCircleImg.color = new Color(0, 0, 0, 0);
        RewardPlayAni();
        changeA = 0;
        // The finger hint fades in over 50 fixed updates after the reward animation restarts.
        while (changeA < 1)
        {
            changeA += 0.02f;
            fingerImg.color = new Color(255, 255, 255, changeA * 255 / 255);
            fingerCircleImg.color = new Color(255, 255, 255, changeA * 255 / 255);
            yield return new WaitForFixedUpdate();
        }
        for (int i = 0; i < chaperComplteTextList.Count; i++)
        {
            chaperComplteTextList[i].gameObject.SetActive(false);
        }//FOR HidenAll
    }//ON CompleteImgLighting

    /// <summary>
    /// The reward animation and the plain gift image are shown alternately; `RewardStopAni`
    /// reverses each of these steps.
    /// </summary>
    private void RewardPlayAni()
    {
        rewardGo.SetActive(true);
        giftGo.SetActive(false);
        rewardAni.gameObject.SetActive(true);
        rewardAni.Play("GiftImgForReward");
    }//ON RewardPlayAni

    private void RewardStopAni()
    {
        rewardGo.SetActive(false);
        giftGo.SetActive(true);
        rewardAni.gameObject.SetActive(false);
    }//ON RewardStopAni

    private IEnumerator CompeletTextAppear(Image textObj)
    {
        // Starts transparent at scale 5; each step removes 0.4 scale and adds 0.1 alpha, so after
        // 10 steps it is opaque at scale 1.
        textObj.color = new Color(textObj.color.r, textObj.color.g, textObj.color.b, 0);
        textObj.transform.localScale = new Vector3(5, 5, 1);
        textObj.gameObject.SetActive(true);

        while (textObj.color.a < 1)
        {
            textObj.transform.localScale -= new Vector3(0.4f, 0.4f, 0);
            textObj.color += new Color(0, 0, 0, 0.1f);
            yield return new WaitForFixedUpdate();
        }        

        // Exact values are written so floating-point drift cannot leave the image slightly off.
        textObj.color = new Color(textObj.color.r, textObj.color.g, textObj.color.b, 1);
        textObj.transform.localScale = new Vector3(1, 1, 1);
    }//ON CompeletTextAppear

    public void GetReward()
    {
        MusicTool.Instance.PlaySound();
        RewardStopAni();
        StartCoroutine(GiftImgLighting());

        // The request carries value 9 with an empty message; the reply is handled in
        // `AwardsCallBack`.
        NormalInfoSend newInfo = new NormalInfoSend()
        {
            value = 9,
            msg = string.Empty,
        };

        NetWork.Instance.NetWortRequest("other_reward", JsonUtility.ToJson(newInfo), AwardsCallBack);
    }//ON GetReward

    private void AwardsCallBack(BackBean rewardBean)
    {
        NormalInfoBack awards = JsonUtility.FromJson<NormalInfoBack>(rewardBean.back);
        // `PassUpgrade` is taken from the reply whether or not the reward succeeds.
        MainUI.Instance.PassUpgrade = awards.showView;

        bool r = IsRewardNoNull(awards.reward);
        // Success needs a non-negative state and at least one non-empty reward field; anything
        // else shows the common error popup instead.
        if (awards.state >= 0 && r)
        {
            PlayerData.Instance.ReceiveRewardBackdata(awards.reward, null);

            // Flags are cleared and flag 10 set to "1", so `StoryPanelInit` treats this chapter's
            // reward as claimed.
            PlayerData.Instance.storyPro = PlayerData.Instance.storyPro.Substring(0, 5) + "000" +
                                       PlayerData.Instance.storyPro.Substring(8, 2) + "1";

            // Closing the awards popup starts the swap to the next chapter.
            MainUI.Instance.ShowPopup<AwardsPopupMgr>(true).Init(awards.reward, () => StartCoroutine(AppearNewTaskAni()), false);
        }
        else
        {
            CommonPopupMgr.Instance.ShowPopup(13070, 13073, 12001);
        }
    }//ON AwardsCallBack

    /// 奖励判空
    private bool IsRewardNoNull(RewardBean reward)
    {
        // A null reward counts as empty; otherwise any positive amount or a non-empty `stocks`
        // array makes it non-empty.
        bool r = false;
        if (reward != null)
        {
            r = reward.badage > 0 || reward.diamond > 0 || reward.gold > 0 || reward.power > 0 ||
                          (reward.stocks != null && reward.stocks.Length > 0);
        }
        return r;
    }//ON IsRewardNoNull

    private IEnumerator AppearNewTaskAni()
    {
        MainUI.Instance.isShowShade = true;
        // Clicks stay blocked until `NewChapterText` or the all-done branch below turns them back
        // on.
        canClick = false;

        proBarValue = 0;
        proBar.sizeDelta = new Vector2(0, proBar.sizeDelta.y);
        barText.text = 0 + "%";
        // The label is moved to the next chapter before the list is replaced, so
        // `currentTaskMetaList[0]` still refers to the finished chapter.
        chapterText.text = TextContentMeta.GetText(11076) + (currentTaskMetaList[0].ChapterID + 1);
        while (blackMask.color.a > 0)
        {
            blackMask.color -= new Color(0, 0, 0, 0.011764705f);
            yield return new WaitForFixedUpdate();
        }
        blackMask.color = new Color(0, 0, 0, 0);

        // The filter runs against the old list's first task before the field is reassigned.
        currentTaskMetaList = PlotTaskMeta.GetAll().ToList()
        .FindAll(x => x.LastTaskID.ToList().Contains(currentTaskMetaList[0].TaskID));
        if (currentTaskMetaList.Count > 0)
        {
            yield return StartCoroutine(AppearNewTask());
            yield return StartCoroutine(NewChapterText());
            yield break;
        }//if HaveNewTask

        // No follow-up task exists: every item slides out and the all-done view replaces the
        // normal one.
        for (int i = 0; i < itemGroup.childCount; i++)
        {
            itemGroup.GetChild(i).GetComponent<StorySekectItemScr>().SlideOutAnimation();
        }

        proBarValue = 0;
        proBar.sizeDelta = new Vector2(0, proBar.sizeDelta.y);
        chapterText.text = TextContentMeta.GetText(11076) + (ConfigMeta.Get(1).ChapterMaxCount + 1);
        normalImg.SetActive(false);
        allDoneImg.SetActive(true);
        medelObj.SetActive(false);
        canClick = true;
    }//ON AppearNewTaskAni

    private IEnumerator AppearNewTask()
    {
        // Old items are taken out of layout so that adding new siblings does not move them while
        // they slide out.
        for (int i = 0; i < itemGroup.childCount; i++)
        {
            itemGroup.GetChild(i).GetComponent<LayoutElement>().ignoreLayout = true;
        }//FOR Fix

        // Flags are cleared while bar and flag 10 are kept, because the new tasks start undone.
        PlayerData.Instance.storyPro = PlayerData.Instance.storyPro.Substring(0, 5) + "000" +
                                   PlayerData.Instance.storyPro.Substring(8, 2) + PlayerData.Instance.storyPro.Substring(10, 1);

        List<StorySekectItemScr> tempList = new List<StorySekectItemScr>();
        // Counted before creating the new items, so indices below this count address only old
        // items, which come first among the children.
        int oldTaskCount = itemGroup.childCount;
        for (int i = 0; i < currentTaskMetaList.Count; i++)
        {//BegainCreate
            var createItem = Instantiate(itemPrefab, itemGroup).GetComponent<StorySekectItemScr>();
            createItem.Init
            (currentTaskMetaList[i], false, BackToSelectEvent);
            tempList.Add(createItem);
        }//FOR CreateItem

        for (int i = 0; i < oldTaskCount; i++)
        {
            itemGroup.GetChild(i).GetComponent<StorySekectItemScr>().SlideOutAnimation();
        }//FOR HideOldItem

        for (int i = 0; i < tempList.Count; i++)
        {
            tempList[i].SlideInAnimation();
        }//FOR ShoesNewOne

        yield return new WaitForSeconds(1);
    }//ON AppearNewTask

    private IEnumerator NewChapterText()
    {
        newChapterSystem.Play();
        float changeA = 0;
        while (newChapterGroup.alpha < 1)
        {
            changeA += 0.04f;
            newChapterGroup.alpha = changeA;
            // Same fade-in as the chapter-complete effect, with the mask rising to 130/255 alpha.
            blackMask.color = new Color(0, 0, 0, changeA * 130 / 255);
            yield return new WaitForFixedUpdate();
        }//While ShowComplete

        for (int i = 0; i < newChapterTextList.Count; i++)
        {
            newChapterTextList[i].gameObject.SetActive(false);
            StartCoroutine(CompeletTextAppear(newChapterTextList[i]));
            yield return new WaitForSeconds(0.025f);
        }//FOR ShowEachTExt

        newChapterLineImg.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.125f);
        changeA = 1.2f;
        while (changeA > 0)
        {
            changeA -= 0.035f;
            newChapterLineImg.color = new Color(newChapterLineImg.color.r, newChapterLineImg.color.g, newChapterLineImg.color.b, Mathf.Min(1, changeA));
            (newChapterLineImg.transform as RectTransform).sizeDelta += new Vector2(250, 0);
            yield return new WaitForFixedUpdate();
        }//While Flash

        newChapterLineImg.gameObject.SetActive(false);
        (newChapterLineImg.transform as RectTransform).sizeDelta = new Vector2(1000, 98);
        newChapterLineImg.color = Color.white;

        yield return new WaitForSeconds(0.33333333f);
        changeA = 1;
        while (changeA > 0)
        {
            changeA -= 0.04f;
            newChapterGroup.alpha = changeA;
            yield return new WaitForFixedUpdate();
            // The mask is set after the wait and eases toward 0 from 75/255 of the remaining group
            // alpha.
            blackMask.color = new Color(0, 0, 0, changeA * 75 / 255);
        }//While DeAcitveComplete

        newChapterGroup.alpha = 0;

        for (int i = 0; i < newChapterTextList.Count; i++)
        {
            newChapterTextList[i].gameObject.SetActive(false);
        }//FOR HidenAll

        canClick = true;
    }//ON NewChapterText

    private void CleanData()
    {
        proBarValue = 0;
        currentGroup = -1;
        currentTaskMeta = null;
        currentTaskMetaList = null;
        // Running animations are stopped before their items are destroyed, so no coroutine touches
        // a removed object.
        StopAllCoroutines();
        int childCount = itemGroup.childCount;
        for (int i = 0; i < childCount; i++)
        {
            // `DestroyImmediate` removes the child at once and shifts the rest down, so index 0 is
            // always the next one; the count is taken before the loop.
            DestroyImmediate(itemGroup.GetChild(0).gameObject);
        }//FOR ClearItem
    }//ON CleanData

    private void MedalChangeEvent()
    {
        medalText.text = PlayerData.Instance.Medal.ToString();
    }//ON MedalChangeEvent

    public void GroupAnimation(int useCount)
    {
        // `useCount` must be a valid index into `imglistForGroup`.
        groupImg.texture = imglistForGroup[useCount];
        aniGroup.SetActive(true);
        groupAni.Play();
        part.Play();
    }//ON GroupAnimation

    public void CloseAni()
    {
        aniGroup.SetActive(false);
    }//ON CloseAni

    public void CloseButton()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePanel();
    }//ON CloseButton

    public void HelpButton()
    {
        MainUI.Instance.ShowFaq(10601);
    }//ON HelpButton

    public void SkipShow(bool isBack)
    {

    }//ON SkipShow

    public void SkipHide()
    {

    }//ON SkipHide

    public void BackShow(bool isBack)
    {

    }//ON BackShow

    public void BackHide()
    {
        // Leaving the panel clears all state, so the next `Init` rebuilds the items from saved
        // progress.
        CleanData();
    }//ON BackHide

    private void Awake()
    {
        // Only the first instance becomes `Instance`; every instance subscribes to medal changes,
        // and `OnDestroy` removes the handler.
        if (Instance == null)
        {
            Instance = this;
        }
        PlayerData.Instance.OnMedalChange += MedalChangeEvent;
    }//ON Awake

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
        PlayerData.Instance.OnMedalChange -= MedalChangeEvent;
    }//ON OnDestroy

}//CLASS StorySelectMgr
