/*
 * Drives one entry in a scrolling feed of works. Init fills it from a Feed1Bean and an optional
 * AccountBean, picks a tall standard layout or a shorter wide layout from the mission's first
 * scene id, queues both image downloads, and fills the counts, top label, author, time and score.
 * The feed object is shared state: server replies (score, like, share) and the callbacks from the
 * like, share and comment panels change it in place, and the on-screen counts are redrawn from it.
 * Cells are reused, so Init can run again on the same component; the grading reply checks that the
 * feed has not changed, and OnDisable cancels pending downloads. Like and share both go through
 * the "reply_edit" request, and share first waits for the platform share result events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// 动态列表对象
/// </summary>
[Hotfix(HotfixFlag.Stateless), ReflectionUse]
public class NewsCell : MonoBehaviour
{
    //对象列表
    public RawImage rawWorks;                     //作品图
    /// <summary>
    /// Starts with the texPhoto placeholder; InitUserInfo replaces it only when a usable avatar
    /// download arrives.
    /// </summary>
    public RawImage rawPhoto;                     //个人头像图
    public RawImage frameImg;                     //头像框图片

    /// <summary>
    /// Standard and Full widgets come in pairs: the plain ones sit in infoPanel and the Full ones
    /// in infoPanelFull, and isFullScene decides which one every later update writes to.
    /// </summary>
    public Image imgLike;                       //喜欢图片
    public Image imgLikeFull;

    public Text txtName;                        //名称
    public Text txtTime;                        //时间
    public Text txtInfo;                        //描述
    public Text txtInfoFull;
    public Text txtLike;                        //点赞数量文本
    public Text txtLikeFull;
    public Text txtComment;                     //评论数量文本
    public Text txtCommentFull;
    public Text txtShare;                       //分享数量文本
    public Text txtShareFull;

    public Image imgGrade;                      //评分图片
    public Text txtAwait;                       //评分状态
    public Text txtTop;                         //头部标签

    public GameObject loadingGo;                //图片加载等待图（个人、作品）

    /// <summary>
    /// Init resizes this to 816x680 for the standard layout or 816x459 for the full-scene layout.
    /// </summary>
    public RectTransform worksPhotoTf;          //作品图布局

    public GameObject infoPanel;
    public GameObject infoPanelFull;            //信息面板
    /// <summary>
    /// Init sets preferredHeight to 885 or 664 so the list layout gives the row the matching
    /// height.
    /// </summary>
    public LayoutElement newCellLay;

    [SerializeField]
    private RectTransform topBackRect;          //标签背景图

    /// <summary>
    /// These two sprites mark the like button: shareIcon when feed.liked is 0, sharePreIcon
    /// otherwise.
    /// </summary>
    public Sprite shareIcon;                    //喜爱图片
    public Sprite sharePreIcon;                 //已喜爱图片
    /// <summary>
    /// sprStar is shown once the voting time is over, and sprAwait while the countdown runs.
    /// </summary>
    public Sprite sprStar;                      //闪光图片
    public Sprite sprAwait;                     //等待图片

    public Texture texPhoto;

    public GameObject topBackGo;
    public GameObject topPhotoGo;
    public GameObject topLabelGo;

    [SerializeField]
    private ScrollRect fullScroll;
    [SerializeField]
    private RectTransform contentFullRT;

    /// <summary>
    /// GradeBack, LikeBack, ShareBack and the panel callbacks change this bean in place; its
    /// reference identity also lets the grading reply detect a recycled cell.
    /// </summary>
    private Feed1Bean feed;                     //动态数据
    /// <summary>
    /// When null, InitUserInfo shows the local player's name and avatar, and OnClickUser opens
    /// nothing.
    /// </summary>
    private AccountBean account;                //账户数据
    /// <summary>
    /// When false, the system top decorations are hidden and tapping the author does nothing.
    /// </summary>
    private bool isInNews = false;              //是否是动态列表
    /// <summary>
    /// Set only in Init from the scene id; every later count or sprite update uses it to choose the
    /// Full or standard widget.
    /// </summary>
    private bool isFullScene = false;
    private Action callback;                    //动态列表里面的活动动态回调
    /// <summary>
    /// Init sets this after writing the full-layout text; Update keeps starting RefreshHeight until
    /// the coroutine clears it.
    /// </summary>
    private bool isRefreshScroll = false;

    //初始化列表对象
    public void Init(Feed1Bean feed, AccountBean account, bool isInNews, Action callback = null)
    {
        // Every field is reassigned because the same component can be initialised again for
        // another feed; isFullScene is reset so a cell that used the full layout before does not
        // keep it.
        this.feed = feed;
        this.account = account;
        this.isInNews = isInNews;
        this.callback = callback;
        isFullScene = false;

        // Both panels are hidden first and only one is enabled again below, so a reused cell never
        // shows both.
        infoPanel.SetActive(false);
        infoPanelFull.SetActive(false);
        // The loading image stays until the works download callback hides it; clearing the texture
        // keeps the previous feed's picture off screen meanwhile.
        loadingGo.SetActive(true);
        rawWorks.texture = null;

        // Integer division by 10000 keeps the leading band of the first scene id: 34001 / 10000 =
        // 3 selects the full layout, while 21005 / 10000 = 2 selects the standard one.
        int sceneID = MissionMeta.Get(feed.works.missionId).Scene[0];
        if (sceneID / 10000 >= 3)       //关联3400/3500剧情
        {
            isFullScene = true;
            newCellLay.preferredHeight = 664f;
            worksPhotoTf.sizeDelta = new Vector2(816f, 459f);

            infoPanelFull.SetActive(true);
            txtInfoFull.text = feed.works.text;
            imgLikeFull.sprite = feed.liked != 0 ? sharePreIcon : shareIcon;
            // Line wrapping is only known after the layout pass, so the scroll check is deferred
            // to Update and RefreshHeight.
            isRefreshScroll = true;
        }
        else
        {
            newCellLay.preferredHeight = 885f;
            worksPhotoTf.sizeDelta = new Vector2(816f, 680f);

            infoPanel.SetActive(true);
            txtInfo.text = feed.works.text;
            imgLike.sprite = feed.liked != 0 ? sharePreIcon : shareIcon;
        }

        // The download key joins author and mission, for example user 123 and mission 4567 give
        // "123_4567"; it is registered against rawWorks' GameObject, which OnDisable uses to
        // cancel it.
        RemoteTextureManager.Instance.AddWorksPicTask(string.Format("{0}_{1}", feed.works.userId, feed.works.missionId), rawWorks.gameObject,
            delegate (Texture2D tex)
            {
                loadingGo.SetActive(false);
                rawWorks.texture = tex;
            });

        if (feed.isSystem && account == null)   //开启关卡推荐
        {
            PlayerData.Instance.AddRecommondsID(feed.worksId.ToString());
        }

        // Each counter gets a singular and a plural label text; InitCount hides the counter's
        // parent when the count is zero or below.
        InitCount(isFullScene ? txtLikeFull : txtLike, feed.like, TextContentMeta.GetText(11020), TextContentMeta.GetText(11490));
        InitCount(isFullScene ? txtCommentFull : txtComment, feed.all, TextContentMeta.GetText(11021), TextContentMeta.GetText(11022));
        InitCount(isFullScene ? txtShareFull : txtShare, feed.share, TextContentMeta.GetText(11023), TextContentMeta.GetText(11024));

        if (RateAdaptation.Instance.Rate == 1)    //iPlayx对齐
        {
            topBackRect.offsetMax = new Vector2(70f, 0f);
            topBackRect.offsetMin = new Vector2(-20f, 0f);
        }
        // System feeds show the back, photo and label; other feeds show the label only for badge
        // 1.
        topBackGo.SetActive(feed.isSystem);
        topPhotoGo.SetActive(feed.isSystem);
        topLabelGo.SetActive(feed.isSystem || feed.works.badge == 1);
        // The " " placeholder is turned into an empty string by the check below, so non-system
        // feeds end with a blank label here.
        txtTop.text = feed.isSystem ? InitTopText() : " ";

        if (txtTop.text == " ")
        {
            txtTop.text = string.Empty;
        }

        // Outside the news list the system decorations are hidden and the label depends only on
        // the badge, which overrides the choices made above.
        if (!isInNews)
        {
            topBackGo.SetActive(false);
            topPhotoGo.SetActive(false);
            topLabelGo.SetActive(feed.works.badge == 1);
            txtTop.text = feed.works.badge == 1 ? InitTopText() : string.Empty;
        }

        // These run last because they read the feed and account fields assigned at the top of
        // Init.
        InitUserInfo();
        InitTime();
        InitGrade();
    }

    /// <summary>
    /// The flag is cleared only at the end of the frame, so this starts one RefreshHeight per frame
    /// while the flag is set.
    /// </summary>
    private void Update()
    {
        if (isRefreshScroll)
        {
            StartCoroutine(RefreshHeight());
        }
    }

    private IEnumerator RefreshHeight()
    {
        // Puts the text's glyphs into the font texture so the text generator's line data is ready
        // after layout.
        txtInfoFull.font.RequestCharactersInTexture(txtInfoFull.text, txtInfoFull.fontSize, FontStyle.Normal);
        // Moves the full-layout text back to the top for the new content.
        contentFullRT.anchoredPosition = Vector2.zero;

        // Waiting for the end of the frame lets layout and text generation finish before the line
        // count is read.
        yield return new WaitForEndOfFrame();

        // Scrolling is enabled only when the text wraps past four lines: five lines gives true,
        // four gives false.
        fullScroll.enabled = (txtInfoFull.cachedTextGenerator.lines.Count > 4) ? true : false;
        isRefreshScroll = false;
    }

    /// <summary>
    /// 获取共通动态标签
    /// 动态类型 
    /// 1普通动态  2普通个人动态  3个人排名变动动态  
    /// 4个人通关动态  5氪金通关动态  6活动动态
    /// 7个人崭新一面动态  8个人妙手回春动态
    /// 9个人复仇动态     10个人通稿动态
    /// </summary>
    /// <returns></returns>
    private string InitTopText()
    {
        // Types with no case, such as 0 or 11, return this empty string and leave the label blank.
        string topStr = string.Empty;
        switch (feed.works.type)
        {
            case 3:
                topStr = TextContentMeta.GetText(11219);    //3个人排名变动动态
                break;
            case 4:
                topStr = TextContentMeta.GetText(11221);    //4个人通关动态
                break;
            case 5:
                topStr = TextContentMeta.GetText(11220);    //5氪金通关动态
                break;
            case 1:
                topStr = TextContentMeta.GetText(11102);    //官方运营
                break;
            case 2:
                topStr = TextContentMeta.GetText(11103);    //用户推荐
                break;
            case 6:
                topStr = TextContentMeta.GetText(11222);    //6活动动态
                break;
            case 7:
                topStr = TextContentMeta.GetText(11301);    //7个人崭新一面动态
                break;
            case 8:
                topStr = TextContentMeta.GetText(11302);    //8个人妙手回春动态
                break;
            case 9:
                topStr = TextContentMeta.GetText(11489);    //9个人复仇动态
                break;
            case 10:
                topStr = TextContentMeta.GetText(11494);    //10个人通稿动态
                break;
            default:
                break;
        }
        return topStr;
    }

    private void InitGrade()
    {
        // The meta is used only for the vote time of system photos in the else branch.
        MissionMeta meta = MissionMeta.Get(feed.works.missionId);
        long time = 0;
        if (feed.works.missionId == 10000 || feed.works.missionId == 19999)
        {
            //玩家自己提交的照片（掌镜会）要求添加显示 评分状态、剩余时间；数字分数不显示
            time = (feed.works.time + 24 * 3600 * 1000) - NetWork.Instance.Timestamp;
        }
        else
        {
            time = meta.GetVoteTimeRemaining();     //系统照片
        }
        // Zero or negative time means voting is over: the star is shown and the score comes from
        // the cache or from the server.
        if (time <= 0)     //评分已结束
        {
            imgGrade.gameObject.SetActive(true);
            imgGrade.sprite = sprStar;
            // This blank text stays until the info request below answers.
            txtAwait.text = "    ";
            if (feed.isClearing)            //数据已缓存
            {
                txtAwait.text = FormatScore(feed.works.score);
            }
            else                //数据没有缓存
            {
                // Asks for the info of this single works id; GradeBack handles the answer.
                NormalListSend ns = new NormalListSend();
                ns.value = 1;
                ns.ids = new List<string>();
                ns.ids.Add(feed.worksId.ToString());
                string json = JsonUtility.ToJson(ns);
                // The current bean is captured so that, if Init assigns another feed before the
                // reply arrives, the comparison fails and the old reply is dropped.
                Feed1Bean requestedFeed = feed;
                NetWork.Instance.NetWortRequest("info_works", json,
                    delegate (BackBean back)
                    {
                        if (requestedFeed == feed)
                        {
                            GradeBack(back);
                        }
                    });
            }
        }
        else
        {
            imgGrade.gameObject.SetActive(true);
            imgGrade.sprite = sprAwait;
            // The remaining milliseconds are shown as a countdown.
            txtAwait.text = GlobalTools.CountDown(time);
        }
    }

    /// <summary>
    /// 格式化分数，小于等于100乘以0.05，大于100除以100
    /// </summary>
    /// <param name="score"></param>
    /// <returns></returns>
    private string FormatScore(int score)
    {
        string result;
        // The int score is compared with the float 100: 8750 becomes 8750 * 0.01 = "87.50".
        if (score > 100f)     //100分
        {
            result = string.Format("{0:F2}", score * 0.01f);
        }
        else
        {
            // Scores of 100 or less use a five-point scale: 80 becomes 80 * 0.05 = "4.00".
            result = string.Format("{0:F2}", score * 0.05f);//5分
        }
        return result;
    }

    //评分回包
    private void GradeBack(BackBean back)
    {
        // Takes the first entry of the reply's feed list, copies its score and badge into the
        // shared bean, and sets isClearing, so a later InitGrade on the same bean skips the
        // request.
        FeedListBack fb = JsonUtility.FromJson<FeedListBack>(back.back);
        Feed1Bean newFeed = new Feed1Bean(fb.feeds[0]);
        feed.works.score = newFeed.works.score;
        feed.works.badge = newFeed.works.badge;
        feed.isClearing = true;                  //更新缓存
        txtAwait.text = FormatScore(feed.works.score);
    }

    //数量文本
    private void InitCount(Text txt, int count, string unit, string units)
    {
        // Ranges: zero or less hides the counter; 1 gives "1 unit"; 2 to 999 give the number with
        // the plural text; anything larger, such as 1500, gives "999+ units".
        if (count <= 0)
        {
            // Hiding the parent container removes the counter's icon and text together.
            txt.transform.parent.gameObject.SetActive(false);
        }
        else if (count <= 1)
        {
            txt.transform.parent.gameObject.SetActive(true);
            txt.text = string.Format("1 {0}", unit);
        }
        else if (count <= 999)
        {
            txt.transform.parent.gameObject.SetActive(true);
            txt.text = string.Format("{0} {1}", count, units);
        }
        else
        {
            txt.transform.parent.gameObject.SetActive(true);
            txt.text = string.Format("999+ {0}", units);
        }
    }

    //设置个人信息
    private void InitUserInfo()
    {
        string url;
        // A null account and the player's own account both use PlayerData, so the player's current
        // name, avatar and frame are shown.
        if (account != null && account.userId != PlayerData.Instance.UserId)       //其他玩家
        {
            txtName.text = account.name;
            url = account.head.ToString();
            // A frame is shown only for a positive frame id, loaded from the PassPic folder by the
            // meta's FramePic name.
            frameImg.gameObject.SetActive(account.frameId > 0);
            if (account.frameId > 0)
            {
                frameImg.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(account.frameId).FramePic, ".png");
            }
        }
        else        //自己
        {
            txtName.text = PlayerData.Instance.UserName;
            url = PlayerData.Instance.UserPhoto.ToString();
            frameImg.gameObject.SetActive(PlayerData.Instance.UserFrame > 0);
            if (PlayerData.Instance.UserFrame > 0)
            {
                frameImg.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(PlayerData.Instance.UserFrame).FramePic, ".png");
            }
        }
        // The placeholder is set first; a null result or a texture named "none" leaves it in
        // place.
        rawPhoto.texture = texPhoto;

        RemoteTextureManager.Instance.AddPhotoPicTask(url, rawPhoto.gameObject,
            delegate (Texture2D tex)
            {
                if (tex != null && tex.name != "none")
                {
                    rawPhoto.texture = tex;
                }
            });
    }

    //设置时间
    private void InitTime()
    {
        // The elapsed milliseconds since posting are passed to InitTime2 together with the posting
        // time.
        long diff = NetWork.Instance.Timestamp - feed.works.time;
        txtTime.text = GlobalTools.InitTime2(feed.works.time, diff);
    }

    //喜欢接口
    private void LikeSend()
    {
        // Like and share build the same request; type selects the action and text carries the
        // works timestamp as a string.
        ReplyInfoSend send = new ReplyInfoSend();
        send.worksId = feed.worksId;        //作品Id
        send.authorId = feed.works.userId;  //作者Id
        send.type = 3;                      //1评论  2改图评论 3点赞 4分享
        send.text = feed.works.time.ToString();
        string json = JsonUtility.ToJson(send);
        NetWork.Instance.NetWortRequest("reply_edit", json, LikeBack);
    }

    //喜欢回包
    private void LikeBack(BackBean back)
    {
        NormalInfoBack nif = JsonUtility.FromJson<NormalInfoBack>(back.back);
        // A nonzero state flips the local like: a liked feed loses one like, an unliked one gains
        // one and calls TaskAddNum(6, 1); a zero state changes nothing.
        if (nif.state != 0)
        {
            if (feed.liked != 0)
            {
                feed.liked = 0;
                feed.like -= 1;
                if (isFullScene)
                    imgLikeFull.sprite = shareIcon;
                else
                    imgLike.sprite = shareIcon;
            }
            else
            {
                feed.liked = 1;
                feed.like += 1;
                if (isFullScene)
                    imgLikeFull.sprite = sharePreIcon;
                else
                    imgLike.sprite = sharePreIcon;
                PlayerData.Instance.TaskAddNum(6, 1);
            }
            // Redraws the counter from the adjusted feed.like.
            InitCount(isFullScene ? txtLikeFull : txtLike, feed.like, TextContentMeta.GetText(11020), TextContentMeta.GetText(11490));
        }
    }

    //分享接口
    private void ShareSend()
    {
        ReplyInfoSend send = new ReplyInfoSend();
        send.worksId = feed.worksId;        //作品Id
        send.authorId = feed.works.userId;  //作者Id
        send.type = 4;                      //1评论  2改图评论 3喜欢 4分享
        send.text = feed.works.time.ToString();
        string json = JsonUtility.ToJson(send);
        NetWork.Instance.NetWortRequest("reply_edit", json, ShareBack);
    }

    //分享回包
    private void ShareBack(BackBean back)
    {
        NormalInfoBack nif = JsonUtility.FromJson<NormalInfoBack>(back.back);
        // The reply state is added directly to the share count, so a state of 0 leaves it
        // unchanged.
        feed.share += (int)nif.state;
        InitCount(isFullScene ? txtShareFull : txtShare, feed.share, TextContentMeta.GetText(11023), TextContentMeta.GetText(11024));
    }

    //分享安卓平台回包
    private void ShareSucceed(string str)
    {
        // Each outcome handler removes all three subscriptions, so one share attempt is handled
        // once; only success sends the share request.
        DelShareEvent();
        ShareSend();
    }

    private void ShareCancel(string str)
    {
        DelShareEvent();
    }

    private void ShareFail(string str)
    {
        // Reports the failure to the server before removing the handlers and showing the error
        // popup.
        NetWork.Instance.SendError(930, string.Empty, 1);
        DelShareEvent();
        CommonPopupMgr.Instance.ShowPopup(13008, 13009, 12001);
    }

    private void AddShareEvent()
    {
        // OnClickShare subscribes these just before starting the share, so the result events reach
        // this cell.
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

    //点击用户信息
    public void OnClickUser()
    {
        MusicTool.Instance.PlaySound();
        // The author's profile opens only inside the news list and only when an account was given.
        if (!isInNews) { return; }
        if (account != null)
        {
            MainUI.Instance.ShowPanel<UserCenterMgr>().Init(account, null);
            if (callback != null) { callback(); }
        }
    }

    //点击作品图
    public void OnClickWorks()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowPanel<WorksInfoMgr>().Init(feed, account);
        if (callback != null) { callback(); }
    }

    //点击个人图
    public void OnClickPhoto()
    {
        MusicTool.Instance.PlaySound();
        // Passes the works texture as it is now, which is still null if the download has not
        // finished.
        MainUI.Instance.ShowPopup<PhotoPanelMgr>().Init(feed, account, rawWorks.texture, callback);
    }

    //查看谁点过赞
    public void OnClickLikeCount()
    {
        MusicTool.Instance.PlaySound();
        // 2592000000 ms is 30 * 24 * 3600 * 1000, so only works younger than 30 days open the like
        // list; older ones get a popup.
        if (NetWork.Instance.Timestamp - feed.works.time < 2592000000L)     //30天以内的动态发送评论
        {
            MainUI.Instance.ShowPanel<LikePanelMgr>().Init(feed.worksId, feed.like, 1,
                delegate (int count)
                {
                    // The panel's count can only raise the local like count; a lower value is
                    // ignored.
                    if (count > feed.like)
                    {
                        feed.like = count;
                        InitCount(isFullScene ? txtLikeFull : txtLike, count, TextContentMeta.GetText(11020), TextContentMeta.GetText(11490));
                    }
                });
            if (callback != null) { callback(); }
        }
        else                //30天以上的动态弹出提示框
        {
            CommonPopupMgr.Instance.ShowPopup(13092, 13093, 12001);
        }
    }

    //点击评论次数
    public void OnClickCommentCount()
    {
        MusicTool.Instance.PlaySound();
        // The callback reads feed.all again, so any change made to the shared bean is reflected in
        // the counter.
        MainUI.Instance.ShowPanel<CommentMgr>().Init(feed, account,
            delegate
            {
                InitCount(isFullScene ? txtCommentFull : txtComment, feed.all, TextContentMeta.GetText(11021), TextContentMeta.GetText(11022));
            }, false);
        if (callback != null) { callback(); }
    }

    //查看谁点过分享
    public void OnClickShareCount()
    {
        MusicTool.Instance.PlaySound();
        if (NetWork.Instance.Timestamp - feed.works.time < 2592000000L)     //30天以内的动态发送评论
        {
            MainUI.Instance.ShowPanel<SharePanelMgr>().Init(feed.worksId, feed.share,
                delegate (int count)
                {
                    // As with likes, only a higher share count from the panel replaces the local
                    // one.
                    if (count > feed.share)
                    {
                        feed.share = count;
                        InitCount(isFullScene ? txtShareFull : txtShare, count, TextContentMeta.GetText(11023), TextContentMeta.GetText(11024));
                    }
                });
            if (callback != null) { callback(); }
        }
        else                //30天以上的动态弹出提示框
        {
            CommonPopupMgr.Instance.ShowPopup(13092, 13093, 12001);
        }
    }

    //点击喜欢
    public void OnClickLike()
    {
        MusicTool.Instance.PlaySound();
        // Likes use the same 30-day limit; older works get the popup and send nothing.
        if (NetWork.Instance.Timestamp - feed.works.time < 2592000000L)     //30天以内的动态发送评论
        {
            LikeSend();
        }
        else                //30天以上的动态弹出提示框
        {
            CommonPopupMgr.Instance.ShowPopup(13092, 13093, 12001);
        }
    }

    //点击评论
    public void OnClickComment()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowPanel<CommentMgr>().Init(feed, account,
            delegate
            {
                InitCount(isFullScene ? txtCommentFull : txtComment, feed.all, TextContentMeta.GetText(11021), TextContentMeta.GetText(11022));
            }, false);
        if (callback != null) { callback(); }
    }

    //点击分享
    public void OnClickShare()
    {
        MusicTool.Instance.PlaySound();
        if (NetWork.Instance.Timestamp - feed.works.time < 2592000000L)     //30天以内的动态发送评论
        {
            // The handlers are subscribed before the share starts, so its result callbacks are
            // handled by this cell.
            AddShareEvent();
            ZalreVexAndriodMgr.Instance.FacebookShare();
        }
        else                //30天以上的动态弹出提示框
        {
            CommonPopupMgr.Instance.ShowPopup(13092, 13093, 12001);
        }
    }

    private void OnDisable()
    {
        // Checks that the manager still exists, then cancels the download tasks registered against
        // both images in Init and InitUserInfo.
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(rawWorks.gameObject);
            RemoteTextureManager.Instance.CancelTask(rawPhoto.gameObject);
        }
    }
}
