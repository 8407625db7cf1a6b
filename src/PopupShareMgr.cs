/*
 * Drives the popup that submits a furnished scene as a work. Init fills the screenshot preview,
 * reward texts, vote-time label and description toggles from the given ShopViewCore, and every
 * later step reads that view. OnClickEnter checks hearts and vote time, then SubmitDesign starts
 * SubmitPhoto, which captures the scene, uploads it as a JPEG form and, on a "true" reply, calls
 * SubmitWorks to send the work record. SubmitWorksCallback then updates player data, caches the
 * image, plays the exp and level animations and closes the panels. Upload failures are counted
 * across retries to pick between two error popups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using XLua;

//立刻分享作品弹窗
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class PopupShareMgr : MonoBehaviour
{
    public RawImage rawPhoto;//截图
    public Text txtAwait;//投票剩余时间
    public Text txtGold;
    public Text txtDiamond;
    public Text txtMedal;//奖励勋章
    public Text txtExp;//经验
    public Text txtPlace;
    public InputField inpInfo;//作品描述

    public Toggle tog1;
    public Toggle tog2;
    public Toggle tog3;
    public ToggleGroup togGroup;

    public GameObject cloaseButton;

    public GameObject fingerGroup;//第一步作品提交黑名的时候过30秒显示的手指提示

    public GameObject loadGo;

    /// <summary>
    /// Set in Init and read by nearly every other method, so Init must run before any button
    /// handler or coroutine here.
    /// </summary>
    private ShopViewCore view;//作品上传界面
    private Texture2D scenePhoto;//屏幕截图
    /// <summary>
    /// Computed once in Init from the model counts, then reused by the exp text, LikeTimes and the
    /// works_send payload.
    /// </summary>
    private int diam;//用掉的钻石数
    private int cash;//用掉的现金数
    private int prob;//被投票概率

    #region 防止重复点击提交作品按钮
    /// <summary>
    /// Starts at DateTime.MinValue, so the first submit always passes the two-second check in
    /// SubmitDesign.
    /// </summary>
    private DateTime lastTime;
    private DateTime nowTime;
    #endregion

    #region 本地存储作品图片
    /// <summary>
    /// Filled by SubmitPhoto and read again in SubmitWorksCallback to build the cache path, so the
    /// callback depends on the upload having run first.
    /// </summary>
    private string designName;
    private byte[] imageBytes;
    #endregion

    #region 作品提交
    /// <summary>
    /// Reset to zero only in OnClickEnter, so retries through ReSubmitDesign keep counting and the
    /// second failure in a row gets the error popup with the help action.
    /// </summary>
    private int errorNum;
    #endregion

    #region 今日任务
    /// <summary>
    /// Holds the task type chosen in the heart-shortage popup until LeaveDaily runs after the
    /// panels close.
    /// </summary>
    private int taskType;
    #endregion

    public void Init(ShopViewCore view)
    {
        loadGo.SetActive(false);
        GuideMgr.Instance.SendPoint(5);
        // Fires a second guide point only when the player has exactly one saved work.
        if (PlayerData.Instance.GetWorksCount() == 1)
        {
            GuideMgr.Instance.SendPoint(20);
        }
        fingerGroup.SetActive(false);
        // For mission 10001 the close button is hidden and a finger hint is scheduled instead.
        cloaseButton.SetActive(view.missionMeta.MissionId != 10001);
        if (view.missionMeta.MissionId == 10001)
        {
            GuideMgr.Instance.InitSpace(1);
            StartCoroutine(FingerGourpAppear());
        }

        this.view = view;

        //截图
        scenePhoto = null;
        (rawPhoto.transform as RectTransform).sizeDelta = new Vector2(635, 635 * view.sceneRt.height / view.sceneRt.width);
        rawPhoto.texture = view.sceneRt;

        //显示奖励     
        PrizeMeta prize = PrizeMeta.Get(view.missionMeta.Prize);
        txtGold.text = string.Format("+{0}", prize.Coin);
        txtDiamond.text = string.Format("+{0}", prize.Diamond);
        // Each reward row is hidden through its parent when that reward is zero.
        txtGold.transform.parent.gameObject.SetActive(prize.Coin > 0);
        txtDiamond.transform.parent.gameObject.SetActive(prize.Diamond > 0);
        txtMedal.text = string.Format("+{0}", prize.Medal);
        diam = GetDiam();
        cash = GetCash();
        // The exp label shows the sum of diamonds and cash spent, e.g. 30 diamonds plus 200 cash
        // shows "+230".
        txtExp.text = string.Format("+{0}", diam + cash);
        txtExp.transform.parent.gameObject.SetActive(PlayerData.Instance.GetWorksCount() == 0 ? false:true);
        //初始化投票日期框
        InitAwait();
        //初始化作品描述框
        inpInfo.interactable = true;
        inpInfo.text = string.Empty;
        // Turning all three off first makes the later tog1 assignment a real change, so tog1's
        // value-changed event fires even if it was already on.
        tog1.isOn = false;
        tog2.isOn = false;
        tog3.isOn = false;
        tog1.isOn = true;
    }

    //新手引导投票未开启手指提示显示
    IEnumerator FingerGourpAppear()
    {
        // Uses scaled time, so a paused time scale delays the hint; OnDisable also cancels it.
        yield return new WaitForSeconds(30);
        fingerGroup.SetActive(true);
    }

    //初始化投票日期框
    void InitAwait()
    {
        // Three mission ids use fixed hours; others take the remaining vote time in milliseconds
        // and floor it to whole hours, e.g. 93,600,000 ms gives 26.
        int hours;
        if (view.missionMeta.MissionId == 10000)
        {
            hours = 24;
        }
        else if (view.missionMeta.MissionId == 10001)
        {
            hours = 1;
        }
        else if (view.missionMeta.MissionId == 19999)
        {
            hours = 24;
        }
        else
        {
            long time = view.missionMeta.GetVoteTimeRemaining();
            hours = Mathf.FloorToInt(time / 3600000f);
        }       
        // Above 25 hours the label uses a day-and-hour form, e.g. 50 hours gives 2 and 2; exactly
        // 25 shows fixed 1 and 1; 2 to 24 shows hours alone; 1 or less, including negatives, shows
        // 1.
        if (hours > 25)
        {
            txtAwait.text = string.Format("{0} {1} {2} {3} {4}", TextContentMeta.GetText(11193), hours / 24, TextContentMeta.GetText(11194), hours % 24, TextContentMeta.GetText(11197));
        }
        else if (hours > 24)
        {
            txtAwait.text = string.Format("{0} 1 {1} 1 {2}", TextContentMeta.GetText(11193), TextContentMeta.GetText(11194), TextContentMeta.GetText(11196));
        }
        else if (hours > 1)
        {
            txtAwait.text = string.Format("{0} {1} {2}", TextContentMeta.GetText(11193), hours, TextContentMeta.GetText(11197));
        }
        else
        {
            txtAwait.text = string.Format("{0} 1 {1}", TextContentMeta.GetText(11193), TextContentMeta.GetText(11196));
        }
    }

    //提交作品
    void SubmitDesign()
    {
        nowTime = DateTime.Now;
        TimeSpan ts = nowTime - lastTime;
        // Ignores clicks within two seconds of the last accepted submit so one tap cannot start
        // two uploads.
        if (ts.TotalSeconds < 2)
        {
            return;
        }
        if (PlayerData.Instance.GetWorksCount() == 1)
        {
            GuideMgr.Instance.SendPoint(21);
        }
        lastTime = nowTime;
        loadGo.SetActive(true);
        StartCoroutine(SubmitPhoto());
        // Runs right after the upload coroutine starts, without waiting for its result.
        ScrewImageCtrl.instance.EnterWorksPage(ScrewImageCtrl.FROM_SUBMIT_WORK);
    }

    /// <summary>
    /// Retry path used by the error popups; it skips the two-second check, the guide point and
    /// EnterWorksPage.
    /// </summary>
    void ReSubmitDesign()
    {
        loadGo.SetActive(true);
        StartCoroutine(SubmitPhoto());
    }

    //上传作品截图
    IEnumerator SubmitPhoto()
    {
        // Waiting for the end of the frame lets the capture run after the frame has finished
        // rendering.
        yield return new WaitForEndOfFrame();
        scenePhoto = view.SaveHouseImage();
        imageBytes = scenePhoto.EncodeToJPG();

        // The upload name joins user id and mission id, e.g. user 123 on mission 456 gives
        // "123_456" and the file "123_456.jpg".
        designName = string.Format("{0}_{1}", PlayerData.Instance.UserId, view.missionMeta.MissionId);

        WWWForm uploadDesign = new WWWForm();
        uploadDesign.AddBinaryData("image", imageBytes, designName + ".jpg", "image/jpeg");
        uploadDesign.AddField("userId", PlayerData.Instance.UserId.ToString());
        uploadDesign.AddField("session", NetWork.Instance.session);
        WWW wwwUploadDesign = new WWW(ResourceURL.Instance.DesignUploadUrl, uploadDesign);

        // Polls once per real-time second for up to 30 seconds; a request that finished with an
        // error does not break the loop, so it counts toward the timeout too.
        int i = 0;
        while (i < 30)
        {
            if (wwwUploadDesign.isDone && string.IsNullOrEmpty(wwwUploadDesign.error))
            {
                break;
            }

            yield return new WaitForSecondsRealtime(1);
            i++;

            // On the thirtieth wait the request is dropped and the failure counted; the first
            // failure shows a plain retry popup, later ones a popup with retry and help actions.
            if (i == 30)
            {                
                wwwUploadDesign.Dispose();

                errorNum++;
                NetWork.Instance.SendError(924, string.Empty, 1);
                if (errorNum > 1)
                {
                    CommonPopupMgr.Instance.ShowErrorPopup(13134, 13135, PopupBtnType.Null, PopupBtnType.OK, 12106,
                        () => { ReSubmitDesign(); }, null, () => { CommonPopupMgr.Instance.ShowHelp(13140, 13141); });
                }
                else
                {
                    CommonPopupMgr.Instance.ShowPopup(13066, 13067, PopupBtnType.Null, PopupBtnType.OK,
                        () => { ReSubmitDesign(); });
                }
            }
        }

        // i below 30 means the loop broke on a finished, error-free request, so its body can be
        // read.
        if (i < 30)
        {
            string str = System.Text.Encoding.UTF8.GetString(wwwUploadDesign.bytes, 0, wwwUploadDesign.bytes.Length);  
            if (str == "true")
            {
                if (wwwUploadDesign.isDone && string.IsNullOrEmpty(wwwUploadDesign.error) && str == "true")
                {
                    wwwUploadDesign.Dispose();
                    SubmitWorks();
                }
                else if (!string.IsNullOrEmpty(wwwUploadDesign.error))
                {
                    wwwUploadDesign.Dispose();
                    MainUI.Instance.HidePopup(this.gameObject, null, true, true);
                }
            }
            else if (str == "resent") //sign字符串超时，需要重新登录
            {
                wwwUploadDesign.Dispose();

                NetWork.Instance.SendError(932, string.Empty, 1);
                CommonPopupMgr.Instance.ShowPopup(13151, 13152, PopupBtnType.Confirm,
                            () =>
                            {
                                UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Login");
                            });
            }
            else
            {
                wwwUploadDesign.Dispose();

                errorNum++;
                NetWork.Instance.SendError(924, string.Empty, 1);
                if (errorNum > 1)
                {
                    CommonPopupMgr.Instance.ShowErrorPopup(13134, 13135, PopupBtnType.Null, PopupBtnType.OK, 12106,
                        () => { ReSubmitDesign(); }, null, () => { CommonPopupMgr.Instance.ShowHelp(13140, 13141); });
                }
                else
                {
                    CommonPopupMgr.Instance.ShowPopup(13066, 13067, PopupBtnType.Null, PopupBtnType.OK,
                        () => { ReSubmitDesign(); });
                }
            }
        }

        // Reached on every path, so the loading overlay is hidden whether the upload succeeded,
        // failed or timed out.
        loadGo.SetActive(false);
    }

    //作品提交
    void SubmitWorks()
    {
        prob = LikeTimes();

        // When no description was typed, the placeholder text of the selected toggle is sent
        // instead.
        string detail = string.IsNullOrEmpty(inpInfo.text) ? txtPlace.text : inpInfo.text;
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(detail);
        // The description travels as Base64 of its UTF-8 bytes, e.g. "Hi" becomes "SGk=".
        detail = Convert.ToBase64String(bytes);
        List<BubbleBean> bubbles = new List<BubbleBean>();
        // Fills bubbles as a side effect and returns the count sent as num.
        int extNum = SetBubbleList(bubbles);
        var worksInfoSend = new WorksInfoSend
        {
            id = view.missionMeta.MissionId,
            diamond = diam,
            gold = cash,
            type = GetTypeId(),
            scene = view.typeIconMeta.MissionId.ToString(),
            text = detail,
            score = prob,
            stocks = GetStocks(),
            bubbles = bubbles.ToArray(),
            num = extNum
        };
        string ie = JsonUtility.ToJson(worksInfoSend);
        NetWork.Instance.NetWortRequest("works_send", ie, SubmitWorksCallback);//分享作品
    }

    //的到场景对应的风格type（9种）
    int GetTypeId()
    {
        int typeId = 0;
        // Only the first three characters of the scene name are matched, so the name must be at
        // least three characters long; an unlisted prefix leaves typeId at 0.
        switch (view.typeIconMeta.MissionScene.Substring(0, 3))
        {
            case "r01":
                typeId = 3; break;
            case "r02":
                typeId = 4; break;
            case "r03":
                typeId = 5; break;
            case "r10":
                typeId = 1; break;
            case "r11":
                typeId = 2; break;
            case "r12":
                typeId = 6; break;
            case "r13":
                typeId = 7; break;
            case "r05":
                typeId = 8; break;
            case "r07":
                typeId = 9; break;
            case "r08":
                typeId = 10; break;
            default:
                break;
        }
        return typeId;
    }

    //搜集全部家居信息
    int SetBubbleList(List<BubbleBean> bubbles)
    {
        int extNum = 0;
        foreach (KeyValuePair<int, Slot> item in view.slotDic)
        {
            // Only slots with a LinkId of zero or less are reported.
            if (item.Value.slotMeta.LinkId <= 0)
            {
                BubbleBean bubble = new BubbleBean
                {
                    id = item.Key,
                    typeList = item.Value.slotMeta.TypesId,
                    furnitureId = (item.Value.furnitureGo != null && item.Value.furnitureGo.activeSelf) ? item.Value.furnitureMeta.FurnitureId : 0
                };
                bubbles.Add(bubble);
                // A slot whose first type id is 643 adds 4 when empty and 1 when furnished; any
                // other slot adds 1, e.g. one empty 643 slot, one furnished 643 slot and one other
                // slot give 6; TypesId must not be empty.
                if (item.Value.slotMeta.TypesId[0] == 643)
                {
                    if(item.Value.furnitureGo == null || !item.Value.furnitureGo.activeSelf)
                    {
                        extNum += 4;
                    }
                    else
                    {
                        extNum++;
                    }
                }
                else
                {
                    extNum++;
                }
            }
        }
        return extNum;
    }

    //上传作品回调
    void SubmitWorksCallback(BackBean bean)
    {
        //将家居图片存储到缓存中
        string cachePath = ResourceURL.Instance.WorksPictureCache + designName + ".jpg";
        // Stores the uploaded JPEG locally under the same name used for the upload.
        GlobalTools.SaveCache(cachePath, imageBytes);

        WorksInfoBack data = JsonUtility.FromJson<WorksInfoBack>(bean.back);      
        MainUI.Instance.PassUpgrade = data.showView; ;

        #region 数据更新

        WorksBean myself = new WorksBean()
        {
            worksId = data.worksId,
            userId = PlayerData.Instance.UserId,
            time = data.time,
            score = prob,
            missionId = view.missionMeta.MissionId,
            text = string.IsNullOrEmpty(inpInfo.text) ? txtPlace.text : inpInfo.text
        };

        Feed1Bean feedself = new Feed1Bean()
        {
            worksId = data.worksId,
            like = 0,
            reply = 0,
            share = 0,
            all = 0,
            liked = 0,
            good = 0,
            bad = 0,
            isSystem = false,
            works = myself
        };

        #endregion

        view.CleanAll();//清空所有辅助线

        // Levels are capped at the configured maximum: exp at or beyond the next level's threshold
        // stores next.Exp - 1 and sets nowLv to the cap, e.g. a threshold of 5000 with 5200
        // returned stores 4999.
        int levelMax = ConfigMeta.Get(1).LevelLimit;//玩家可升级最高等级
        LevelPrizeMeta next = LevelPrizeMeta.GetMeta(levelMax + 1);//下一个级别对象
        int oldLv = LevelPrizeMeta.GetLv(PlayerData.Instance.Exp);//作品保存前的等级
        int nowLv = data.exp < next.Exp ? LevelPrizeMeta.GetLv(data.exp) : levelMax;//作品保存后的等级
        // Kept before the update so the exp gain shown later is data.exp minus the old value.
        int oldExp = PlayerData.Instance.Exp;
        PlayerData.Instance.Exp = data.exp < next.Exp ? data.exp : next.Exp - 1;

        //刷新每日一关的次数
        PlayerData.Instance.AddWorksCount();

        #region 获得第一次进入新房的提示
        if (FirstUIMgr.Instance != null && FirstUIMgr.Instance.isRoomOpen)
        {
            PlayerData.Instance.AddRoomCount();

            FirstUIMgr.Instance.BalloonEntrance();
        }
        #endregion

        PlayerData.Instance.AddMission(view.missionMeta.MissionId, view.typeIconMeta.MissionId);

        PlayerData.Instance.AddSeries(view.missionMeta.Type, view.missionMeta.MissionId);

        // Removes the locally saved entry keyed by user id and mission id now that the work is
        // submitted.
        PlayerPrefs.DeleteKey(string.Format("{0}-{1}", PlayerData.Instance.UserId, view.missionMeta.MissionId));

        int cost = 0;
        // Task 2 gets the total count of consumed stocks and task 1 gets one per submission.
        foreach (var item in data.del.stocks)
        {
            cost += item.count;
        }
        PlayerData.Instance.TaskAddNum(2, cost);
        PlayerData.Instance.TaskAddNum(1, 1);

        DataCache.Instance.AddSelfWorks(feedself);
        DataCache.Instance.AddRecently(data.del.stocks);

        //清空图片缓存
        RemoteTextureManager.Instance.CleanCache();

        // Mission 10001 closes everything at once and plays a fixed level 1 to 2 animation;
        // rewards are applied only after the guide reward callback.
        if (view.missionMeta.MissionId == 10001)
        {
            MainUI.Instance.HidechoosePanel();
            MainUI.Instance.HideFullPanel(view.gameObject, view.GetType());
            MainUI.Instance.HidePopup(this.gameObject, null, false, true);
            view.shopViewScene.CleanSceneCache();//资源管理类
            ScrewImageCtrl.instance.AddScrewImage();//添加拼图碎片
            // Scaling to zero hides the popup visually while its coroutines keep running.
            transform.localScale = Vector3.zero;

            // Marks the first character of guideDate1 as "2", stores the result locally under
            // "Guide" plus the user id and sends it to the server.
            string guideData = PlayerData.Instance.guideDate1.Remove(0, 1).Insert(0, "2");
            PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(guideData, 1);
            PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
            NetWork.Instance.NetWortRequest("info_guide", JsonUtility.ToJson(new NormalInfoSend()
            {
                value = 98,
                msg = PlayerData.Instance.guideDate.ToString()
            }), x => { });

            MainUI.Instance.ShowAnim<UpLvAnim>().Init(1, 2, 0, LevelPrizeMeta.GetMeta(2).Exp, delegate
            {
                GuideMgr.Instance.InitGuideReward(data.add, delegate
                {
                    PlayerData.Instance.ReceiveRewardBackdata(data.add, data.del);
                    PlayerData.Instance.ReceiveRewardBackdata(data.level, null);
                });
            });
        }
        else
        {
            // Other missions close their panels after 0.3 real-time seconds; if this object is
            // disabled first, OnDisable stops the coroutine and the callback never runs.
            StartCoroutine(Wait(0.3f, () =>
            {
                // Missions below 80000 close the choose panel; others close through FirstUIMgr.
                if (view.missionMeta.MissionId < 80000)
                {
                    MainUI.Instance.HidechoosePanel();
                }
                else
                {
                    FirstUIMgr.Instance.CloseActMission();
                }

                view.shopViewScene.CleanSceneCache();//资源管理类
                ScrewImageCtrl.instance.AddScrewImage();//添加拼图碎片
                transform.localScale = Vector3.zero;
                MainUI.Instance.HideFullPanel(view.gameObject, view.GetType());
                MainUI.Instance.HidePopup(this.gameObject, null, false, true);
            }));

            if (view.missionMeta.MissionId == 19999)
            {
                string guideData = PlayerData.Instance.guideDate1.Remove(11, 1).Insert(11, "2");
                PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(guideData, 1);
                PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
                NetWork.Instance.NetWortRequest("info_guide", JsonUtility.ToJson(new NormalInfoSend()
                {
                    value = 98,
                    msg = PlayerData.Instance.guideDate.ToString()
                }), x => { });
            }
            else if (view.missionMeta.MissionId == 10000)
            {
                string guideDataDetail2 = PlayerData.Instance.guideDate1.Remove(12, 1).Insert(12, "2");
                PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(guideDataDetail2, 1);
                // Both edits start from guideDate1, so the stored value is the one built from the
                // second call.
                string guideDataDetail = PlayerData.Instance.guideDate1.Remove(2, 1).Insert(2, "2");
                PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(guideDataDetail, 1);
                PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
                NetWork.Instance.NetWortRequest("info_guide", JsonUtility.ToJson(new NormalInfoSend()
                {
                    value = 98,
                    msg = PlayerData.Instance.guideDate.ToString()
                }), x => { });
            }
            GuideMgr.Instance.SendType((int)view.typeIconMeta.MissionId);//课程新手引导

            // Rewards and level data are applied before the exp animation starts rather than
            // inside its callbacks.
            PlayerData.Instance.ReceiveRewardBackdata(data.add, data.del);
            PlayerData.Instance.ReceiveRewardBackdata(data.level, null);

            MainUI.Instance.CleanFullPanel();
            GameLevelMgr gameLevelMgr = MainUI.Instance.ShowFullPanel<GameLevelMgr>(false, true);
            gameLevelMgr.PlayAnim(view.missionMeta.MissionId, delegate (Action callback)
            {
                // Shows the exp gained, then the level-up animation only when the level rose; both
                // paths mark guide index 8 once when the player has exactly two works, then call
                // the panel's callback and check pass upgrades.
                MainUI.Instance.ShowAnim<GainExpAnim>().Init(data.exp - oldExp, data.add, oldLv < nowLv, view.missionMeta.MissionId, delegate
                {
                    if (oldLv < nowLv)
                    {
                        MainUI.Instance.ShowAnim<UpLvAnim>().Init(oldLv, nowLv, oldExp, data.exp, delegate
                        {
                            if (PlayerData.Instance.GetWorksCount() == 2 && PlayerData.Instance.guideDate1[8] != '2')
                            {
                                PlayerData.Instance.guideDate1 = PlayerData.Instance.guideDate1.Remove(8, 1).Insert(8, "2");
                                GuideMgr.Instance.InitFullScreenType(0, false, new List<int>() { 20153 }, false);
                            }

                            callback.Invoke();
                            MainUI.Instance.CheckPassUpgrade();
                        });
                    }
                    else //等级不变
                    {
                        if (PlayerData.Instance.GetWorksCount() == 2 && PlayerData.Instance.guideDate1[8] != '2')
                        {
                            PlayerData.Instance.guideDate1 = PlayerData.Instance.guideDate1.Remove(8, 1).Insert(8, "2");
                            GuideMgr.Instance.InitFullScreenType(0, false, new List<int>() { 20153 }, false);
                        }

                        callback.Invoke();
                        MainUI.Instance.CheckPassUpgrade();
                    }
                });
            });
            // Moving the level panel to first sibling draws it beneath its siblings.
            gameLevelMgr.transform.SetAsFirstSibling();
        }
    }

    IEnumerator Wait(float second, Action callback)
    {
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    //投票数量计算
    int LikeTimes()
    {
        int like;
        if (view.missionMeta.MissionId == 10001)
        {
            // Next's upper bound is exclusive, so these give 86 to 94, 80 to 82 and 82 to 90.
            System.Random ran = new System.Random();
            like = ran.Next(86, 95);
        }
        else if (view.missionMeta.MissionId == 10000)
        {
            System.Random ran = new System.Random();
            like = ran.Next(80, 83);
        }
        else if (view.missionMeta.MissionId == 19999)
        {
            System.Random ran = new System.Random();
            like = ran.Next(82, 91);
        }
        else
        {
            // Sums two configured power curves of total spend, rounds, and caps at 100; there is
            // no lower bound.
            float probValue = Mathf.Pow((diam + cash + ConfigMeta.Get(1).Para) * ConfigMeta.Get(1).Radio, ConfigMeta.Get(1).Index) * ConfigMeta.Get(1).Radio1 * 20f;
            float probValue1 = Mathf.Pow((diam + cash + ConfigMeta.Get(1).Para1) * ConfigMeta.Get(1).Radio3, ConfigMeta.Get(1).Index1) * ConfigMeta.Get(1).Radio4 * 100f;
            like = Mathf.RoundToInt(probValue + probValue1);
            if (like > 100)
            {
                like = 100;
            }
        }
        return like;
    }

    //获取用掉的钻石数
    int GetDiam()
    {
        int diam = 0;
        foreach (KeyValuePair<int, int> item in view.shopViewModel.modelCount)
        {
            // Only entries with a positive count add price times count, e.g. 3 of an item priced
            // 10 adds 30.
            if (item.Value > 0)
            {
                FurnitureMeta fm = FurnitureMeta.Get(item.Key);
                diam += fm.PriceDiamond1 * item.Value;
            }
        }
        return diam;
    }

    //获取用掉的现金数
    int GetCash()
    {
        int cash = 0;
        foreach (KeyValuePair<int, int> item in view.shopViewModel.modelCount)
        {
            if (item.Value > 0)
            {
                FurnitureMeta fm = FurnitureMeta.Get(item.Key);
                cash += fm.PriceDollar1 * item.Value;
            }
        }
        return cash;
    }

    //获取库存使用信息
    StockBean[] GetStocks()
    {
        List<StockBean> stockList = new List<StockBean>();
        foreach (KeyValuePair<int, int> item in view.shopViewModel.modelCount)
        {
            StockBean stock = new StockBean
            {
                id = item.Key,
                count = item.Value
            };
            stockList.Add(stock);
        }
        // Every model entry becomes a stock first, then entries with zero or negative counts are
        // removed.
        stockList.RemoveAll(x => x.count <= 0);

        return stockList.ToArray();
    }

    //分享_领取奖励
    void ShareSend()
    {
        // Sends a reply_edit of type 4 with zero ids; ShareBack only reads the returned state.
        ReplyInfoSend replyInfoSend = new ReplyInfoSend
        {
            worksId = 0,    //作品ID
            authorId = 0,   //作品作者ID
            type = 4,
            text = "0",
        };
        string ie = JsonUtility.ToJson(replyInfoSend);
        NetWork.Instance.NetWortRequest("reply_edit", ie, ShareBack);
    }
    void ShareBack(BackBean back)
    {
        NormalInfoBack data = JsonUtility.FromJson<NormalInfoBack>(back.back);
        if (data.state != 0)
        {
            return;
        }
    }

    //分享成功回调
    void ShareSucceed(string str)
    {
        // Each share outcome unsubscribes all three handlers, so one click on share is handled
        // once.
        DelShareEvent();
        //分享成功发接口
        ShareSend();
    }

    //分享取消回调
    void ShareCancel(string str)
    {
        DelShareEvent();
    }

    //分享失败回调
    void ShareFail(string str)
    {
        NetWork.Instance.SendError(930, string.Empty, 1);
        DelShareEvent();
        CommonPopupMgr.Instance.ShowPopup(13008, 13009, PopupBtnType.Confirm, null);
    }

    //添加分享事件
    void AddShareEvent()
    {
        ZalreVexAndriodMgr.Instance.OnFacebookShareSucceed += ShareSucceed;
        ZalreVexAndriodMgr.Instance.OnFacebookShareCancel += ShareCancel;
        ZalreVexAndriodMgr.Instance.OnFacebookShareFail += ShareFail;
    }

    //移除分享事件
    void DelShareEvent()
    {
        ZalreVexAndriodMgr.Instance.OnFacebookShareSucceed -= ShareSucceed;
        ZalreVexAndriodMgr.Instance.OnFacebookShareCancel -= ShareCancel;
        ZalreVexAndriodMgr.Instance.OnFacebookShareFail -= ShareFail;
    }

    public void OnClickToggle1(bool isOn)
    {
        if (isOn)
        {
            // Once a preset is chosen, switch-off is turned off so one preset toggle always stays
            // on.
            if (togGroup.allowSwitchOff)
            {
                togGroup.allowSwitchOff = false;
            }
            // Choosing a preset clears typed text and shows the preset as the placeholder that
            // SubmitWorks falls back on.
            inpInfo.text = string.Empty;
            txtPlace.text = TextContentMeta.GetText(11153);
        }
    }

    public void OnClickToggle2(bool isOn)
    {
        MusicTool.Instance.PlaySound();
        if (isOn)
        {
            if (togGroup.allowSwitchOff)
            {
                togGroup.allowSwitchOff = false;
            }
            inpInfo.text = string.Empty;
            txtPlace.text = TextContentMeta.GetText(11154);
        }
    }

    public void OnClickToggle3(bool isOn)
    {
        MusicTool.Instance.PlaySound();
        if (isOn)
        {
            if (togGroup.allowSwitchOff)
            {
                togGroup.allowSwitchOff = false;
            }
            inpInfo.text = string.Empty;
            txtPlace.text = TextContentMeta.GetText(11155);
        }
    }

    public void OnValueChange(string str)
    {
        // Typing lets the group be empty and turns every preset off; clearing the text turns
        // switch-off back off and restores tog1 if none is on.
        if (!string.IsNullOrEmpty(str))
        {
            if (!togGroup.allowSwitchOff)
            {
                togGroup.allowSwitchOff = true;
            }
            if (tog1.isOn)
            {
                tog1.isOn = false;
            }
            if (tog2.isOn)
            {
                tog2.isOn = false;
            }
            if (tog3.isOn)
            {
                tog3.isOn = false;
            }
        }
        else
        {
            if (togGroup.allowSwitchOff)
            {
                togGroup.allowSwitchOff = false;
            }           
            if (!tog1.isOn && !tog2.isOn && !tog3.isOn)
            {
                tog1.isOn = true;
            }
        }
    }

    public void OnClickInput()
    {
        MusicTool.Instance.PlaySound();
        // Banned players get a non-interactive field and no keyboard.
        if(GlobalTools.IsBanned())
        {
            inpInfo.interactable = false;
            return;
        }
        inpInfo.interactable = true;
        inpInfo.ActivateInputField();
    }

    public void OnClickEnter()
    {
        MusicTool.Instance.PlaySound();
        // Too few hearts opens a popup for the shortfall, e.g. 3 hearts against a cost of 5 asks
        // for 2; its first action retries this method, the second goes to the daily task.
        if (PlayerData.Instance.Heart < view.missionMeta.Power)
        {
            NetWork.Instance.SendMsg("power", 1);
            MainUI.Instance.ShowPopup<EnoughPopup>(true).Init(0, view.missionMeta.Power - PlayerData.Instance.Heart,1, delegate
            {
                OnClickEnter();
            },delegate (int taskType)
            {
                this.taskType = taskType;
                StartCoroutine(GoDaily());
            });
        }
        else if (view.missionMeta.MissionId != 10001 && view.missionMeta.MissionId != 10000 && view.missionMeta.MissionId != 19999 && view.missionMeta.GetVoteTimeRemaining() < 14400000)
        {
            GuideMgr.Instance.LightHint(14013);
        }
        else
        {
            GuideMgr.Instance.SendPoint(6);
            if (PlayerData.Instance.GetWorksCount() == 1)
            {
                GuideMgr.Instance.SendPoint(21);
            }
            // A fresh submission resets the failure count, so retries escalate only within one
            // attempt.
            errorNum = 0;
            SubmitDesign();
        }
    }

    IEnumerator GoDaily()
    {
        view.BackDaily();
        MainUI.Instance.HidechoosePanel();
        GameObject dailyTaskMgrGo = MainUI.Instance.GetPopup<DailyTaskMgr>().gameObject;
        MainUI.Instance.HidePopup(dailyTaskMgrGo, null, false, true);
        MainUI.Instance.HidePopup(this.gameObject, null, true, true);

        // Waiting a frame lets the hides above take effect before the level panel is hidden and
        // LeaveDaily runs.
        yield return new WaitForEndOfFrame();
        MainUI.Instance.HideGameLvPanel(true, () =>
        {
            LeaveDaily();
        });
    }

    void LeaveDaily()
    {
        // Task types outside 1 to 6 do nothing.
        switch (taskType)
        {
            case 1:
                MainUI.Instance.ShowFullPanel<GameLevelMgr>(true, true).Init();//单课程，回到首页，打开关卡列表
                break;
            case 2:
                MainUI.Instance.ShowFullPanel<GameLevelMgr>(true, true).Init();//多人赛，回到首页，打开关卡列表
                break;
            case 3:
                FirstUIMgr.Instance.OpenNews();//点赞喜欢别人的作品
                break;
            case 4:
                MainUI.Instance.ShowFullPanel<VoteMgr>(true, true).Init(0);//发布作品，回到首页，打开投票界面
                break;
            case 5:
                FirstUIMgr.Instance.OpenNews();//点赞喜欢别人的作品（首页,打开news）
                break;
            case 6:
                FirstUIMgr.Instance.OpenNews();//点赞喜欢别人的作品（首页,打开news）
                break;
        }
    }

    //立即分享作品
    public void OnClickShare()
    {
        MusicTool.Instance.PlaySound();
        // Handlers are added on each click and removed by whichever outcome arrives.
        AddShareEvent();   
        ZalreVexAndriodMgr.Instance.FacebookShare();
    }

    public void OnClickBack()
    {
        MusicTool.Instance.PlaySound();
        view.HandShowCtrl();
        MainUI.Instance.HidePopup(this.gameObject, null, true, true);
    }

    void OnDisable()
    {
        // Cancels pending upload polling, the finger hint and delayed closes whenever the popup is
        // disabled.
        StopAllCoroutines();
    }
}
