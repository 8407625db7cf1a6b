/*
 * Runs the main screen's header and side entrances. Awake calls Init, which reads the PlayerData
 * singleton to fill the avatar, level bar, currency counters and red-dot badges. Init also
 * corrects the guide flag strings, picks which first-time guide to run, and decides which timed
 * entrances to show (pass, gift, limit, theme/room, activity mission). Handlers are then
 * subscribed to PlayerData change events so each widget refreshes itself, and OnDestroy removes
 * them. Shared state lives in the per-character flags of guideDate1 and guideDate4, persisted
 * under "Guide"+UserId, and in the *NowID fields that Init seeds before the Open*Entrance checks
 * compare against them. Button visibility goes through iconChange: InitIconShow records a button's
 * state and Init applies the recorded states.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using System.Linq;
using XLua;

/// <summary>
/// XLua attributes: Hotfix marks the class for Lua patching, and ReflectionUse marks it for
/// reflection access.
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class FirstUIMgr : MonoBehaviour {

    public RawImage rimBackdrop;

    public RawImage rimUserPhoto;
    public RawImage rimUserFrame;
    public Image imgExp;
    public Text txtLv;
    public Text txtUserName;
    public Image imgCardRed;
    public Text txtMailCount;
    public Image imgMailRed;
    public GameObject collectionRed;
    public GameObject flowerRed;
    public GameObject flowerFragmentObj;
    public GameObject communityRed;
    public GameObject communityIcon;
    public Image imgActRed;
    public Image imgCheckRed;
    public Image imgMisRed;
    public Image imgGiftRed;
    public Image imgLimitRed;
    public Image noticeRed;
    public Image imgMsgRed;
    public Image imgLevelPrizeRed;
    public GameObject imgActMissionRed;
    public GameObject shopRed;
    /// <summary>
    /// Each currency has two counters. The plain set is animated when no panel is open, and the "2"
    /// set when a panel is open; see the branches in AddHeartAnim.
    /// </summary>
    public Text txtStarCount;
    public Text txtHeartCount;
    public Text txtGoldCount;
    public Text txtDiamondCount;
    public Text txtMedalCount;
    public Text txtStar2Count;
    public Text txtHeart2Count;
    public Text txtGold2Count;
    public Text txtDiamond2Count;
    public Text txtMedal2Count;
    public GameObject btnGift;
    public GameObject btnAvtivity;
    public GameObject btnLimit;
    public GameObject btnActMission;
    public Text ActMissionTime;
    [SerializeField]
    private RectTransform popupRt;
    [SerializeField]
    private GameObject actRoomPrefab;
    [SerializeField]
    private FirstUIIconChange iconChange;
    /// <summary>
    /// Each animation/particle pair is played by the matching Add*Anim method. The Top pair is used
    /// when no panel is open and the Left pair when one is. Init stops every particle system so
    /// they only play on a gain.
    /// </summary>
    public Animation anTopHeart;
    public ParticleSystem parTopHeart;
    public Animation anTopGold;
    public ParticleSystem parTopGold;
    public Animation anTopDiam;
    public ParticleSystem parTopDiam;
    public Animation anLeftHeart;
    public ParticleSystem parLeftHeart;
    public Animation anLeftGold;
    public ParticleSystem parLeftGold;
    public Animation anLeftDiam;
    public ParticleSystem parLeftDiam;
    public GameLevelMgr gameLevelMgr;
    /// <summary>
    /// Holds the popup created by OpenActMission so CloseActMission can hide and destroy that same
    /// object.
    /// </summary>
    private GameObject actMissionPopup;
    /// <summary>
    /// Every Init branch destroys this object. The first-guide branch defers the destroy to
    /// DelayGuide, after the shop panel's callback runs.
    /// </summary>
    public GameObject guideObj;
    /// <summary>
    /// Replaced by VoteWorksBack with the parsed vote_works reply. rawWorks is filled later, when
    /// that reply's picture finishes downloading, so it can still be null right after the reply.
    /// </summary>
    public VoteWorksBack voteWorks;
    public Texture rawWorks;
    
    public GameObject mask;
    public GameObject noticeObj;
    /// <summary>
    /// Holds GetCheckInGet for today. RefreshCheckIn opens the check-in list only when this is
    /// false; it starts true so nothing opens before the first check.
    /// </summary>
    public bool isCheckPopup = true;

    public bool isActViewOpen = false;

    [SerializeField] private RawImage passImg;
    [SerializeField] private RawImage passImgPre;
    [SerializeField] private GameObject passIconGo;
    [SerializeField] private GameObject passRedGo;
    [SerializeField] private GameObject timeLabel;
    [SerializeField] private Text passTimeTxt;
    
    /// <summary>
    /// Current pass season, assigned by InitPassActivity. OnClickOpenPass and the pass refresh
    /// methods read it, so they rely on InitPassActivity having assigned it first.
    /// </summary>
    private ActivityPassMeta passMeta;
    /// <summary>
    /// Name of the PassEnter art currently loaded into the pass button. It starts as the text
    /// "null", so the first refresh loads textures unless PassEnter equals that text.
    /// </summary>
    private string passIconName = "null";
    /// <summary>
    /// ActivityID of the pass season on show; 0 means none. InitPassActivity compares against it to
    /// reload passMeta only when the season changes.
    /// </summary>
    public int SeasonId;

    /// <summary>
    /// Order matters here. GuideRevise runs before the guide branch reads guideDate1. The Init*ID
    /// calls seed the current activity IDs before RefreshActivity, so the Open*Entrance checks
    /// don't treat the running activity as new and reset its red dot.
    /// </summary>
    public void Init() {
        // Reports "UserId:FbId" through SendError with code 102.
        NetWork.Instance.SendError(102, string.Format("{0}:{1}", PlayerData.Instance.UserId, PlayerData.Instance.FbId));
        GuideRevise();

        // Each *Event call pulls the current value once. Later changes arrive through the
        // PlayerData events subscribed in Awake.
        UserPhotoEvent();
        UserNameEvent();
        UserFrameEvent();
        LvAndExpEvent();
        StarChangeEvent();
        HeartChangeEvent();
        GoldChangeEvent();
        DiamondChangeEvent();
        MedalChangeEvent();
        MailRedEvent();
        ActivityRedEvent();
        ActMissionRedEvent();
        CheckinRedEvent();
        MissionRedEvent();
        MsgRedEvent();
        GiftRedEvent();
        LimitRedEvent();
        CardRedEvent();
        parTopHeart.Stop();
        parTopGold.Stop();
        parTopDiam.Stop();
        parLeftHeart.Stop();
        parLeftGold.Stop();
        parLeftDiam.Stop();
        // Hand visibility is decided at the end of the frame; see WaitFrameEnd.
        FreshGuideHand(false);

        // Character 0 of guideDate1 being '0' means the first guide step hasn't started. guideObj
        // is scaled to the screen before the guided shop panel opens. Rate 1 scales by width, so
        // GameWidth 1440 gives 1440/1920 = 0.75. Rate 0 keeps scale 1, and any other Rate scales
        // by GameHeight/1080.
        if (PlayerData.Instance.guideDate1[0] == '0') {
            RectTransform rt = guideObj.GetComponent<RectTransform>();
            if (RateAdaptation.Instance.Rate == 1) {
                rt.localScale = new Vector3(RateAdaptation.Instance.GameWidth / 1920f, RateAdaptation.Instance.GameWidth / 1920f, 1);
            }
            else if (RateAdaptation.Instance.Rate == 0) {
                rt.localScale = new Vector3(1, 1, 1);
            }
            else {
                rt.localScale = new Vector3(RateAdaptation.Instance.GameHeight / 1080f, RateAdaptation.Instance.GameHeight / 1080f, 1);
            }
            MissionMeta missionMeta = MissionMeta.Get(10001);
            // The shop panel is opened with mission 10001. Its callback starts DelayGuide and
            // sends guide point 1, and shows a popup if the panel reports it did not finish.
            MainUI.Instance.ShowFullPanel<ShopViewMgr>(false, true).Init(missionMeta, TypeIconMeta.GetFirstScene("r10-0081"), delegate (bool finish) {
                StartCoroutine(DelayGuide());
                GuideMgr.Instance.SendPoint(1);
                if (!finish) {
                    CommonPopupMgr.Instance.ShowPopup(13036, 13037, 12001);
                }
            });
        } else if (PlayerData.Instance.guideDate1[1] != '2') {
            GuideMgr.Instance.InitSpace(2);
            Destroy(guideObj);
        } else if (PlayerData.Instance.guideDate1[2] != '2') {
            GuideMgr.Instance.InitSpace(4);
            Destroy(guideObj);
        } else {
            Destroy(guideObj);
        }

        RefreshNotice();

        // The four entrance buttons start hidden. The entrance checks that follow report which
        // ones should show through iconChange.
        btnGift.SetActive(false);
        btnAvtivity.SetActive(false);
        btnLimit.SetActive(false);
        btnActMission.SetActive(false);
        
        // These must run before RefreshActivity; see the note on Init.
        InitSpecialID();
        InitLimitID();
        InitThemeID();
        InitRoomID();
        InitActivityID();
        RefreshActivity();
        ActViewOpen();
        VoteWorksSend();
        LoadMissionBack();

        // The community icon shows for any non-zero communityIsOpen.
        communityIcon.SetActive(PlayerData.Instance.communityIsOpen != 0);
    }

    /// <summary>
    /// The notice button shows only when noticeTempTime is non-zero. The red dot shows if the
    /// per-user "_HaveNoticeRed" pref is 1, or if noticeTempTime is newer than noticeTime (5
    /// against 3 shows it).
    /// </summary>
    public void RefreshNotice() {
        if (PlayerData.Instance.noticeTempTime != 0) {
            iconChange.InitIconShow("BtnNotice",true);
        } else {
            iconChange.InitIconShow("BtnNotice", false);
        }

        noticeRed.gameObject.SetActive(PlayerPrefs.GetInt(PlayerData.Instance.UserId + "_HaveNoticeRed", 0) == 1 || PlayerData.Instance.noticeTempTime > PlayerData.Instance.noticeTime);
        iconChange.Init();
    }
    
    /// <summary>
    /// Re-runs every entrance check. The special entrance is checked only while SpecReceiveNum is
    /// 0, and the limit entrance only while LimitDisplay is 1; otherwise their buttons keep
    /// whatever state they already had.
    /// </summary>
    public void RefreshActivity() {
        //pass活动
        InitPassActivity();
        //特殊活动入口
        if (PlayerData.Instance.SpecReceiveNum == 0) {
            OpenSpecialEntrance();
        }
        
        if (PlayerData.Instance.LimitDisplay == 1) {
            OpenLimitEntrance();
        }

        BalloonEntrance();
        
        //活动挑战关卡
        QueryActivityMission();
        
        iconChange.Init();
    }

    /// <summary>
    /// Repairs guideDate1 when the works count and a finished mission show that a guide step is
    /// done but its flag character is not yet '2'. One work plus mission 10001 sets character 0.
    /// Two works plus mission 10000 sets character 2. Three works plus mission 19999 sets character
    /// 11. Each repair saves to PlayerPrefs and sends info_guide.
    /// </summary>
    private void GuideRevise() {
        //强制作品数量修正
        if (PlayerData.Instance.GetWorksCount() == 1 && PlayerData.Instance.MissionFinish(10001) != 0) {
            if (PlayerData.Instance.guideDate1[0] != '2') {
                // Remove(i,1).Insert(i,"2") replaces the single character at i in a new string, so
                // "0102" becomes "2102". The result is passed to ConnetGuideData and becomes
                // guideDate, which is what gets saved and sent.
                string changData0 = PlayerData.Instance.guideDate1.Remove(0, 1).Insert(0, "2");
                PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(changData0,1);
                PlayerPrefs.SetString("Guide"+PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());

                // The reply handler is empty, so the local repair stands whatever the server
                // answers.
                NetWork.Instance.NetWortRequest("info_guide", JsonUtility.ToJson(new NormalInfoSend {
                    value = 98,
                    msg = PlayerData.Instance.guideDate.ToString()
                }), delegate (BackBean x) {
                });
            }
        } else if (PlayerData.Instance.GetWorksCount() == 2 && PlayerData.Instance.MissionFinish(10000) != 0) {
            // Runs when either character 2 or character 12 is not '2'. ConnetGuideData receives
            // the copy with character 2 set.
            if (PlayerData.Instance.guideDate1[2] != '2' || PlayerData.Instance.guideDate1[12] != '2') {
                string changData0 = PlayerData.Instance.guideDate1.Remove(2, 1).Insert(2, "2");
                string changData1 = PlayerData.Instance.guideDate1.Remove(12, 1).Insert(12, "2");
                PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(changData0,1);
                PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());

                NetWork.Instance.NetWortRequest("info_guide", JsonUtility.ToJson(new NormalInfoSend {
                    value = 98,
                    msg = PlayerData.Instance.guideDate.ToString()
                }), delegate (BackBean x) {
                });
            }
        } else if (PlayerData.Instance.GetWorksCount() == 3 && PlayerData.Instance.MissionFinish(19999) != 0) {
            if (PlayerData.Instance.guideDate1[11] != '2') {
                string changData1 = PlayerData.Instance.guideDate1.Remove(11, 1).Insert(11, "2");
                PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(changData1,1);
                PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());

                NetWork.Instance.NetWortRequest("info_guide", JsonUtility.ToJson(new NormalInfoSend {
                    value = 98,
                    msg = PlayerData.Instance.guideDate.ToString()
                }), delegate (BackBean x) {
                });
            }
        }
    }

    /// <summary>
    /// The guide starts after a 0.1 s scaled-time wait. guideObj is deactivated first because
    /// Destroy only takes effect at the end of the frame, and the full-screen guide opens in
    /// between.
    /// </summary>
    IEnumerator DelayGuide() {
        yield return new WaitForSeconds(0.1f);
        guideObj.SetActive(false);
        GuideMgr.Instance.InitFullScreenType(1, false, new List<int> { 20012, 20022 }, false, true);
        Destroy(guideObj);
    }

    /// <summary>
    /// Requests vote_works with value 0 and msg "0"; VoteWorksBack handles the reply.
    /// </summary>
    private void VoteWorksSend() {
        NormalInfoSend normalInfoSend = new NormalInfoSend();
        normalInfoSend.value = 0;
        normalInfoSend.msg = "0";
        string json = JsonUtility.ToJson(normalInfoSend);
        NetWork.Instance.NetWortRequest("vote_works", json, VoteWorksBack);
    }

    /// <summary>
    /// The picture download is keyed "userId_missionId" from the reply. BackMainScene runs
    /// immediately, without waiting for that download.
    /// </summary>
    private void VoteWorksBack(BackBean bean) {
        voteWorks = JsonUtility.FromJson<VoteWorksBack>(bean.back);
        RemoteTextureManager.Instance.AddWorksPicTask(voteWorks.works.userId + "_" + voteWorks.works.missionId, null, delegate (Texture2D tex) {
            rawWorks = tex;
        });
        MainUI.Instance.BackMainScene();
    }

    /// <summary>
    /// Queues background downloads for missions the player is likely to open next. The callbacks
    /// ignore the texture, so these calls only request the downloads. The two guide missions are
    /// fetched only while character 11 of guideDate1 is '0'.
    /// </summary>
    public void LoadMissionBack() {
        if (PlayerData.Instance.guideDate1[11].Equals('0')) {
            RemoteTextureManager.Instance.AddSceneBackTask(MissionMeta.Get(19999).Back, null, delegate (Texture2D tex) {
            });
            RemoteTextureManager.Instance.AddSceneBackTask(MissionMeta.Get(10000).Back, null, delegate (Texture2D tex) {
            });
        }

        DateTime time = NetWork.Instance.SystemTime;
        // The date becomes an eight-digit integer (yyyyMMdd) that keys MissionIndexMeta.
        int date = int.Parse(time.ToString("yyyyMMdd"));
        // If today's list has no mission running now, missionTodos is empty and nothing is
        // prefetched.
        List<MissionMeta> missionTodos =
            MissionIndexMeta.Get(date).Design.Where(x => MissionMeta.Get(x).IsMissionNow()).OrderBy(x => x).Select(
                MissionMeta.Get).ToList();
        if (missionTodos.Count == 0) {
            return;
        }
        // The list was sorted by ascending ID before Select, so its last entry has the largest
        // running mission ID. The three bonus missions are taken as the next three IDs after it.
        int lastName = missionTodos[missionTodos.Count - 1].MissionId;
        // LINQ OrderBy is stable, so each later sort keeps the earlier order among ties. Missions
        // end up grouped by type rank first, with remaining time deciding within a rank.
        missionTodos = missionTodos.OrderBy(x => x.GetMissionTimeRemaining()).ToList();//按倒计时排序
        // Type rank: 1 gives 0, above 100 gives 1, 4 gives 2, and anything else gives 3. For
        // example, types 4, 1 and 150 end up ordered 1, 150, 4.
        missionTodos = missionTodos.OrderBy(x => (x.Type == 1 ? 0 : x.Type > 100 ? 1 : x.Type == 4 ? 2 : 3)).ToList();//按工作室类型排序
        for (int i = 1; i <= 3; i++)
        {
            missionTodos.Add(MissionMeta.Get(lastName + i));//加入增益关卡
        }
        // The appended missions join this final sort. Lower MissionFinish values come first, with
        // earlier order kept on ties.
        missionTodos = missionTodos.OrderBy(x => PlayerData.Instance.MissionFinish(x.MissionId)).ToList();//按通关状态排序
        int lv = LevelPrizeMeta.GetLv(PlayerData.Instance.Exp);
        // Drops missions whose Limit[0] level is above the player's level. Level 5 removes a
        // mission needing 6.
        missionTodos.RemoveAll(x => x.Limit[0] > lv);//移除未解锁关卡
        // Prefetches at most three backgrounds, or fewer if the filter left fewer.
        for (int i = 0; i < 3 && i < missionTodos.Count; i++)
        {
            RemoteTextureManager.Instance.AddSceneBackTask(missionTodos[i].Back, null, delegate (Texture2D tex) {
            });
        }
    }

    /// <summary>
    /// A sound plays on open and again when the popup's callback runs.
    /// </summary>
    public void OpenStar() {
        MusicTool.Instance.PlaySound();
        CommonPopupMgr.Instance.ShowPopup(13098, 13099, 12003, delegate {
            MusicTool.Instance.PlaySound();
        });
    }

    public void OpenRecharge() {
        MainUI.Instance.ShowPopup<RechargeMgr>(true).Init();
    }

    public void OpenRechargeOnPower() {
        MainUI.Instance.ShowPopup<RechargeMgr>(true).OnClickPower(true);
    }

    public void OpenRechargeOnCash() {
        MainUI.Instance.ShowPopup<RechargeMgr>(true).OnClickCash(true);
    }

    /// <summary>
    /// When the popup's callback runs, the player's work list is loaded and the level panel opens
    /// only once that load calls back.
    /// </summary>
    public void OpenRechargeOnMedal() {
        MusicTool.Instance.PlaySound();
        CommonPopupMgr.Instance.ShowPopup(13084, 20042, 12040, 12002, delegate {
            MusicTool.Instance.PlaySound();
            DataCache.Instance.LoadWorkList(PlayerData.Instance.UserId, delegate (IEnumerable<Feed1Bean> beans) {
                MainUI.Instance.ShowFullPanel<GameLevelMgr>(false, true).Init(beans);
            }, 1, false);
        });
    }

    public void OpenUserCenter() {
        MainUI.Instance.ShowPanel<UserCenterMgr>().Init();
    }

    public void OpenMail() {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.GetPopup<MailSystemMgr>().Init();
    }

    /// <summary>
    /// Setting character 2 of guideDate4 to '1' and saving it hides the activity red dot, which
    /// shows only on '0'. The panel opened is the first of activity, theme or room that is open, in
    /// that priority; if none is open, nothing opens. BalloonEntrance is passed as the panel's
    /// callback.
    /// </summary>
    public void OpenActivity() {
        MusicTool.Instance.PlaySound();
        var actData = PlayerData.Instance.guideDate4.Remove(2, 1).Insert(2, "1");
        PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(actData,4);
        PlayerPrefs.SetString("Guide"+PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
        ActivityRedEvent();
        if (isActivityOpen) {
            MainUI.Instance.GetPopup<ActivityMgr>().Init(BalloonEntrance);
        } else if (isThemeOpen) {
            MainUI.Instance.GetPopup<ActivityThemeMgr>().Init(0, BalloonEntrance);
        } else if (isRoomOpen) {
            MainUI.Instance.GetPopup<ActivityCumulativeMgr>().Init(BalloonEntrance);
        }
    }

    /// <summary>
    /// The popup opens only for a current, unended activity mission. Otherwise the button is hidden
    /// and an ended-activity popup is shown instead.
    /// </summary>
    public void OpenActMission() {
        MusicTool.Instance.PlaySound();
        if (actNowID != 0 && !ActivityMissionMeta.Get(actNowID).IsMissionEnd()) {
            actMissionPopup = Instantiate(actRoomPrefab, popupRt);
            actMissionPopup.GetComponent<RoomActivityPopupMgr>().Init(actMissionMeta);
            StartCoroutine(UpdateOneFrameForPopup(actMissionPopup));
        } else {
            btnActMission.SetActive(false);
            CommonPopupMgr.Instance.ShowPopup(13089, 13090, 12001, delegate {
                MusicTool.Instance.PlaySound();
            });
        }
    }

    /// <summary>
    /// The popup is destroyed only in HidePopup2's completion callback, after it has been hidden.
    /// </summary>
    public void CloseActMission() {
        MainUI.Instance.HidePopup2(actMissionPopup, null, delegate {
            Destroy(actMissionPopup);
        });
    }

    public void OpenCheckin() {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.GetPopup<CheckInList>().Init();
    }

    public void OpenMission() {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowPopup<DailyTaskMgr>(true).Init(true);
    }
    
    /// <summary>
    /// The pass panel opens only while the season has started and exchange is open. Otherwise,
    /// confirming the popup clears SeasonId and hides the pass button.
    /// </summary>
    public void OnClickOpenPass() {
        MusicTool.Instance.PlaySound();
        if (passMeta.IsPassStart() && passMeta.IsPassExchange()) {
            MainUI.Instance.ShowPassPanel(1);
        } else {
            CommonPopupMgr.Instance.ShowPopup(13089, 13168, 12001, delegate {
                MusicTool.Instance.PlaySound();
                SeasonId = 0;
                iconChange.InitIconShow("BtnPass",false);
                iconChange.Init();
            });
        }
    }

    /// <summary>
    /// Marks the gift as seen (guideDate4 character 1 = '1', saved) before opening. specialNowID
    /// must still be running against SpecLoginTime, or the button is hidden after the popup.
    /// </summary>
    public void OpenGift() {
        MusicTool.Instance.PlaySound();
        var giftData = PlayerData.Instance.guideDate4.Remove(1, 1).Insert(1, "1");
        PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(giftData,4);
        PlayerPrefs.SetString("Guide"+PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
        GiftRedEvent();
        if (specialNowID != 0&&ActivitySpecialMeta.Get(specialNowID).IsActivityNow(PlayerData.Instance.SpecLoginTime)) {
            MainUI.Instance.GetPopup<ActivitySpecialMgr>().Init(ActivitySpecialMeta.Get(specialNowID), OpenSpecialEntrance);
        } else {
            CommonPopupMgr.Instance.ShowPopup(13089, 13090, 12001, delegate {
                MusicTool.Instance.PlaySound();
                iconChange.InitIconShow("BtnGift", false);
                iconChange.Init();
            });
        }
    }

    public void OpenNotice() {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowPopup<NoticeMgr>(true).Init();
    }

    /// <summary>
    /// Same pattern as OpenGift, using character 3 and LimitOpenTime.
    /// </summary>
    public void OpenLimit() {
        MusicTool.Instance.PlaySound();
        var limitData = PlayerData.Instance.guideDate4.Remove(3, 1).Insert(3, "1");
        PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(limitData,4);
        PlayerPrefs.SetString("Guide"+PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
        LimitRedEvent();
        if (limitNowID != 0 && ActivitySpecialMeta.Get(limitNowID).IsActivityNow(PlayerData.Instance.LimitOpenTime)) {
            MainUI.Instance.GetPopup<ActivityLimitMgr>().Init(ActivitySpecialMeta.Get(limitNowID), OpenLimitEntrance);
        }else {
            CommonPopupMgr.Instance.ShowPopup(13089, 13090, 12001, delegate {
                MusicTool.Instance.PlaySound();
                iconChange.InitIconShow("BtnLimit", false);
                iconChange.Init();
            });
        }
    }

    /// <summary>
    /// Until character 5 of guideDate1 is '2' the news panel is shown through ShowPanel; after that
    /// it is only fetched with GetPanel and re-initialised.
    /// </summary>
    public void OpenNews() {
        if (PlayerData.Instance.guideDate1[5] != '2') {
            MainUI.Instance.ShowPanel<NewsPanelMgr>().Init();
        }else {
            MainUI.Instance.GetPanel<NewsPanelMgr>().Init();
        }
    }

    public void OpenStory() {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowPanel<StorySelectMgr>().Init();
    }

    /// <summary>
    /// LoadWorkList is asynchronous, so EnterWorksPage runs before the level panel opens in the
    /// callback.
    /// </summary>
    public void OpenDesign() {
        MusicTool.Instance.PlaySound();
        DataCache.Instance.LoadWorkList(PlayerData.Instance.UserId, delegate (IEnumerable<Feed1Bean> beans) {
            MainUI.Instance.ShowFullPanel<GameLevelMgr>(true, true).Init(beans);
        }, 1, false);

        ScrewImageCtrl.instance.EnterWorksPage(ScrewImageCtrl.FROM_DESKTOP);
    }
    
    public void OpenComment() {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowFullPanel<VoteMgr>(true, true).Init(0, null);
    }

    /// <summary>
    /// Opens the friends panel at option 2 when both friend ID lists are empty, and at option 1
    /// otherwise.
    /// </summary>
    public void OpenFriends() {
        MainUI.Instance.ShowPanel<FriendSystemMgr>().OnClick((PlayerData.Instance.fbIDList.Count == 0 && PlayerData.Instance.friendsIDList.Count == 0) ? 2 : 1);
    }

    /// <summary>
    /// Resets the filter popup to its default state before the shop is woken.
    /// </summary>
    public void OpenShop() {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.GetPopup<FiltrateMgr>().Reset(); //重置为默认状态
        MainUI.Instance.ShowPanel<ShopPanelMgr>().wakeShop();
    }

    /// <summary>
    /// A new panel is loaded from Resources and instantiated under fullPanelRoot on every call.
    /// CollectionRedEvent is handed to its Init as the callback.
    /// </summary>
    public void OpenCollection() {
        MusicTool.Instance.PlaySound();
        (Instantiate(Resources.Load("Prefab/Collection/CollectionPanel"), MainUI.Instance.fullPanelRoot) as GameObject).GetComponent<CollectionMgr>().Init(CollectionRedEvent);
    }

    /// <summary>
    /// Same as OpenCollection, using the flowers prefab and FlowerRedEvent.
    /// </summary>
    public void OpenFlowers() {
        MusicTool.Instance.PlaySound();
        (Instantiate(Resources.Load("Prefab/Flowers/FlowersPanel"), MainUI.Instance.fullPanelRoot) as GameObject).GetComponent<FlowersPanel>().init(FlowerRedEvent);
    }

    public void OpenCommunity() {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowCommunityPanel(delegate { });
    }

    /// <summary>
    /// The popup stays at zero scale while its layout settles this frame; ShowPopup2 then presents
    /// it after the frame ends.
    /// </summary>
    IEnumerator UpdateOneFrameForPopup(GameObject popup) {
        popup.transform.localScale = Vector3.zero;
        yield return new WaitForEndOfFrame();
        MainUI.Instance.ShowPopup2(popup);
    }

    /// <summary>
    /// Picks the first pass meta, in GetAll order, that is either not closed or has CloseDate 0,
    /// and that has started with exchange open. passMeta is reloaded only when that season's ID
    /// differs from SeasonId. When no meta qualifies, SeasonId becomes 0 and the pass button is
    /// hidden.
    /// </summary>
    public void InitPassActivity() {
        List<ActivityPassMeta> list = ActivityPassMeta.GetAll().ToList();
        for (int i = 0; i < list.Count; i++) {
            if (!list[i].IsPassClose() || list[i].CloseDate == 0) {
                if (list[i].IsPassStart() && list[i].IsPassExchange()) {
                    if (SeasonId != list[i].ActivityID) {
                        passMeta = ActivityPassMeta.Get(list[i].ActivityID);
                        SeasonId = list[i].ActivityID;
                    }
                    
                    RefreshPassActivity();
                    RefreshPassTime();
                    return;
                }
            }
        }

        SeasonId = 0;
        iconChange.InitIconShow("BtnPass",false);
        iconChange.Init();
    }
    
    /// <summary>
    /// Textures reload only when PassEnter differs from the cached name. Each entrance has a normal
    /// image and a "_pre" image from the PassPic folder.
    /// </summary>
    private void RefreshPassActivity() {
        iconChange.InitIconShow("BtnPass",true);
        iconChange.Init();
        
        if (passIconName != passMeta.PassEnter) {
            passImg.texture = GlobalTools.LoadImg("PassPic/" + passMeta.PassEnter);
            passImgPre.texture = GlobalTools.LoadImg("PassPic/" + passMeta.PassEnter+"_pre");
            passIconName = passMeta.PassEnter;
        }
    }
    
    /// <summary>
    /// A running season shows its countdown only when the remaining time is below 604800000; at or
    /// above it the label is hidden. An ended season that still allows exchange shows text 11526,
    /// and any other state shows text 11529.
    /// </summary>
    private void RefreshPassTime()
    {
        if (passMeta.IsPassNow() && passMeta.GetPassTimeRemaining() >= 604800000L) {
            timeLabel.SetActive(false);
        } else if (passMeta.IsPassNow() && passMeta.GetPassTimeRemaining() < 604800000L) {
            timeLabel.SetActive(true);
            passTimeTxt.text = GlobalTools.InitTime(passMeta.GetPassTimeRemaining());
        } else if(passMeta.IsPassEnd() && passMeta.IsPassExchange()){
            timeLabel.SetActive(true);
            passTimeTxt.text = TextContentMeta.GetText(11526);
        } else {
            timeLabel.SetActive(true); 
            passTimeTxt.text = TextContentMeta.GetText(11529);
        }
    }

    /// <summary>
    /// PassRed is a colon-separated list, and any field equal to "1" shows the dot: "0:1:0" shows
    /// it, while "0:0" or null/empty hides it. This runs only from OnPassRedChange, not from Init.
    /// </summary>
    private void RefreshPassRed() {
        if (PlayerData.Instance.PassRed != null && PlayerData.Instance.PassRed != string.Empty) {
            string[] passRedArr = PlayerData.Instance.PassRed.Split(':').ToArray();
            for (int i = 0; i < passRedArr.Length; i++) {
                if (passRedArr[i] == "1") {passRedGo.SetActive(true); return;}
            }
        }

        passRedGo.SetActive(false);
    }

    /// <summary>
    /// ID of the activity mission on show; 0 means none. It is not seeded in Init, so the first
    /// match never triggers a red-dot reset.
    /// </summary>
    int actNowID = 0;
    ActivityMissionMeta actMissionMeta;
    [SerializeField]
    private RawImage btnRoomRaw;
    [SerializeField]
    private RawImage btnRoomRawPre;
    private string roomIconName = "null";
    /// <summary>
    /// Activity missions are considered only once the player has at least three works. The first
    /// meta that has started and not ended is used. When it replaces a different non-zero ID,
    /// RefreshMisRed turns the red dot back on first. With no match, the button is hidden.
    /// </summary>
    public void QueryActivityMission() {
        if (PlayerData.Instance.GetWorksCount() >= 3) {
            foreach (ActivityMissionMeta item in ActivityMissionMeta.GetAll()) {
                if (item.IsMissionStart() && !item.IsMissionEnd()) {
                    if (actNowID != item.ActivityID) {
                        if (actNowID != 0) {
                            RefreshMisRed();
                        }

                        actNowID = item.ActivityID;
                    }
                    actMissionMeta = ActivityMissionMeta.Get(actNowID);
                    RefreshMisEntrance();
                    return;
                }
            }
        }
        iconChange.InitIconShow("BtnActMission", false);
        iconChange.Init();
    }

    /// <summary>
    /// Entrance art comes from the "Acitivty/" folder, loaded synchronously, and reloads only when
    /// EnterPic changes. After the countdown is set, the red dot stays on if any of the activity's
    /// missions is running and unfinished. Otherwise character 5 of guideDate4 is saved as '1' to
    /// hide it.
    /// </summary>
    void RefreshMisEntrance() {
        //如果没有活动或者活动未开始
        if (actNowID <= 0) {
            return;
        }

        if (roomIconName != actMissionMeta.EnterPic) {
            btnRoomRaw.texture = LoadImg("Acitivty/" + actMissionMeta.EnterPic);
            btnRoomRawPre.texture = LoadImg("Acitivty/" + actMissionMeta.EnterPic + "_pre");
            roomIconName = actMissionMeta.EnterPic;
        }
        iconChange.InitIconShow("BtnActMission", true);
        iconChange.Init();
        ActMissionTime.text = GlobalTools.InitTime(ActivityMissionMeta.Get(actNowID).GetMissionTimeRemaining());

        //单主题背景同步
        if (!isThemeOpen && isThemeEnd && PlayerData.Instance.guideDate1[0] != '0' && ActivityMissionMeta.Get(actNowID).LoginBg != "0") {
            PlayerPrefs.SetString("ThemeBackImg", ActivityMissionMeta.Get(actNowID).LoginBg);
        }

        for (int i = 0; i < ActivityMissionMeta.Get(actNowID).MissionId.Length; i++) {
            int missionId = ActivityMissionMeta.Get(actNowID).MissionId[i];
            if (MissionMeta.Get(missionId).IsMissionNow() && PlayerData.Instance.MissionFinish(missionId) == 0) {
                RefreshMisRed();
                return;
            }
        }

        var actData = PlayerData.Instance.guideDate4.Remove(5, 1).Insert(5, "1");
        PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(actData,4);
        PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
        ActMissionRedEvent();
    }

    /// <summary>
    /// Sets character 5 of guideDate4 back to '0' so the badge shows. This change is made in memory
    /// only; unlike the '1' path it writes nothing to PlayerPrefs.
    /// </summary>
    void RefreshMisRed() {
        PlayerData.Instance.guideDate4 = PlayerData.Instance.guideDate4.Remove(5, 1).Insert(5, "0");
        ActMissionRedEvent();
    }



    /// <summary>
    /// Appends ".png" and spins until the WWW reports done, so the texture is returned
    /// synchronously within the calling frame.
    /// </summary>
    private Texture2D LoadImg(string imgName) {
        string url = imgName + ".png";
        WWW www = GlobalTools.GetLocalAsset(url);
        while (!www.isDone) ;
        return www.texture;
    }


    int activityNowID = 0;
    [SerializeField]
    private Text SpecTime;
    /// <summary>
    /// Runs over every special activity. Running furniture themes go to OpenThemeEntrance and
    /// running type-1004 rooms to OpenRoomEntrance. For ended themes, ThemeBackImg is reset to
    /// LoginBackImg while furniture is still unclaimed, or set to the theme's LoginBg once claimed,
    /// but only if the key already exists. The first running ActivityMeta then goes to
    /// OpenEntrance. All three share "BtnActTheme", so the last call decides that button.
    /// </summary>
    public void BalloonEntrance() {
        //初始化时抓取现有状态
        foreach (ActivitySpecialMeta item in ActivitySpecialMeta.GetAll()) {
            if (item.Type == Constants.ACTIVITY_TYPE_FURNITURE && item.IsActivityStart()) {
                OpenThemeEntrance(item);
            }
            if (item.Type == 1004 && item.IsActivityStart()) {
                OpenRoomEntrance(item);
            }

            //探查主题活动结束后，是否存在家具未领取
            if (item.Type == Constants.ACTIVITY_TYPE_FURNITURE && item.IsActivityEnd()) {
                if (!item.IsFurnitureObtained()) {
                    if (PlayerPrefs.HasKey("ThemeBackImg")) {
                        isThemeEnd = true;
                        PlayerPrefs.SetString("ThemeBackImg", PlayerPrefs.GetString("LoginBackImg"));
                    }
                } else {
                    if (PlayerPrefs.HasKey("ThemeBackImg")) {
                        isThemeEnd = false;
                        PlayerPrefs.SetString("ThemeBackImg", item.LoginBg);
                    }
                }
            }
        }
        foreach (ActivityMeta item in ActivityMeta.GetAll()) {
            if (item.IsActivityNow()) {
                OpenEntrance(item);
                break;
            }
        }
        iconChange.Init();
    }

    void InitActivityID() {
        foreach (ActivityMeta item in ActivityMeta.GetAll()) {
            if (item.IsActivityNow()) {
                activityNowID = item.ActivityID;
                break;
            }
        }
    }

    /// <summary>
    /// A new activity ID resets GetActivitySum, GetAccruingCoin and the activity red dot. Type 101
    /// hides once one reward is taken. Type 102 hides once the sum reaches Para.Length, so a sum of
    /// 3 hides an entry with 3 Para values. Otherwise the button shows its countdown.
    /// </summary>
    public void OpenEntrance(ActivityMeta item) {
        if (item.IsActivityNow()) {
            if (activityNowID != item.ActivityID) {
                activityNowID = item.ActivityID;
                PlayerData.Instance.GetActivitySum = 0;
                PlayerData.Instance.GetAccruingCoin = 0;
                PlayerData.Instance.guideDate4 = PlayerData.Instance.guideDate4.Remove(2, 1).Insert(2, "0");
                ActivityRedEvent();
            }
            if (item.Type == 101 && PlayerData.Instance.GetActivitySum == 1) {
                isActivityOpen = false;
                iconChange.InitIconShow("BtnActTheme", false);

                return;
            }
            if (item.Type == 102 && PlayerData.Instance.GetActivitySum >= item.Para.Length) {
                isActivityOpen = false;
                iconChange.InitIconShow("BtnActTheme", false);

                return;
            }
            isActivityOpen = true;
            BalloonTime.text = GlobalTools.InitTime(item.GetMissionTimeRemaining());
            iconChange.InitIconShow("BtnActTheme", true);
        } else if (!item.IsActivityStart() || item.IsActivityEnd()) {
            isActivityOpen = false;
            iconChange.InitIconShow("BtnActTheme", false);
        }
    }

    /// <summary>
    /// Set by OpenEntrance; OpenActivity checks it first, ahead of the theme and room flags.
    /// </summary>
    public bool isActivityOpen = false;
    [SerializeField]
    private Text BalloonTime;

    int specialNowID = 0;
    private void InitSpecialID() {
        foreach (ActivitySpecialMeta item in ActivitySpecialMeta.GetAll()) {
            if (item.IsActivityNow(PlayerData.Instance.SpecLoginTime) && item.Type == 1001) {
                specialNowID = item.ActivityID;
                break;
            }
        }
    }
    /// <summary>
    /// Only type 1001 counts, timed against SpecLoginTime, and the loop stops at the first running
    /// one. A new ID resets SpecReceiveNum and the gift red dot. Once one reward is received the
    /// button hides. Non-running entries that haven't started or have ended hide the button, but a
    /// later running entry can show it again.
    /// </summary>
    public void OpenSpecialEntrance() {
        foreach (ActivitySpecialMeta item in ActivitySpecialMeta.GetAll()) {
            if (item.Type == 1001) {
                if (item.IsActivityNow(PlayerData.Instance.SpecLoginTime)) {
                    if (specialNowID != item.ActivityID) {
                        specialNowID = item.ActivityID;
                        PlayerData.Instance.SpecReceiveNum = 0;
                        PlayerData.Instance.guideDate4 = PlayerData.Instance.guideDate4.Remove(1, 1).Insert(1, "0");
                        GiftRedEvent();
                    }
                    //单日限时活动领取完全后消失
                    if (item.Type == 1001 && PlayerData.Instance.SpecReceiveNum == 1) {
                        iconChange.InitIconShow("BtnGift", false);

                        break;
                    }
                    SpecTime.text = GlobalTools.InitTime(item.GetMissionTimeRemaining(PlayerData.Instance.SpecLoginTime));
                    iconChange.InitIconShow("BtnGift", true);

                    break;
                } else if (!item.IsActivityStart() || item.IsActivityEnd(PlayerData.Instance.SpecLoginTime)) {
                    iconChange.InitIconShow("BtnGift", false);
                }
            }
        }
        iconChange.Init();
    }

    int limitNowID = 0;
    [SerializeField]
    private Text LimitTime;
    public bool IsLimitOpen;
    private void InitLimitID() {
        foreach (ActivitySpecialMeta item in ActivitySpecialMeta.GetAll()) {
            if (item.IsActivityNow(PlayerData.Instance.LimitOpenTime) && item.Type == 1002) {
                limitNowID = item.ActivityID;
                break;
            }
        }
    }

    /// <summary>
    /// Only type 1002 counts, and only while LimitDisplay is 1. The first running match stops the
    /// loop: it shows its countdown while LimitReceiveNum is 0 and hides otherwise. Every type-1002
    /// entry before it that fails the check hides the button and sets character 3 of guideDate4
    /// back to '0' in memory.
    /// </summary>
    public void OpenLimitEntrance() {
        foreach (ActivitySpecialMeta item in ActivitySpecialMeta.GetAll()) {
            if (item.Type == 1002) {
                if (PlayerData.Instance.LimitDisplay == 1 && item.IsActivityNow(PlayerData.Instance.LimitOpenTime)) {
                    if (limitNowID != item.ActivityID) {
                        limitNowID = item.ActivityID;
                        PlayerData.Instance.guideDate4 = PlayerData.Instance.guideDate4.Remove(3, 1).Insert(3, "0");
                        LimitRedEvent();
                    }
                    if (PlayerData.Instance.LimitReceiveNum == 0) {
                        LimitTime.text = GlobalTools.InitTime(item.GetMissionTimeRemaining(PlayerData.Instance.LimitOpenTime));
                        iconChange.InitIconShow("BtnLimit", true);
                        break;
                    } else {
                        iconChange.InitIconShow("BtnLimit", false);
                        break;
                    }
                } else {
                    iconChange.InitIconShow("BtnLimit", false);
                    PlayerData.Instance.guideDate4 = PlayerData.Instance.guideDate4.Remove(3, 1).Insert(3, "0");
                    LimitRedEvent();
                }
            }
        }
        iconChange.Init();
    }

    /// <summary>
    /// Set by BalloonEntrance for an ended theme whose furniture was not claimed;
    /// RefreshMisEntrance reads it before writing ThemeBackImg.
    /// </summary>
    private bool isThemeEnd = false;
    public bool isThemeOpen = false;
    int ThemeNowID = 0;
    int ThemeGroup = 0;
    private void InitThemeID() {
        foreach (ActivitySpecialMeta item in ActivitySpecialMeta.GetAll()) {
            if (item.IsActivityNow() && item.Type == Constants.ACTIVITY_TYPE_FURNITURE) {
                ThemeNowID = item.ActivityID;
                ThemeGroup = item.Group;
                break;
            }
        }
    }

    /// <summary>
    /// The red dot resets only when both the ActivityID and the Group differ from the stored ones.
    /// The countdown is measured from the item's own StartDate through FormatChange. ThemeBackImg
    /// is written only after the first guide has started.
    /// </summary>
    public void OpenThemeEntrance(ActivitySpecialMeta item) {
        if (item.IsActivityNow()) {
            if (ThemeNowID != item.ActivityID && ThemeGroup != item.Group) {
                ThemeNowID = item.ActivityID;
                ThemeGroup = item.Group;
                PlayerData.Instance.guideDate4 = PlayerData.Instance.guideDate4.Remove(2, 1).Insert(2, "0");
                ActivityRedEvent();
            }

            isThemeOpen = true;
            BalloonTime.text = GlobalTools.InitTime(item.GetMissionTimeRemaining(item.FormatChange(item.StartDate)));
            if (PlayerData.Instance.guideDate1[0] != '0') {
                PlayerPrefs.SetString("ThemeBackImg", item.LoginBg);
            }
            iconChange.InitIconShow("BtnActTheme", true);
        } else {
            isThemeOpen = false;
            iconChange.InitIconShow("BtnActTheme", false);
        }
    }

    int RoomNowID = 0;
    public bool isRoomOpen = false;
    private void InitRoomID() {
        foreach (ActivitySpecialMeta item in ActivitySpecialMeta.GetAll()) {
            if (item.IsActivityNow() && item.Type == 1004) {
                RoomNowID = item.ActivityID;
                break;
            }
        }
    }
    /// <summary>
    /// A new room ID resets GetRoomCount. The red dot is turned on both for a new ID and whenever
    /// IsCanReceive is true.
    /// </summary>
    public void OpenRoomEntrance(ActivitySpecialMeta item) {
        if (item.IsActivityNow()) {
            if (RoomNowID != item.ActivityID) {
                RoomNowID = item.ActivityID;
                PlayerData.Instance.GetRoomCount = 0;
                PlayerData.Instance.guideDate4 = PlayerData.Instance.guideDate4.Remove(2, 1).Insert(2, "0");
                ActivityRedEvent();
            }
            if (PlayerData.Instance.IsCanReceive()) {
                PlayerData.Instance.guideDate4 = PlayerData.Instance.guideDate4.Remove(2, 1).Insert(2, "0");
                ActivityRedEvent();
            }
            isRoomOpen = true;
            BalloonTime.text = GlobalTools.InitTime(item.GetMissionTimeRemaining());
            iconChange.InitIconShow("BtnActTheme", true);
        } else {
            isRoomOpen = false;
            iconChange.InitIconShow("BtnActTheme", false);
        }
    }

    /// <summary>
    /// When the player has an FbId other than "0" but no own photo ("0"), that photo is downloaded
    /// and uploaded as the player's own. Otherwise the stored photo is loaded. A null texture or
    /// one named "none" leaves the image unchanged. rimUserPhoto's GameObject is passed as the task
    /// owner, which OnDisable uses to cancel.
    /// </summary>
    private void UserPhotoEvent() {
        if (PlayerData.Instance.FbId != "0" && PlayerData.Instance.UserPhoto == "0") {
            RemoteTextureManager.Instance.AddFbPhotoPicTask(PlayerData.Instance.FbId, rimUserPhoto.gameObject, delegate (Texture2D tex) {
                if (tex != null && tex.name != "none") {
                    rimUserPhoto.texture = tex;
                    StartCoroutine(UploadUserPhoto(tex));
                }
            });
        }else {
            RemoteTextureManager.Instance.AddPhotoPicTask(PlayerData.Instance.UserPhoto, rimUserPhoto.gameObject, delegate (Texture2D tex) {
                if (tex != null && tex.name != "none") {
                    rimUserPhoto.texture = tex;
                }
            });
        }
    }

    /// <summary>
    /// Encodes to JPEG and posts it as the form field "image" with the file name "UserId_1.jpg".
    /// ChangePhotoSend runs only if the request finished with no error text.
    /// </summary>
    IEnumerator UploadUserPhoto(Texture2D userTex) {
        byte[] bytes = userTex.EncodeToJPG();
        WWWForm form = new WWWForm();
        string name = string.Format("{0}_{1}", PlayerData.Instance.UserId, 1);
        form.AddBinaryData("image", bytes, name + ".jpg", "image/jpeg");
        //上传图像
        WWW uploadInfo = new WWW(ResourceURL.Instance.PhotoUploadUrl, form);
        yield return uploadInfo;
        if (uploadInfo.isDone && string.IsNullOrEmpty(uploadInfo.error)) {
            ChangePhotoSend(name, userTex);
        }
    }

    /// <summary>
    /// After edit_face replies, the texture is stored in RemoteTextureManager under the photo URL
    /// for the new name, so later loads of that name can use it without downloading again.
    /// </summary>
    void ChangePhotoSend(string name, Texture2D tex) {
        NormalInfoSend normalInfoSend = new NormalInfoSend();
        normalInfoSend.value = 1;
        normalInfoSend.msg = name;
        string json = JsonUtility.ToJson(normalInfoSend);
        NetWork.Instance.NetWortRequest("edit_face", json, delegate (BackBean back) {
            PlayerData.Instance.UserPhoto = name;
            RemoteTextureManager.Instance.UpdateTextureDic(ResourceURL.Instance.PhotoPicUrl + name + ".jpg", tex);
            rimUserPhoto.texture = tex;
        });
    }

    private void UserNameEvent() {
        txtUserName.text = PlayerData.Instance.UserName;
    }
    /// <summary>
    /// The frame image is shown only when UserFrame is positive, and only then is its art loaded
    /// from PassPic.
    /// </summary>
    private void UserFrameEvent()
    {
        rimUserFrame.gameObject.SetActive(PlayerData.Instance.UserFrame > 0);
        if (PlayerData.Instance.UserFrame > 0)
        {
            rimUserFrame.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(PlayerData.Instance.UserFrame).FramePic);
        }
    }

    /// <summary>
    /// The bar fills between the current and next level thresholds, with level 1 starting from 0.
    /// With thresholds of 300 and 500, an exp of 400 gives (400-300)/(500-300) = 0.5. The
    /// level-prize dot turns on whenever the shown level text changes, including the first call if
    /// the prefab text differs; nothing here turns it off.
    /// </summary>
    private void LvAndExpEvent() {
        int exp = PlayerData.Instance.Exp;
        int lv = LevelPrizeMeta.GetLv(exp);
        float downScale = lv == 1 ? 0 : LevelPrizeMeta.GetMeta(lv).Exp;
        float upScale = LevelPrizeMeta.GetMeta(lv + 1).Exp;
        if (txtLv.text != lv.ToString()) { imgLevelPrizeRed.gameObject.SetActive(true); }
        txtLv.text = lv.ToString();
        imgExp.fillAmount = (exp - downScale) / (upScale - downScale);
    }

    private void CardRedEvent() {
        imgCardRed.gameObject.SetActive(PlayerData.Instance.IsGetCard);
    }

    private void MailRedEvent() {
        int mailCount = PlayerData.Instance.MailCount;
        txtMailCount.text = mailCount.ToString();
        imgMailRed.gameObject.SetActive(mailCount > 0);
    }

    /// <summary>
    /// The dot shows if character 0 or character 2 is '1', so the string needs at least three
    /// characters. A null string leaves the dot as it was.
    /// </summary>
    private void CollectionRedEvent() {
        if (PlayerData.Instance.CollectionRed != null) {
            char[] collectionRedArr = PlayerData.Instance.CollectionRed.ToCharArray();
            if (collectionRedArr[0].Equals('1') || collectionRedArr[2].Equals('1')) {
                collectionRed.SetActive(true);
            }else {
                collectionRed.SetActive(false);
            }
        }
    }

    private void FlowerRedEvent() {
        if (PlayerData.Instance.FlowerRed == 0) {
            flowerRed.SetActive(false);
        } else {
            flowerRed.SetActive(true);
        }
    }

    /// <summary>
    /// Instantiates one copy under the object named "MainCanvas" for each fragment. Each copy is
    /// stacked 150 units above the last, starting 229 above the bottom edge: with GameHeight 1080,
    /// y is -311 for the first copy and -161 for the second.
    /// </summary>
    private void FlowerFragmentEvent() {
        if (PlayerData.Instance.FlowerFragment.Count > 0) {
            for (int i = 0; i < PlayerData.Instance.FlowerFragment.Count; i++) {
                var flowerObj = Instantiate(flowerFragmentObj, GameObject.Find("MainCanvas").transform).transform.Find("flowerFragment");
                var flowerCs = flowerObj.GetComponent<FlowerFragment>();
                flowerCs.init(PlayerData.Instance.FlowerFragment[i].id, PlayerData.Instance.FlowerFragment[i].count);
                flowerCs.transform.parent.localPosition = new Vector3(-9990, -RateAdaptation.Instance.GameHeight / 2 + 229 + i * 150, 0);
            }
        }
    }

    /// <summary>
    /// These badges each read one character of guideDate4, and '0' means show: 1 gift, 2 activity,
    /// 3 limit, 5 activity mission.
    /// </summary>
    private void ActivityRedEvent() {
        imgActRed.gameObject.SetActive(PlayerData.Instance.guideDate4[2] == '0');
    }

    private void ActMissionRedEvent() {
        imgActMissionRed.SetActive(PlayerData.Instance.guideDate4[5] == '0');
    }

    private void CheckinRedEvent() {
        isCheckPopup = PlayerData.Instance.GetCheckInGet(NetWork.Instance.SystemTime.Day);
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so the dot shows when GetMsgRed is true, or when NewsTime
    /// is non-zero and differs from OldNewsTime.
    /// </summary>
    private void MsgRedEvent() {
        imgMsgRed.gameObject.SetActive(DataCache.Instance.GetMsgRed() || PlayerData.Instance.NewsTime != 0 && PlayerData.Instance.NewsTime != PlayerData.Instance.OldNewsTime);
    }

    private void MissionRedEvent() {
        int missionCount = PlayerData.Instance.TaskCount;
        imgMisRed.gameObject.SetActive(missionCount > 0);
    }

    private void GiftRedEvent() {
        imgGiftRed.gameObject.SetActive(PlayerData.Instance.guideDate4[1] == '0');
    }

    private void LimitRedEvent() {
        imgLimitRed.gameObject.SetActive(PlayerData.Instance.guideDate4[3] == '0');
    }

    /// <summary>
    /// When today's check-in is not yet taken and a theme is open, character 6 of guideDate4 is
    /// saved as '0'. isThemeOpen is already set here because RefreshActivity runs first in Init.
    /// </summary>
    private void ActViewOpen() {
        
        if (!PlayerData.Instance.GetCheckInGet(NetWork.Instance.SystemTime.Day) && isThemeOpen) {
            var actData = PlayerData.Instance.guideDate4.Remove(6, 1).Insert(6, "0");
            PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(actData,4);
            PlayerPrefs.SetString("Guide"+PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
        }
    }

    /// <summary>
    /// The default DateTime(1,1,1) marks the first call, which only records the time. Later calls
    /// reset check-in data when the year or month differs from the stored time (a stored month 1
    /// against a current month 2 resets) and read the state again. Either way the list opens if
    /// today is still unclaimed.
    /// </summary>
    public void RefreshCheckIn() {
        CheckinRedEvent();
        if (oldTime == new DateTime(1,1,1)) {
            oldTime = NetWork.Instance.SystemTime;
            if (!isCheckPopup) {
                MainUI.Instance.ShowPopup<CheckInList>(true).Init();
            }
        }else {
            if (oldTime.Year != NetWork.Instance.SystemTime.Year || oldTime.Month != NetWork.Instance.SystemTime.Month) {
                PlayerData.Instance.InitCheckIn(0);
            }
            CheckinRedEvent();
            oldTime = NetWork.Instance.SystemTime;
            if (!isCheckPopup) {
                MainUI.Instance.ShowPopup<CheckInList>(true).Init();
            }
        }
    }

    public DateTime oldTime;

    /// <summary>
    /// Star is held in hundredths and shown with two decimals, so 1234 shows as "12.34".
    /// </summary>
    private void StarChangeEvent()
    {
        txtStarCount.text = string.Format("{0:F2}", PlayerData.Instance.Star * 0.01);
        txtStar2Count.text = string.Format("{0:F2}", PlayerData.Instance.Star * 0.01);
    }

    /// <summary>
    /// Shown as current over PowerLimit, so 37 with a limit of 50 shows "37/50". Any value of 1000
    /// or more shows as "999+".
    /// </summary>
    private void HeartChangeEvent() {
        int heart = PlayerData.Instance.Heart;
        txtHeartCount.text = string.Format("{0}/{1}", heart >= 1000 ? "999+" : heart.ToString(), ConfigMeta.Get(1).PowerLimit);
        txtHeart2Count.text = string.Format("{0}/{1}", heart >= 1000 ? "999+" : heart.ToString(), ConfigMeta.Get(1).PowerLimit);
    }

    

    /// <summary>
    /// Called after Heart has already been raised. After a 0.12 s real-time delay, the counter
    /// tweens from newNum-num up to newNum over 0.55 s: a gain of 5 reaching 30 counts from 25 to
    /// 30. The top counter is used when no panel or full panel is open, and the left "2" counter
    /// when a panel is open. When only a full panel is open, nothing animates. Values of 1000 or
    /// more are skipped because the text shows "999+".
    /// </summary>
    public void AddHeartAnim(int num) {
        int newNum = PlayerData.Instance.Heart;
        int max = ConfigMeta.Get(1).PowerLimit;
        if (newNum >=1000 ) {
            return;
        }

        if (MainUI.Instance.IsNullPanel()&&MainUI.Instance.IsNullFullPanel()) {
            StartCoroutine(Wait(0.12f, delegate {
                DOTween.To(() => newNum - num, (int x) => { txtHeartCount.text = string.Format("{0}/{1}", x, max); }, newNum, 0.55f);
            }));

            anTopHeart.Play("HeartTop");
            parTopHeart.Play();
        } else if (!MainUI.Instance.IsNullPanel()) {
            StartCoroutine(Wait(0.12f, delegate {
                DOTween.To(() => newNum - num, (int x) => { txtHeart2Count.text = string.Format("{0}/{1}", x, max); }, newNum, 0.55f);
            }));

            anLeftHeart.Play("HeartLeft");
            parLeftHeart.Play();
        }
    }

    /// <summary>
    /// N0 formats with thousands separators from the current culture, such as "12,345".
    /// </summary>
    private void GoldChangeEvent() {
        int gold = PlayerData.Instance.Gold;
        txtGoldCount.text = gold.ToString("N0");
        txtGold2Count.text = gold.ToString("N0");
    }

    /// <summary>
    /// Same routing as AddHeartAnim, with a 0.88 s tween and no upper cap.
    /// </summary>
    public void AddGoldAnim(int num) {
        int newNum = PlayerData.Instance.Gold;
        if (MainUI.Instance.IsNullPanel() && MainUI.Instance.IsNullFullPanel()) {
            StartCoroutine(Wait(0.12f, delegate {
                DOTween.To(() => newNum - num, (int x) => { txtGoldCount.text = x.ToString("N0"); }, newNum, 0.88f);
            }));

            anTopGold.Play("GoldTop");
            parTopGold.Play();
        } else if (!MainUI.Instance.IsNullPanel()) {
            StartCoroutine(Wait(0.12f, delegate {
                DOTween.To(() => newNum - num, (int x) => { txtGold2Count.text = x.ToString("N0"); }, newNum, 0.88f);
            }));
            anLeftGold.Play("GoldLeft");
            parLeftGold.Play();
        }
    }
    
    private void DiamondChangeEvent() {
        int diamond = PlayerData.Instance.Diamond;
        txtDiamondCount.text = diamond.ToString("N0");
        txtDiamond2Count.text = diamond.ToString("N0");
    }

    public void AddDiamAnim(int num) {
        int newNum = PlayerData.Instance.Diamond;
        if (MainUI.Instance.IsNullPanel() && MainUI.Instance.IsNullFullPanel()) {
            StartCoroutine(Wait(0.12f, delegate {
                DOTween.To(() => newNum - num, (int x) => { txtDiamondCount.text = x.ToString("N0"); }, newNum, 0.88f);
            }));
            anTopDiam.Play("DiamTop");
            parTopDiam.Play();
        } else if (!MainUI.Instance.IsNullPanel()) {
            StartCoroutine(Wait(0.12f, delegate {
                DOTween.To(() => newNum - num, (int x) => { txtDiamond2Count.text = x.ToString("N0"); }, newNum, 0.88f);
            }));
            anLeftDiam.Play("DiamLeft");
            parLeftDiam.Play();
        }
    }

    private void MedalChangeEvent()
    {
        int medal = PlayerData.Instance.Medal;
        txtMedalCount.text = medal.ToString("N0");
        txtMedal2Count.text = medal.ToString("N0");
    }

    public void AddMedalAnim(int num)
    {
    }

    /// <summary>
    /// Defers the hand check to the end of the frame through WaitFrameEnd.
    /// </summary>
    public void FreshGuideHand(bool deActive = false) {
        StartCoroutine(WaitFrameEnd(deActive));
    }

    [SerializeField]
    private GameObject designHand;
    [SerializeField]
    private GameObject friendHand;
    [SerializeField]
    private GameObject storyHand;
    [SerializeField]
    private GameObject collectionHand;
    [SerializeField]
    private GameObject flowersHand;
    [SerializeField]
    private GameObject communityHand;

    /// <summary>
    /// All hands hide when deActive is set or a guide is playing. Otherwise the hands are checked
    /// in priority order: design, friend, story, collection, flowers, community. Design needs 12
    /// works or fewer, while friend and story need 13 to 18, and each later hand requires all
    /// earlier ones to be hidden, so at most one hand is ever active.
    /// </summary>
    IEnumerator WaitFrameEnd(bool deActive) {
        yield return new WaitForEndOfFrame();
        if (deActive || GuideMgr.Instance.IsGuidePlay()) {
            designHand.SetActive(false);
            friendHand.SetActive(false);
            storyHand.SetActive(false);
            collectionHand.SetActive(false);
            flowersHand.SetActive(false);
            communityHand.SetActive(false);
        }else {
            designHand.SetActive((PlayerData.Instance.guideDate1[2] != '0' && PlayerData.Instance.guideDate1[2] != '1' && PlayerData.Instance.guideDate1[13] != '0' && PlayerData.Instance.GetWorksCount() <= 12 && !IsAllFinish()));
            friendHand.SetActive(PlayerData.Instance.GetWorksCount() >= 13 && PlayerData.Instance.GetWorksCount() <= 18 && PlayerData.Instance.guideDate1[6]!='2');
            storyHand.SetActive((PlayerData.Instance.GetWorksCount() >= 13 && PlayerData.Instance.GetWorksCount() <= 18 && PlayerData.Instance.guideDate1[7]!='2' && !friendHand.activeSelf));
            collectionHand.SetActive(!designHand.activeSelf && !friendHand.activeSelf && !storyHand.activeSelf && PlayerData.Instance.honorIsOpen == 1 && PlayerData.Instance.guideDate1[13] == '0');
            flowersHand.SetActive(!designHand.activeSelf && !friendHand.activeSelf && !storyHand.activeSelf && !collectionHand.activeSelf && PlayerData.Instance.flowerIsOpen == 1 && PlayerData.Instance.guideDate1[22] == '0');
            communityHand.SetActive(!designHand.activeSelf && !friendHand.activeSelf && !storyHand.activeSelf && !collectionHand.activeSelf && !flowersHand.activeSelf && PlayerData.Instance.communityIsOpen == 1 && PlayerData.Instance.guideDate1[30] == '0');
        }
    }

    /// <summary>
    /// Takes today's running missions with the lowest MissionFinish values first, keeps six, and
    /// returns false if any of those six is unfinished. An empty list returns true.
    /// </summary>
    private bool IsAllFinish() {
        DateTime time = NetWork.Instance.SystemTime;
        int date = int.Parse(time.ToString("yyyyMMdd"));
        List<MissionMeta> missionTodos = MissionIndexMeta.Get(date).Design.Where(x => MissionMeta.Get(x).IsMissionNow()).OrderBy(x => PlayerData.Instance.MissionFinish(x)).Select(MissionMeta.Get).Take(6).ToList();
        bool isAllfinish = true;
        foreach (var item in missionTodos) {
            if (PlayerData.Instance.MissionFinish(item.MissionId) == 0) { isAllfinish = false; break; }
        }
        return isAllfinish;
    }

    /// <summary>
    /// Uses real time, so the wait still completes while Time.timeScale is 0.
    /// </summary>
    IEnumerator Wait(float second, Action callback) {
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    /// <summary>
    /// True when any active furniture that is not CAN_SEE_CANNOT_UNLOCK has met its unlock
    /// condition but has not been unlocked yet.
    /// </summary>
    public bool CanShowRedPoint() {
        var list = FurnitureMeta.GetAll().Where(Current => Current.LimitedIndex != Constants.CAN_SEE_CANNOT_UNLOCK && Current.IsActivate == Constants.ACTIVATE).OrderBy(Current => Current.LimitedIndex).ToList();
        foreach (var itemMeta in list) {
            if (CanUnlock(itemMeta) && !PlayerData.Instance.IsUnlock(itemMeta.FurnitureId.ToString())) return true;
        }

        return false;
    }

    /// <summary>
    /// The unknown-type value of -1 never reaches a non-negative LimitedNum.
    /// </summary>
    private bool CanUnlock(FurnitureMeta itemMeta) {
        float curVal = CurrentProValue(itemMeta);
        float targetVal = LimitedConditionMeta.Get(itemMeta.LimitedIndex).LimitedNum;
        if (curVal >= targetVal) {
            return true;
        }

        return false;
    }

    private int CurrentProValue(FurnitureMeta itemMeta) {
        switch (LimitedConditionMeta.Get(itemMeta.LimitedIndex).LimitedType) {
            case 1:
                return PlayerData.Instance.buyCardTimes;
            case 2:
                // Type 2 tests bit (LimitedNum-1) of rech: with LimitedNum 3 it checks bit 2. When
                // the bit is set it returns 100, which CanUnlock then compares against LimitedNum
                // (100 ≥ 3).
                if ((PlayerData.Instance.rech >> (LimitedConditionMeta.Get(itemMeta.LimitedIndex).LimitedNum - 1) & 1) == 0) {
                    return 0;
                }
                return 100;
            case 3:
                return PlayerData.Instance.GetWorksCount();
            case 4:
                return LevelPrizeMeta.GetLv(PlayerData.Instance.Exp);
            case 5:
                return PlayerData.Instance.loginDatTimes;
            case 6:
                return PlayerData.Instance.favourableWorks;
            default:
                return - 1;
        }
    }

    /// <summary>
    /// Holds the first FirstUIMgr that woke up, and is cleared only when that same instance is
    /// destroyed.
    /// </summary>
    public static FirstUIMgr Instance { get; private set; }

    /// <summary>
    /// Init runs before the events are subscribed and before Instance is set, so code reached from
    /// Init cannot get this object through Instance.
    /// </summary>
    private void Awake() {
        Init();

        PlayerData.Instance.OnUserPhotoChange += UserPhotoEvent;
        PlayerData.Instance.OnUserNameChange += UserNameEvent;
        PlayerData.Instance.OnUserFrameChange += UserFrameEvent;
        PlayerData.Instance.OnExpChange += LvAndExpEvent;
        PlayerData.Instance.OnMailCountChange += MailRedEvent;
        PlayerData.Instance.OnCollectionRedChange += CollectionRedEvent;
        PlayerData.Instance.OnFlowerRedChange += FlowerRedEvent;
        PlayerData.Instance.OnFlowerFragmentChange += FlowerFragmentEvent;
        PlayerData.Instance.OnCheckinCountChange += CheckinRedEvent;
        PlayerData.Instance.OnStarChange += StarChangeEvent;
        PlayerData.Instance.OnHeartChange += HeartChangeEvent;
        PlayerData.Instance.OnGoldChange += GoldChangeEvent;
        PlayerData.Instance.OnDiamondChange += DiamondChangeEvent;
        PlayerData.Instance.OnMedalChange += MedalChangeEvent;
        PlayerData.Instance.OnTaskCountChange += MissionRedEvent;
        PlayerData.Instance.OnMsgTimeChange += MsgRedEvent;
        PlayerData.Instance.OnNewsChange += MsgRedEvent;
        PlayerData.Instance.OnCardChange += CardRedEvent;
        PlayerData.Instance.OnPassRedChange += RefreshPassRed;
        if (Instance == null) {
            Instance = this;
        }
    }

    /// <summary>
    /// Must stay paired with the subscriptions in Awake, so that PlayerData keeps no handlers of a
    /// destroyed object.
    /// </summary>
    private void OnDestroy() {
        PlayerData.Instance.OnUserPhotoChange -= UserPhotoEvent;
        PlayerData.Instance.OnUserNameChange -= UserNameEvent;
        PlayerData.Instance.OnUserFrameChange -= UserFrameEvent;
        PlayerData.Instance.OnExpChange -= LvAndExpEvent;
        PlayerData.Instance.OnMailCountChange -= MailRedEvent;
        PlayerData.Instance.OnCollectionRedChange -= CollectionRedEvent;
        PlayerData.Instance.OnFlowerRedChange -= FlowerRedEvent;
        PlayerData.Instance.OnFlowerFragmentChange -= FlowerFragmentEvent;
        PlayerData.Instance.OnCheckinCountChange -= CheckinRedEvent;
        PlayerData.Instance.OnStarChange -= StarChangeEvent;
        PlayerData.Instance.OnHeartChange -= HeartChangeEvent;
        PlayerData.Instance.OnGoldChange -= GoldChangeEvent;
        PlayerData.Instance.OnDiamondChange -= DiamondChangeEvent;
        PlayerData.Instance.OnMedalChange -= MedalChangeEvent;
        PlayerData.Instance.OnTaskCountChange -= MissionRedEvent;
        PlayerData.Instance.OnMsgTimeChange -= MsgRedEvent;
        PlayerData.Instance.OnNewsChange -= MsgRedEvent;
        PlayerData.Instance.OnCardChange -= CardRedEvent;
        PlayerData.Instance.OnPassRedChange -= RefreshPassRed;
        if (Instance == this) {
            Instance = null;
        }
    }

    /// <summary>
    /// Cancels photo downloads still pending for rimUserPhoto's GameObject, provided
    /// RemoteTextureManager still exists.
    /// </summary>
    private void OnDisable() {
        if (RemoteTextureManager.Instance != null) {
            RemoteTextureManager.Instance.CancelTask(rimUserPhoto.gameObject);
        }
    }
}
