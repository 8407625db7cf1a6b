/*
 * Fills a panel showing one posted work. Init stores the feed and account and sizes the layout by
 * the mission's scene. It then starts the work and avatar image downloads and fills the grade,
 * posting time, author and furniture list in that order. Score and furniture data are fetched from
 * the server only when the feed lacks them, and the replies are written back onto the feed.
 * Sharing subscribes to share events just before a share starts, and each outcome unsubscribes
 * them. Pending image downloads are cancelled when the panel is disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class WorksInfoMgr : MonoBehaviour, IPanelUIBase
{
    public Button btnClose;
    public Button btnBack;

    public RawImage rawWorks;
    public RawImage rawPhoto;
    public RawImage rawFrame;
    public Texture defaultTex;
    public Text txtName;
    public Text txtTime;

    public Text txtInfoFull;
    public Text txtInfo;
    public Image imgGrade;
    public Text txtAwait;
    public Sprite sprAwait;
    public Sprite sprStar;

    public RectTransform parentRt;
    public RectTransform contentRt;

    public GameObject cellPrefab;
    public GameObject loadingGo;
    public LayoutElement workInfoLay;
    public RectTransform userInfoGo;
    public GameObject fullTextGo;
    private Feed1Bean feed;
    private AccountBean account;
    [SerializeField] private RectTransform panelRect;
    private int Rate;
    
    private void Awake()
    {
        Rate = RateAdaptation.Instance.Rate;
        InitAdaptation();
    }
    
    private void InitAdaptation()
    {
        // Only the width changes: a Rate of 1 gets 1532 and any other value gets 1438, while the
        // height delta stays 0.
        if (Rate == 1) 
        {
            panelRect.sizeDelta = new Vector2(1532, 0);
        }
        else
        {
            panelRect.sizeDelta = new Vector2(1438, 0);
        }
    }
    
    public void Init(Feed1Bean feed, AccountBean account)
    {
        // Every Init helper below reads the feed and account stored here.
        this.feed = feed;
        this.account = account;

        var missionMeta = MissionMeta.Get(feed.works.missionId);
        // Integer division picks the layout. A first scene value of 30001 gives 3, the 459-high
        // image and the full text block, while 29999 gives 2 and the 680-high image.
        if (missionMeta.Scene[0] / 10000 >= 3)
        {
            workInfoLay.preferredHeight = 521;
            rawWorks.rectTransform.sizeDelta = new Vector2(816, 459);
            userInfoGo.sizeDelta = new Vector2(493, 459 + 20);
            fullTextGo.SetActive(true);
            txtInfo.gameObject.SetActive(false);

            txtInfoFull.text = feed.works.text;
        }
        else
        {
            workInfoLay.preferredHeight = 742;
            rawWorks.rectTransform.sizeDelta = new Vector2(816, 680);
            userInfoGo.sizeDelta = new Vector2(493, 680 + 20);
            fullTextGo.SetActive(false);
            txtInfo.gameObject.SetActive(true);

            txtInfo.text = feed.works.text;
        }
        // Resets the content's vertical offset to 0 so a reused panel does not keep the previous
        // scroll position.
        contentRt.anchoredPosition = new Vector2(contentRt.anchoredPosition.x, 0);

        loadingGo.SetActive(true);
        // Clears the previous work's picture and shows the default avatar until the downloads
        // finish; the loading indicator stays on until the work picture callback runs.
        rawWorks.texture = null;
        rawPhoto.texture = defaultTex;
        // The task key joins the user and mission ids, e.g. user 42 and mission 1003 give
        // "42_1003".
        RemoteTextureManager.Instance.AddWorksPicTask(string.Format("{0}_{1}", feed.works.userId, feed.works.missionId), rawWorks.gameObject, delegate (Texture2D tex)
        {
            loadingGo.SetActive(false);
            rawWorks.texture = tex;
        });

        InitGrade();
        InitTime();
        InitUserInfo();
        InitFurnitureList();
    }

    private void InitGrade()
    {
        var missionMeta = MissionMeta.Get(feed.works.missionId);
        long time;
        // Missions 10000 and 19999 close one day (86400000 ms) after the work's time; all others
        // take their remaining vote time from the mission.
        if (feed.works.missionId == 10000 || feed.works.missionId == 19999)
        {
            time = feed.works.time + 86400000 - NetWork.Instance.Timestamp;
        }
        else
        {
            time = missionMeta.GetVoteTimeRemaining();
        }

        if (time <= 0)
        {
            imgGrade.gameObject.SetActive(true);
            imgGrade.sprite = sprStar;
            // Blank placeholder until the score is known.
            txtAwait.text = "    ";
            // isClearing marks a feed whose score has already been fetched, so a successful
            // request is not repeated for the same feed object.
            if (feed.isClearing)
            {
                txtAwait.text = FormatScore(feed.works.score);
            }
            else
            {
                var data = new NormalListSend
                {
                    value = 1,
                    ids = new List<string> { feed.worksId.ToString() }
                };
                var json = JsonUtility.ToJson(data);
                // Captures the feed at request time; if Init has since switched to another feed,
                // the reply still updates this one but leaves the label alone.
                var requested = this.feed;
                NetWork.Instance.NetWortRequest("info_works", json, (BackBean back) =>
                {
                    var back1 = JsonUtility.FromJson<FeedListBack>(back.back);
                    // This local feed hides the field. Only score and badge are copied onto
                    // the requested feed. The reply must hold at least one feed.
                    var feed = new Feed1Bean(back1.feeds[0]);
                    requested.works.score = feed.works.score;
                    requested.works.badge = feed.works.badge;
                    requested.isClearing = true;
                    if (requested == this.feed)
                    {
                        txtAwait.text = FormatScore(requested.works.score);
                    }
                });
            }
        }
        else
        {
            imgGrade.gameObject.SetActive(true);
            imgGrade.sprite = sprAwait;
            txtAwait.text = GlobalTools.CountDown(time);
        }
    }

    /// <summary>
    /// Scores above 100 are scaled by 0.01 and the rest by 0.05, both with two decimals: 150 gives
    /// 1.50, 100 gives 5.00 and 80 gives 4.00.
    /// </summary>
    private string FormatScore(int score)
    {
        string str;
        if (score > 100)
        {
            str = string.Format("{0:F2}", score * 0.01f);
        }
        else
        {
            str = string.Format("{0:F2}", score * 0.05f);
        }
        return str;
    }

    private void InitTime()
    {
        // Elapsed milliseconds since posting choose the label. Up to one minute shows 1 with text
        // 11081, and under an hour shows whole minutes (150000 gives 2). Under two hours shows 1
        // with text 11083, under a day shows whole hours, and older works show the UTC month, day
        // and time.
        var remaining = NetWork.Instance.Timestamp - feed.works.time;
        if (remaining <= 60000)
        {
            txtTime.text = string.Format("1{0}", TextContentMeta.GetText(11081));
        }
        else if (remaining < 3600000)
        {
            txtTime.text = string.Format("{0}{1}", remaining / 60000, TextContentMeta.GetText(11082));
        }
        else if (remaining < 7200000)
        {
            txtTime.text = string.Format("1{0}", TextContentMeta.GetText(11083));
        }
        else if (remaining < 86400000)
        {
            txtTime.text = string.Format("{0}{1}", remaining / 3600000, TextContentMeta.GetText(11084));
        }
        else
        {
            var startTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var str = startTime.AddMilliseconds(feed.works.time).ToString("MMM dd");
            var time = startTime.AddMilliseconds(feed.works.time).ToString("HH:mm");
            txtTime.text = string.Format("{0} at {1}", str, time);
        }
    }

    private void InitUserInfo()
    {
        string head;
        // Another user's account fills the name, avatar and frame; a null account or the local
        // player's own id falls back to PlayerData.
        if (account != null && account.userId != PlayerData.Instance.UserId)
        {
            txtName.text = account.name;
            head = account.head.ToString();
            // The frame is hidden for ids of 0 or less and loaded only for positive ones.
            rawFrame.gameObject.SetActive(account.frameId > 0);
            if (account.frameId > 0)
            {
                rawFrame.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(account.frameId).FramePic, ".png");
            }
        }
        else
        {
            txtName.text = PlayerData.Instance.UserName;
            head = PlayerData.Instance.UserPhoto.ToString();
            rawFrame.gameObject.SetActive(PlayerData.Instance.UserFrame > 0);
            if (PlayerData.Instance.UserFrame > 0)
            {
                rawFrame.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(PlayerData.Instance.UserFrame).FramePic, ".png");
            }
        }
        RemoteTextureManager.Instance.AddPhotoPicTask(head, rawPhoto.gameObject, delegate (Texture2D tex)
        {
            // Keeps the default avatar when no texture arrives or the texture is named "none".
            if (tex != null && tex.name != "none")
            {
                rawPhoto.texture = tex;
            }
        });
    }

    private void InitFurnitureList()
    {
        // Uses the stock list cached on the feed. Only a null or empty list triggers a server
        // request, and InfoUsedBack stores the reply on the feed so later Inits skip it.
        if (feed.works.stockList == null || feed.works.stockList.Length <= 0)
        {
            var data = new NormalInfoSend
            {
                value = 0,
                msg = feed.works.worksId.ToString()
            };
            var json = JsonUtility.ToJson(data);
            NetWork.Instance.NetWortRequest("info_stocks", json, InfoUsedBack);
        }
        else
        {
            CreateCell(feed.works.stockList.ToList());
        }
    }

    private void InfoUsedBack(BackBean bean)
    {
        var back = JsonUtility.FromJson<StockListBack>(bean.back);
        feed.works.stockList = back.stocks;
        CreateCell(feed.works.stockList.ToList());
    }

    private void CreateCell(List<StockBean> stockList)
    {
        var list = new List<FurnitureMeta>();
        foreach (var item in stockList)
        {
            list.Add(FurnitureMeta.Get(item.id));
        }
        // Sorts by type order ascending, then by furniture id descending through the negated key.
        list = list.OrderBy(meta => FurnitureTypeMeta.Get(meta.FurnitureTypeId).OrderBy).ThenBy(meta => -meta.FurnitureId).ToList();

        // Reuses existing child cells in order and instantiates only the extra ones; the surplus
        // from list.Count onward is destroyed afterwards.
        int childCount = parentRt.childCount;
        var index = 0;
        for (index = 0; index < list.Count; index++)
        {
            GameObject go;
            if (index < childCount)
            {
                go = parentRt.GetChild(index).gameObject;
            }
            else
            {
                go = Instantiate(cellPrefab, parentRt);
            }
            go.GetComponent<WorksInfoCell>().Init(list[index]);
        }

        DestroyCell(parentRt, index);
    }

    private void DestroyCell(Transform parent, int index)
    {
        // Collects every child from index onward before destroying any, so an index of 0 removes
        // all cells.
        var list = new List<GameObject>();
        while (index < parent.childCount)
        {
            list.Add(parent.GetChild(index).gameObject);
            index++;
        }
        for (int i = 0; i < list.Count; i++)
            Destroy(list[i]);
    }

    private void ShareSend()
    {
        // Records a completed share with the work, its author and the work's time as text;
        // ShareBack adds the returned state to the feed's share count.
        var data = new ReplyInfoSend
        {
            worksId = feed.worksId,
            authorId = feed.works.userId,
            type = 4,
            text = feed.works.time.ToString()
        };
        var json = JsonUtility.ToJson(data);
        NetWork.Instance.NetWortRequest("reply_edit", json, ShareBack);
    }

    private void ShareBack(BackBean back)
    {
        var back1 = JsonUtility.FromJson<NormalInfoBack>(back.back);
        feed.share += (int)back1.state;
    }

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
        NetWork.Instance.SendError(930, string.Empty);
        DelShareEvent();
        CommonPopupMgr.Instance.ShowPopup(13008, 13009, 12001,null,null);
    }

    private void AddShareEvent()
    {
        // Handlers are added just before each share starts, and each of the three outcomes removes
        // all three, so a finished share leaves none attached.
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
    
    public void OnClickShare()
    {
        MusicTool.Instance.PlaySound();
        // Sharing is allowed only within 30 days (2592000000 ms) of the work's time; older works
        // get a popup instead.
        if (NetWork.Instance.Timestamp - feed.works.time < 2592000000)
        {
            AddShareEvent();    
            ZalreVexAndriodMgr.Instance.FacebookShare();
        }
        else
        {
            CommonPopupMgr.Instance.ShowPopup(13092, 13093, 12001, null, null);
        }
    }

    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePanel();
    }

    public void OnClickHelp()
    {
        MainUI.Instance.ShowFaq(10901);
    }

    #region IPanelUIBase implementation

    public void SkipShow(bool isBack)
    {
        // Shows the back button when reached by going back and the close button otherwise;
        // BackShow does the same.
        btnClose.gameObject.SetActive(!isBack);
        btnBack.gameObject.SetActive(isBack);
    }

    public void SkipHide()
    {
    }

    public void BackShow(bool isBack)
    {
        btnClose.gameObject.SetActive(!isBack);
        btnBack.gameObject.SetActive(isBack);
    }

    public void BackHide()
    {
        // Removes every furniture cell when the panel is left by going back.
        DestroyCell(parentRt, 0);
    }

    #endregion
    
    private void OnDisable()
    {
        // Cancels the pending downloads registered for the work and avatar images, skipped when
        // the manager is already gone.
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(rawWorks.gameObject);
            RemoteTextureManager.Instance.CancelTask(rawPhoto.gameObject);
        }
    }
}
