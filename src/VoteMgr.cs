/*
 * Drives a two-slot voting screen where works come from the "vote_works" request and a like or
 * unlike vote both submits the verdict and returns the next work. isShow1 marks which slot is
 * visible, and voteWorks1 and voteWorks2 hold each slot's data; a null slot or a score of 0 means
 * no work. After a vote the reply fills the hidden slot, a rating animation plays, the slots
 * slide, and the old slot is cleared. Init must open the screen: it resets layout and flags, then
 * calls VoteWorksSend. A nonzero missionId makes the screen back up the current slots and restore
 * them on close or when no further work arrives.
 */
#pragma warning disable 1591
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[ReflectionUse]
[Hotfix(HotfixFlag.Stateless)]
public class VoteMgr : MonoBehaviour
{
    public ChangeStarLike m_shiyan;
    public RawImage rawWorks1;
    public RawImage rawWorks2;
    public RawImage rawWorksFull1;
    public RawImage rawWorksFull2;
    public RawImage rawPhoto;
    public RawImage rawFrame;
    public Text txtName;
    public Texture texPhoto;
    public GameObject loadingGo1;
    public GameObject loadingGo2;
    public GameObject shade;
    public CanvasGroup canBtn;
    public GameObject showBtn;
    public GameObject Label;
    public GameObject backGo;
    public Toggle togShow;
    public GameObject infoGo;
    public GameObject shareGo;
    public GameObject fingerGo;
    public VotePhotoMoveAnim anWorks1;
    public VotePhotoMoveAnim anWorks2;
    public Animation anBtn;
    public Animation anShadow;
    public Animation anInfo;

    /// <summary>
    /// Data behind slot 1 and slot 2; which one is on screen depends on isShow1.
    /// </summary>
    private VoteWorksBack voteWorks1;
    private VoteWorksBack voteWorks2;
    /// <summary>
    /// Filled only when missionId is nonzero, just before the request that would overwrite the
    /// slots.
    /// </summary>
    private VoteWorksBack backupWorks1;
    private VoteWorksBack backupWorks2;
    private Texture texWorks1;
    private Texture texWorks2;
    private RawImage rawWorks;
    /// <summary>
    /// Handle to the 30-second hint coroutine, kept so OnClickClose can stop it early.
    /// </summary>
    private Coroutine closeHintCo;

    private bool isLike;
    private bool isShow1;
    /// <summary>
    /// Set when the slide ends before the visible image has loaded, so the loader callback reveals
    /// the buttons instead.
    /// </summary>
    private bool isWait;
    private bool isFirst;
    /// <summary>
    /// Zero means general voting; nonzero is sent with each request and enables backup and restore.
    /// </summary>
    private int missionId;
    private Action callback;

    /// <summary>
    /// Runs 30 s after the first-time guide starts; the finger hint appears only if the toggle is
    /// still on.
    /// </summary>
    private void CloseHint()
    {
        fingerGo.SetActive(togShow.isOn);
    }

    private void SetWorks1Tex(Texture tex, VoteWorksBack vote)
    {
        SetWorksTex(tex, vote, rawWorks1, rawWorksFull1);
    }

    private RawImage GetWorks1Tex(VoteWorksBack vote)
    {
        return GetWorksTex(vote, rawWorks1, rawWorksFull1);
    }

    private void SetWorks2Tex(Texture tex, VoteWorksBack vote)
    {
        SetWorksTex(tex, vote, rawWorks2, rawWorksFull2);
    }

    private RawImage GetWorks2Tex(VoteWorksBack vote)
    {
        return GetWorksTex(vote, rawWorks2, rawWorksFull2);
    }

    /// <summary>
    /// The first Scene entry of the work's mission picks the image: below 30000 the normal image
    /// shows the texture, otherwise the full one does, and the other parent is hidden. With a null
    /// or zero-score vote both textures are cleared but parent visibility is left unchanged.
    /// </summary>
    private void SetWorksTex(Texture tex, VoteWorksBack vote, RawImage rawWorks, RawImage rawWorksFull)
    {
        if (vote != null && vote.works.score != 0)
        {
            var pid = MissionMeta.Get(vote.works.missionId).Scene[0];
            if (pid < 30000)
            {
                rawWorks.transform.parent.gameObject.SetActive(true);
                rawWorksFull.transform.parent.gameObject.SetActive(false);
                rawWorks.texture = tex;
                rawWorksFull.texture = null;
            }
            else
            {
                rawWorks.transform.parent.gameObject.SetActive(false);
                rawWorksFull.transform.parent.gameObject.SetActive(true);
                rawWorks.texture = null;
                rawWorksFull.texture = tex;
            }
        }
        else
        {
            rawWorks.texture = null;
            rawWorksFull.texture = null;
        }
    }

    /// <summary>
    /// Makes the same choice as SetWorksTex but only toggles visibility and returns the image; a
    /// null or zero-score vote returns the normal image and touches nothing.
    /// </summary>
    private RawImage GetWorksTex(VoteWorksBack vote, RawImage rawWorks, RawImage rawWorksFull)
    {
        if (vote == null || vote.works.score == 0) return rawWorks;
        var pid = MissionMeta.Get(vote.works.missionId).Scene[0];
        if (pid < 30000)
        {
            rawWorks.transform.parent.gameObject.SetActive(true);
            rawWorksFull.transform.parent.gameObject.SetActive(false);
            return rawWorks;
        }
        rawWorks.transform.parent.gameObject.SetActive(false);
        rawWorksFull.transform.parent.gameObject.SetActive(true);
        return rawWorksFull;
    }

    #region 获取评价作品

    /// <summary>
    /// The branches are checked in order: the cached work from FirstUIMgr, then a leftover work in
    /// slot 2, then an existing slot 1, and only then a server request. A mission always takes the
    /// request path.
    /// </summary>
    private void VoteWorksSend()
    {
        // The cached work is used only while both slots are empty, so it is shown once per
        // session.
        if (FirstUIMgr.Instance.voteWorks.works.score != 0 && voteWorks1 == null && voteWorks2 == null && missionId == 0)
        {
            //缓存拉过来的背景
            voteWorks1 = FirstUIMgr.Instance.voteWorks;
            SetWorks1Tex(FirstUIMgr.Instance.rawWorks, voteWorks1);
            if (voteWorks1.works.score == 0) shade.SetActive(false);
            else InitWorksUI(true);
        }
        else if (voteWorks2 != null && missionId == 0)
        {
            // Init resets isShow1 to true, so a work left in slot 2 is moved with its texture into
            // slot 1 and slot 2 is emptied.
            voteWorks1 = voteWorks2;
            SetWorks1Tex(GetWorks2Tex(voteWorks2).texture, voteWorks1);
            voteWorks2 = null;
            SetWorks2Tex(null, voteWorks2);
            InitWorksUI(true);
        }
        else if (voteWorks1 != null && missionId == 0)
        {
            InitWorksUI(true);
        }
        else
        {
            //备份投票前一关作品
            if (missionId != 0)
            {
                // Textures are read from whichever image GetWorksTex picks, matching how
                // SetWorksTex restores them later.
                backupWorks1 = voteWorks1;
                backupWorks2 = voteWorks2;
                texWorks1 = GetWorks1Tex(voteWorks1).texture;
                texWorks2 = GetWorks2Tex(voteWorks2).texture;
            }
            var send = new NormalInfoSend { value = 0, msg = "0", missionId = missionId != 0 ? missionId.ToString() : string.Empty };
            var json = JsonUtility.ToJson(send);
            NetWork.Instance.NetWortRequest("vote_works", json, VoteWorksBack);
        }
    }

    /// <summary>
    /// The first work always lands in slot 1; a zero score means nothing is available, so the slot
    /// is left null and the shade removed.
    /// </summary>
    private void VoteWorksBack(BackBean bean)
    {
        voteWorks1 = JsonUtility.FromJson<VoteWorksBack>(bean.back);
        if (voteWorks1.works.score == 0)
        {
            voteWorks1 = null;
            shade.SetActive(false);
        }
        else InitWorksUI(true);
    }

    #endregion

    #region 点赞或吐槽

    private void VoteSend(int state)
    {
        // msg packs the visible work as worksId:userId:type:missionId, e.g. works 12 by user 34 of
        // type 1 in mission 5 gives "12:34:1:5". value is 0 for like and 1 for unlike.
        var send = new NormalInfoSend
        {
            value = state,
            msg = isShow1
                ? string.Format("{0}:{1}:{2}:{3}", voteWorks1.works.worksId, voteWorks1.works.userId, voteWorks1.type, voteWorks1.works.missionId)
                : string.Format("{0}:{1}:{2}:{3}", voteWorks2.works.worksId, voteWorks2.works.userId, voteWorks2.type, voteWorks2.works.missionId),
            missionId = missionId != 0 ? missionId.ToString() : string.Empty
        };
        var json = JsonUtility.ToJson(send);
        NetWork.Instance.NetWortRequest("vote_works", json, VoteBack);
    }

    private void VoteBack(BackBean bean)
    {
        // The vote reply carries the next work, which goes into the hidden slot; the star
        // animation uses the score of the work just voted on.
        if (isShow1)
        {
            voteWorks2 = JsonUtility.FromJson<VoteWorksBack>(bean.back);
            PlayAnim(SwitchToFiveSatr(voteWorks1.works.score));
        }
        else
        {
            voteWorks1 = JsonUtility.FromJson<VoteWorksBack>(bean.back);
            PlayAnim(SwitchToFiveSatr(voteWorks2.works.score));
        }
        // false selects the hidden slot, so its image loads while the animation plays.
        InitWorksUI(false);

        PlayerData.Instance.TaskAddNum(4, 1);
    }

    /// <summary>
    /// Maps a score to a star count: below 100 it scales by 0.05 (60 gives 3.0); 100 to 319 gives
    /// 5; 320 to 499 scales by 0.01 (400 gives 4.0); 500 and above gives 5.
    /// </summary>
    private float SwitchToFiveSatr(int score)
    {
        float workScore;
        if (score < 100)
            workScore = score * 0.05f;
        else if (score < 320)
            workScore = 5f;
        else if (score < 500)
            workScore = score * 0.01f;
        else workScore = 5f;
        return workScore;
    }

    #endregion

    #region 动画

    /// <summary>
    /// When isCurrent equals isShow1 slot 1 is chosen, otherwise slot 2. For example, isShow1 true
    /// and isCurrent false loads slot 2. The chosen image is kept in the shared rawWorks field.
    /// </summary>
    private void InitWorksUI(bool isCurrent)
    {
        var loadingGo = isCurrent == isShow1 ? loadingGo1 : loadingGo2;
        var voteWorks = isCurrent == isShow1 ? voteWorks1 : voteWorks2;
        rawWorks = isCurrent == isShow1 ? GetWorks1Tex(voteWorks1) : GetWorks2Tex(voteWorks2);

        if (voteWorks.works.score != 0)
        {
            // A 10-second fallback runs the Init callback if the image has not arrived; both paths
            // clear the callback, so it fires at most once.
            StartCoroutine(Wait(10, delegate
            {
                if (callback != null)
                {
                    callback();
                    callback = null;
                }
            }));
            loadingGo.SetActive(true);
            RemoteTextureManager.Instance.AddWorksPicTask(string.Format("{0}_{1}", voteWorks.works.userId, voteWorks.works.missionId), rawWorks.gameObject, delegate (Texture2D tex)
            {
                loadingGo.SetActive(false);
                rawWorks.texture = tex;

                var pid = MissionMeta.Get(voteWorks.works.missionId).Scene[0];
                // Full-size works get 1920x1080 when Rate is 0 and 1912x1072 otherwise; a texture
                // named "none" gets 1296x1080 instead.
                if (pid >= 30000)
                {
                    var rate = RateAdaptation.Instance.Rate == 0 ? new Vector2(1920, 1080) : new Vector2(1912, 1072);
                    rawWorks.rectTransform.sizeDelta = tex.name != "none" ? rate : new Vector2(1296, 1080);
                }

                // Buttons are revealed for the visible slot, or for the hidden slot once
                // CleanWorks has set isWait because the slide already finished.
                if (isCurrent || isWait)
                {
                    anBtn.Play("ButtonShow");
                    shade.SetActive(false);
                    isWait = false;
                }
                if (callback != null)
                {
                    callback();
                    callback = null;
                }
            });
            //头像
            RemoteTextureManager.Instance.AddPhotoPicTask(voteWorks.user.head.ToString(), null, null);
        }
    }

    /// <summary>
    /// The shade blocks input while the buttons hide and the rating plays; ChangeWorks follows
    /// after 2.3 s of real time.
    /// </summary>
    private void PlayAnim(float number)
    {
        shade.SetActive(true);
        InitInfo();
        anBtn.Play("ButtonHide");
        anShadow.Play("Shadow");
        anInfo.Play("UserPhoto");

        if (isLike)
            m_shiyan.Init(number, isLike);
        else
            m_shiyan.Init(number, isLike);

        StartCoroutine(Wait(2.3f, ChangeWorks));
    }

    /// <summary>
    /// The photo starts as texPhoto and is replaced only by a remote texture that is not null and
    /// not named "none"; the frame shows only when frameId &gt; 0.
    /// </summary>
    private void InitInfo()
    {
        var vote = isShow1 ? voteWorks1 : voteWorks2;
        txtName.text = vote.user.name;
        rawPhoto.texture = texPhoto;
        rawFrame.gameObject.SetActive(vote.user.frameId > 0);
        if (vote.user.frameId > 0)
        {
            rawFrame.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(vote.user.frameId).FramePic, ".png");
        }
        RemoteTextureManager.Instance.AddPhotoPicTask(vote.user.head.ToString(), rawPhoto.gameObject, delegate (Texture2D tex)
        {
            if (tex != null && tex.name != "none")
                rawPhoto.texture = tex;
        });
    }

    /// <summary>
    /// The screen slides to the hidden slot only if it holds a scored work. Otherwise NoWorks runs
    /// and isShow1 stays unchanged.
    /// </summary>
    private void ChangeWorks()
    {
        if (isShow1)
        {
            if (voteWorks2.works.score != 0)
            {
                anWorks1.HideAnim();
                anWorks2.ShowAnim();
            }
            else
            {
                NoWorks();
                return;
            }
        }
        else
        {
            if (voteWorks1.works.score != 0)
            {
                anWorks1.ShowAnim();
                anWorks2.HideAnim();
            }
            else
            {
                NoWorks();
                return;
            }
        }
        isShow1 = !isShow1;
        // After 0.57 s CleanWorks clears the slot that just slid away.
        StartCoroutine(Wait(0.57f, CleanWorks));
    }

    /// <summary>
    /// The previous slots are restored and the panel closes only after the popup's confirm callback
    /// runs.
    /// </summary>
    private void NoWorks()
    {
        shade.SetActive(false);
        CommonPopupMgr.Instance.ShowPopup(13085, 13102, 12001, delegate
        {
            voteWorks1 = backupWorks1;
            voteWorks2 = backupWorks2;
            SetWorks1Tex(texWorks1, voteWorks1);
            SetWorks2Tex(texWorks2, voteWorks2);
            MainUI.Instance.HideFullPanel(gameObject, GetType());
        });
    }

    /// <summary>
    /// isShow1 has already flipped, so it names the slot now on screen and the other slot is
    /// emptied. If the visible image has no texture yet, isWait defers the button reveal to the
    /// loader callback.
    /// </summary>
    private void CleanWorks()
    {
        if (isShow1)
        {
            voteWorks2 = null;
            SetWorks2Tex(null, voteWorks2);

            if (GetWorks1Tex(voteWorks1).texture != null)
                anBtn.Play("ButtonShow");
            else isWait = true;
        }
        else
        {
            voteWorks1 = null;
            SetWorks1Tex(null, voteWorks1);

            if (GetWorks2Tex(voteWorks2).texture != null)
                anBtn.Play("ButtonShow");
            else isWait = true;
        }
        shade.SetActive(false);
    }

    /// <summary>
    /// WaitForSecondsRealtime keeps these delays running when Time.timeScale changes.
    /// </summary>
    private IEnumerator Wait(float second, Action callback)
    {
        yield return new WaitForSecondsRealtime(second);
        callback();
    }
    #endregion

    #region 分享

    #region 发送弹幕

    /// <summary>
    /// Posts a "reply_edit" entry of type 4 for the visible work, with the work's time as its text.
    /// </summary>
    private void ShareSend()
    {
        var send = new ReplyInfoSend
        {
            worksId = isShow1 ? voteWorks1.works.worksId : voteWorks2.works.worksId,
            authorId = isShow1 ? voteWorks1.works.userId : voteWorks2.works.userId,
            type = 4,
            text = isShow1 ? voteWorks1.works.time.ToString() : voteWorks2.works.time.ToString()
        };
        var json = JsonUtility.ToJson(send);
        NetWork.Instance.NetWortRequest("reply_edit", json, ShareBack);
    }

    private void ShareBack(BackBean back)
    {
        var opRate = JsonUtility.FromJson<NormalInfoBack>(back.back);
    }

    #endregion

    #region Facebook

    /// <summary>
    /// Each share result first unsubscribes all three handlers, so subscriptions from repeated
    /// OnClickShare calls do not pile up.
    /// </summary>
    private void ShareSucceed(string str)
    {
        DelShareEvent();
        ShareSend();
    }

    private void ShareCancel(string str)
    {
        DelShareEvent();
    }

    private void ShareFail(string str)
    {
        NetWork.Instance.SendError(930, string.Empty, 1);
        DelShareEvent();
        CommonPopupMgr.Instance.ShowPopup(13008, 13009, 12001, null);
    }

    private void AddShareEvent()
    {
        ZalreVexAndriodMgr.Instance.OnFacebookShareSucceed += ShareSucceed;
        ZalreVexAndriodMgr.Instance.OnFacebookShareCancel += ShareCancel;
        ZalreVexAndriodMgr.Instance.OnFacebookShareFail += ShareFail;
    }

    private void DelShareEvent()
    {
        ZalreVexAndriodMgr.Instance.OnFacebookShareSucceed -= ShareSucceed;
        ZalreVexAndriodMgr.Instance.OnFacebookShareCancel -= ShareCancel;
        ZalreVexAndriodMgr.Instance.OnFacebookShareFail -= ShareFail;
    }

    #endregion

    #endregion

    public void OnClickLike()
    {
        MusicTool.Instance.PlaySound();
        isLike = true;
        VoteSend(0);
    }

    public void OnClickUnlike()
    {
        MusicTool.Instance.PlaySound();
        isLike = false;
        VoteSend(1);
    }

    /// <summary>
    /// The visible work's text is decoded from Base64 as UTF-8 and stored back. If decoding throws,
    /// the original string is kept.
    /// </summary>
    public void OnClickInfo()
    {
        MusicTool.Instance.PlaySound();
        var vote = isShow1 ? voteWorks1 : voteWorks2;

        var text64 = vote.works.text;
        try
        {
            var bytes = Convert.FromBase64String(text64);
            vote.works.text = System.Text.Encoding.UTF8.GetString(bytes);
        }
        catch
        {
            vote.works.text = text64;
        }

        var fear = new Feed1Bean { worksId = vote.works.worksId, good = 0, bad = 0, works = vote.works };
        MainUI.Instance.ShowPanel<WorksInfoMgr>().Init(fear, vote.user);
    }

    public void OnClickShare()
    {
        MusicTool.Instance.PlaySound();
        AddShareEvent();
        ZalreVexAndriodMgr.Instance.FacebookShare();
    }

    /// <summary>
    /// In mission mode the slots and textures saved before the request are put back before the
    /// panel hides.
    /// </summary>
    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        if (missionId != 0)
        {
            voteWorks1 = backupWorks1;
            voteWorks2 = backupWorks2;
            SetWorks1Tex(texWorks1, voteWorks1);
            SetWorks2Tex(texWorks2, voteWorks2);
        }
        MainUI.Instance.HideFullPanel(gameObject, GetType());
        if (closeHintCo != null)
        {
            StopCoroutine(closeHintCo);
            closeHintCo = null;
        }
        // When the guide string's third character is not '2', guide point 12 is sent and the next
        // guide space is started.
        if (PlayerData.Instance.guideDate1[2] != '2')
        {
            GuideMgr.Instance.SendPoint(12);
            GuideMgr.Instance.InitSpace(4, 0.5f);
        }
    }

    public void OnClickHelp()
    {
        if (!isFirst) MainUI.Instance.ShowFaq(10301);
    }

    /// <summary>
    /// The toggle switches the button, label and back objects together and always dismisses the
    /// finger hint.
    /// </summary>
    public void OnShow()
    {
        MusicTool.Instance.PlaySound();
        showBtn.SetActive(togShow.isOn);
        Label.SetActive(togShow.isOn);
        backGo.SetActive(togShow.isOn);
        fingerGo.SetActive(false);
    }

    /// <summary>
    /// Pending image loads for all five image targets are cancelled so callbacks do not write into
    /// a hidden panel.
    /// </summary>
    private void OnDisable()
    {
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(rawWorks1.gameObject);
            RemoteTextureManager.Instance.CancelTask(rawWorks2.gameObject);
            RemoteTextureManager.Instance.CancelTask(rawWorksFull1.gameObject);
            RemoteTextureManager.Instance.CancelTask(rawWorksFull2.gameObject);
            RemoteTextureManager.Instance.CancelTask(rawPhoto.gameObject);
        }
    }

    /// <summary>
    /// The callback is kept until the first work image loads or the 10-second fallback fires.
    /// </summary>
    public void Init(int missionId = 0, Action callback = null)
    {
        this.missionId = missionId;
        this.callback = callback;
        if (missionId == 0)
            NetWork.Instance.SendMsg("vote", 0);
        else base.gameObject.transform.SetAsFirstSibling();

        // The guide runs only when the second character of guideDate1 is not '2'. That character
        // becomes '2', and a third character of '0' becomes '1' while any other becomes '2'. For
        // example, "0000" turns into "0210" before it is saved per user.
        isFirst = PlayerData.Instance.guideDate1[1] != '2';
        if (isFirst)
        {
            var date1 = PlayerData.Instance.guideDate1.Remove(1, 1).Insert(1, "2");
            var date2 = PlayerData.Instance.guideDate1[2] == '0' ? '1' : '2';
            date1 = date1.Remove(2, 1).Insert(2, date2.ToString());
            PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(date1, 1);

            PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
            GuideMgr.Instance.SendPoint(10);
            GuideMgr.Instance.InitFullScreenType(1, false, new List<int> { 20192 }, false, false, 0.5f, null);
            closeHintCo = StartCoroutine(Wait(30, CloseHint));
        }
        infoGo.SetActive(!isFirst);
        shareGo.SetActive(!isFirst);
        fingerGo.SetActive(false);

        // The buttons start invisible and unclickable.
        canBtn.alpha = 0;
        canBtn.blocksRaycasts = false;

        togShow.isOn = true;

        loadingGo1.SetActive(false);
        loadingGo2.SetActive(false);
        anWorks1.transform.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        // Slot 1 sits at the origin and slot 2 one game width to the right, matching isShow1 =
        // true.
        anWorks2.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(RateAdaptation.Instance.GameWidth, 0);
        isShow1 = true;
        isWait = false;
        shade.SetActive(false);

        VoteWorksSend();
    }
}
