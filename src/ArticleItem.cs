/*
 * Renders one card in an activity article list and handles its clicks. Init picks a layout. If the
 * works ID equals submitId, the card is a submit entrance that shows only the cover. Otherwise it
 * is a full article card with the author row and like, comment and share counters. Cover and
 * avatar textures load asynchronously through RemoteTextureManager, and OnDisable cancels any
 * pending loads. Click handlers open panels or send network requests, and their callbacks update
 * feed's counters and redraw them through InitCount, so Init must run before any handler.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using XLua;

//活动文章Item类
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class ArticleItem : MonoBehaviour
{
    #region 数据声明
    //引用
    [SerializeField]
    private RawImage rimIcon;
    [SerializeField]
    private RawImage rimPhoto;
    [SerializeField]
    private RawImage rimFrame;
    [SerializeField]
    private Image imgLike;
    [SerializeField]
    private Text txtName;
    [SerializeField]
    private Text txtLike;
    [SerializeField]
    private Text txtComment;
    [SerializeField]
    private Text txtShare;

    //资源
    [SerializeField]
    private Texture texPhoto;
    [SerializeField]
    private Sprite likeIcon;
    [SerializeField]
    private Sprite likePreIcon;

    //模型
    [SerializeField]
    private GameObject userInfoGo;
    [SerializeField]
    private GameObject btnsGo;
    [SerializeField]
    private GameObject shadowGo;
    [SerializeField]
    private GameObject loadGo;
    [SerializeField]
    private GameObject load2Go;

    /// <summary>
    /// Filled lazily by ClickEnable from EventSystem.current on its first call.
    /// </summary>
    private EventSystem curEvent;
    /// <summary>
    /// Holds the counters and liked flag that LikeBack, ShareBack and the panel callbacks change
    /// before InitCount redraws them.
    /// </summary>
    private Feed1Bean feed;
    private AccountBean account;

    //数据
    private readonly long submitId = 3783323712;
    /// <summary>
    /// User IDs whose author row is hidden in InitUserInfo.
    /// </summary>
    private long[] whiteList = new long[] { 34361856 };
    /// <summary>
    /// Works IDs for which InitArticle turns on the shadow overlay.
    /// </summary>
    private long[] shadowWhiteList = new long[] { 1522357568, 1399496512, 1103249728 };
    #endregion

    #region 方法

    /// <summary>
    /// 初始化信息
    /// </summary>
    public void Init(Feed1Bean feed, AccountBean account)
    {
        this.feed = feed;
        this.account = account;
        // The same worksId test is repeated in OnClickIcon, so a card's layout and its click
        // target always agree.
        if (feed.worksId == submitId)
        {
            InitSubmitEntrance();
        }
        else
        {
            InitArticle();
        }
    }

    /// <summary>
    /// 初始化文章
    /// </summary>
    private void InitArticle()
    {
        btnsGo.SetActive(true);
        // Array.IndexOf returns -1 when the ID is absent, so the shadow appears only for listed
        // works.
        shadowGo.SetActive(Array.IndexOf(shadowWhiteList, feed.worksId) >= 0);
        InitIcon();
        InitUserInfo();
        // Likes pass the same text ID for singular and plural, unlike comments and shares.
        InitCount(txtLike, feed.like, TextContentMeta.GetText(11020), TextContentMeta.GetText(11020));
        InitCount(txtComment, feed.all, TextContentMeta.GetText(11021), TextContentMeta.GetText(11022));
        InitCount(txtShare, feed.share, TextContentMeta.GetText(11023), TextContentMeta.GetText(11024));
        // Any nonzero liked value shows the pressed icon.
        imgLike.sprite = feed.liked != 0 ? likePreIcon : likeIcon;
    }

    /// <summary>
    /// 初始化投稿入口
    /// </summary>
    private void InitSubmitEntrance()
    {
        // Only the cover remains visible, and clicking it opens the submit popup.
        userInfoGo.SetActive(false);
        btnsGo.SetActive(false);
        shadowGo.SetActive(false);
        InitIcon();
    }

    /// <summary>
    /// 初始化icon
    /// </summary>
    private void InitIcon()
    {
        // Reset the loading state before requesting, so a reused card shows the spinner instead of
        // the previous cover.
        load2Go.SetActive(false);
        loadGo.SetActive(true);
        rimIcon.texture = null;
        // The task is keyed by rimIcon's GameObject, which is the key OnDisable uses to cancel it.
        RemoteTextureManager.Instance.AddArticlesPicTask(feed.worksId.ToString(), rimIcon.gameObject,
            tex => {
                rimIcon.texture = tex;
                // The spinner hides only when this callback runs.
                loadGo.SetActive(false);
            });
    }

    /// <summary>
    /// 初始化用户信息
    /// </summary>
    private void InitUserInfo()
    {
        //如果数组中存在用户ID，则不显示用户信息
        if (account != null && Array.IndexOf(whiteList, account.userId) >= 0)
        {
            userInfoGo.SetActive(false);
        }
        else
        {
            userInfoGo.SetActive(true);
            string photo;
            // A null account, or the current player's own account, falls through to the PlayerData
            // branch.
            if (account != null && account.userId != PlayerData.Instance.UserId)
            {
                txtName.text = account.name;
                photo = account.head.ToString();
                // The frame is shown only for a positive frameId, and its texture is loaded only
                // in that case.
                rimFrame.gameObject.SetActive(account.frameId > 0);
                if (account.frameId > 0)
                {
                    rimFrame.texture = GlobalTools.LoadImg
                    ("PassPic/" + PortraitFrameMeta.Get(account.frameId).FramePic, ".png");
                }
            }
            else
            {
                txtName.text = PlayerData.Instance.UserName;
                photo = PlayerData.Instance.UserPhoto.ToString();
                rimFrame.gameObject.SetActive(PlayerData.Instance.UserFrame > 0);
                if (PlayerData.Instance.UserFrame > 0)
                {
                    rimFrame.texture = GlobalTools.LoadImg
                    ("PassPic/" + PortraitFrameMeta.Get(PlayerData.Instance.UserFrame).FramePic, ".png");
                }
            }
            // texPhoto stays as a placeholder. The callback keeps it when the result is null or
            // named "none".
            rimPhoto.texture = texPhoto;
            RemoteTextureManager.Instance.AddPhotoPicTask(photo, rimPhoto.gameObject,
                     tex =>
                     {
                         if (tex != null && tex.name != "none")
                         {
                             rimPhoto.texture = tex;
                         }
                     });
        }
    }

    private void InitCount(Text txt, int count, string unit, string units)
    {
        // Each branch sets the visibility of the counter's parent, not only the text. For example,
        // 0 hides the group, 1 gives "1 unit", 42 gives "42 units" and 1500 gives "999+ units".
        if (count <= 0)
        {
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

    /// <summary>
    /// 设置事件是否激活
    /// </summary>
    private void ClickEnable(bool isEnable)
    {
        if (curEvent == null)
        {
            curEvent = EventSystem.current;
        }
        // Disabling the EventSystem blocks all UI input, not just this card's.
        curEvent.enabled = isEnable;
    }

    /// <summary>
    /// 跳转到文章界面
    /// </summary>
    private void SkipToArticle()
    {
        // The second spinner stays on until the article popup calls back.
        load2Go.SetActive(true);
        NormalInfoSend normalInfo = new NormalInfoSend
        {
            value = 0
        };
        string json = JsonUtility.ToJson(normalInfo);
        // OpenArticle runs when the response arrives.
        NetWork.Instance.NetWortRequest("article_edit", json, OpenArticle);
    }

    /// <summary>
    /// 打开文章
    /// </summary>
    private void OpenArticle(BackBean back)
    {
        // Input stays off until the popup's callback turns it back on and hides load2Go.
        ClickEnable(false);
        NormalInfoBack normalInfoBack = JsonUtility.FromJson<NormalInfoBack>(back.back);
        // showView from the response is stored before the popup initialises.
        MainUI.Instance.PassUpgrade = normalInfoBack.showView;
        MainUI.Instance.GetPopup<ArticlePopupMgr>().Init(feed, account, () => {
            load2Go.SetActive(false);
            ClickEnable(true);
        });
    }

    /// <summary>
    /// 跳转到投稿界面
    /// </summary>
    private void SkipToSubmit()
    {
        MainUI.Instance.ShowPopup<SubmitEssayMgr>(false).Init();
    }

    /// <summary>
    /// 发送点赞
    /// </summary>
    private void LikeSend()
    {
        // Likes and shares use the same reply_edit endpoint and differ only by type, 3 here and 4
        // in ShareSend.
        ReplyInfoSend replyInfo = new ReplyInfoSend
        {
            worksId = feed.worksId,
            authorId = feed.works.userId,
            type = 3,
            text = feed.works.time.ToString()
        };
        string json = JsonUtility.ToJson(replyInfo);
        NetWork.Instance.NetWortRequest("reply_edit", json, LikeBack);
    }

    /// <summary>
    /// 点赞反馈
    /// </summary>
    private void LikeBack(BackBean back)
    {
        NormalInfoBack normalInfo = JsonUtility.FromJson<NormalInfoBack>(back.back);
        // A nonzero state toggles the local like state. For example, liked=0 and like=5 become
        // liked=1 and like=6.
        if (normalInfo.state != 0)
        {
            if (feed.liked != 0)
            {
                feed.liked = 0;
                feed.like--;
                imgLike.sprite = likeIcon;
            }
            else
            {
                feed.liked = 1;
                feed.like++;
                imgLike.sprite = likePreIcon;
                // Task progress is added only on liking, never on unliking.
                PlayerData.Instance.TaskAddNum(6, 1);
            }
            // The counter is redrawn even after unliking, so a count that drops to 0 hides the
            // group.
            InitCount(txtLike, feed.like, TextContentMeta.GetText(11020), TextContentMeta.GetText(11020));
        }
    }

    /// <summary>
    /// 发送分享
    /// </summary>
    private void ShareSend()
    {
        ReplyInfoSend replyInfo = new ReplyInfoSend
        {
            worksId = feed.worksId,
            authorId = feed.works.userId,
            type = 4,
            text = feed.works.time.ToString()
        };
        string json = JsonUtility.ToJson(replyInfo);
        NetWork.Instance.NetWortRequest("reply_edit", json, ShareBack);
    }

    /// <summary>
    /// 分享反馈
    /// </summary>
    private void ShareBack(BackBean back)
    {
        NormalInfoBack normalInfo = JsonUtility.FromJson<NormalInfoBack>(back.back);
        // The returned state is added to the share count, so state 1 raises 10 to 11 and state 0
        // leaves it unchanged.
        feed.share += (int)normalInfo.state;
        InitCount(txtShare, feed.share, TextContentMeta.GetText(11023), TextContentMeta.GetText(11024));
    }

    /// <summary>
    /// 分享成功
    /// </summary>
    private void ShareSucceed(string str)
    {
        // Unsubscribing first means one share result triggers ShareSend only once.
        DelShareEvent();
        ShareSend();
    }

    /// <summary>
    /// 取消分享
    /// </summary>
    private void ShareCancel(string str)
    {
        DelShareEvent();
    }

    /// <summary>
    /// 分享失败
    /// </summary>
    private void ShareFail(string str)
    {
        // Reports the failure, unsubscribes, then shows a popup built from text IDs.
        NetWork.Instance.SendError(930, string.Empty, 1);
        DelShareEvent();
        CommonPopupMgr.Instance.ShowPopup(13008, 13009, 12001, null, null);
    }

    /// <summary>
    /// 添加分享事件
    /// </summary>
    private void AddShareEvent()
    {
        // These handlers are attached for one share at a time. OnClickShare adds them, and each of
        // the three outcome handlers removes them.
        ZalreVexAndriodMgr.Instance.OnFacebookShareSucceed += ShareSucceed;
        ZalreVexAndriodMgr.Instance.OnFacebookShareCancel += ShareCancel;
        ZalreVexAndriodMgr.Instance.OnFacebookShareFail += ShareFail;
    }

    /// <summary>
    /// 移除分享事件
    /// </summary>
    private void DelShareEvent()
    {
        ZalreVexAndriodMgr.Instance.OnFacebookShareSucceed -= ShareSucceed;
        ZalreVexAndriodMgr.Instance.OnFacebookShareCancel -= ShareCancel;
        ZalreVexAndriodMgr.Instance.OnFacebookShareFail -= ShareFail;
    }
    #endregion

    #region 回调
    /// <summary>
    /// icon的点击响应
    /// </summary>
    public void OnClickIcon()
    {
        MusicTool.Instance.PlaySound();
        // Uses the same test as Init, so the entrance card goes to submission and every other card
        // goes to the article.
        if (feed.worksId == submitId)
        {
            SkipToSubmit();
        }
        else
        {
            SkipToArticle();
        }
    }

    /// <summary>
    /// 用户的点击响应
    /// </summary>
    public void OnClickUser()
    {
        // Tapping one's own or a missing author does nothing, not even a sound.
        if (account != null && account.userId != PlayerData.Instance.UserId)
        {
            MusicTool.Instance.PlaySound();
            MainUI.Instance.ShowPanel<UserCenterMgr>().Init(account, null);
        }
    }

    /// <summary>
    /// 点赞数量点击响应
    /// </summary>
    public void OnClickLikeCount()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowPanel<LikePanelMgr>().Init(feed.worksId, feed.like, 1,
            count => {
                // Only a larger count is accepted. A smaller report from the panel leaves the
                // counter unchanged.
                if (count > feed.like)
                {
                    feed.like = count;
                    InitCount(txtLike, count, TextContentMeta.GetText(11020), TextContentMeta.GetText(11020));
                }
            }, 0L);
    }

    /// <summary>
    /// 评论数量点击响应
    /// </summary>
    public void OnClickCommentCount()
    {
        MusicTool.Instance.PlaySound();
        // The callback re-reads feed.all, so the counter changes only if the panel has updated it
        // by then.
        MainUI.Instance.ShowPanel<CommentMgr>().Init(feed, account, () => {
            InitCount(txtComment, feed.all, TextContentMeta.GetText(11021), TextContentMeta.GetText(11022));
        }, true);
    }

    /// <summary>
    /// 分享数量点击响应
    /// </summary>
    public void OnClickShareCount()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowPanel<SharePanelMgr>().Init(feed.worksId, feed.share,
            count => {
                // As with likes, only an increased share count replaces the stored one.
                if (count > feed.share)
                {
                    feed.share = count;
                    InitCount(txtShare, count, TextContentMeta.GetText(11023), TextContentMeta.GetText(11024));
                }
            });
    }

    /// <summary>
    /// 点赞按钮点击响应
    /// </summary>
    public void OnClickLike()
    {
        MusicTool.Instance.PlaySound();
        LikeSend();
    }

    /// <summary>
    /// 评论按钮点击响应
    /// </summary>
    public void OnClickComment()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowPanel<CommentMgr>().Init(feed, account, () => {
            InitCount(txtComment, feed.all, TextContentMeta.GetText(11021), TextContentMeta.GetText(11022));
        }, true);
    }

    /// <summary>
    /// 分享按钮点击响应
    /// </summary>
    public void OnClickShare()
    {
        MusicTool.Instance.PlaySound();
        // Handlers are added before the share starts, so its result reaches this card.
        AddShareEvent();
        ZalreVexAndriodMgr.Instance.FacebookShare();
    }

    /// <summary>
    /// 游戏对象禁用时触发
    /// </summary>
    private void OnDisable()
    {
        // Instance can be null during teardown, hence the check. Cancelling by GameObject stops
        // late callbacks from writing into a disabled card.
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(rimIcon.gameObject);
            RemoteTextureManager.Instance.CancelTask(rimPhoto.gameObject);
        }
    }

    /// <summary>
    /// Applies a loaded cover and hides the spinner, the same steps as InitIcon's callback.
    /// </summary>
    private void cul(Texture2D tex)
    {
        rimIcon.texture = tex;
        loadGo.SetActive(false);
    }
    #endregion
}
