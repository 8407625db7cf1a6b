/*
 * Fills a popup that shows one published work. It looks up the work by feed id and resolves the
 * author, either from local player data or from a cached account. It then shows the work picture,
 * the author frame and photo, the name, the text and a relative post time, and lists the furniture
 * in the given stock array as cells. Init must run before Share, because Share and the share
 * callbacks read the work cached in f1b. Sharing attaches succeed, cancel and fail handlers; on
 * success a reply_edit request is sent and the returned state is added to the work's share count.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 跳转到作品后进入作品界面
/// </summary>
[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
[XLua.ReflectionUse]
public class MailDesign : MonoBehaviour
{
    /// <summary>
    /// Shows the work picture; its GameObject also keys the remote load that OnDisable cancels.
    /// </summary>
    [SerializeField]
    private RawImage roomImage = null;
    [SerializeField]
    private RawImage frameImg = null;

    /// <summary>
    /// Cloned under parent only when there are more stock items than existing cells.
    /// </summary>
    [SerializeField]
    private GameObject itemPrefab = null;
    [SerializeField]
    private RawImage image_head = null;
    [SerializeField]
    private Text text_name = null;
    [SerializeField]
    private Text text_time = null;
    [SerializeField]
    private Text text_shuoming = null;

    /// <summary>
    /// Holds one cell per furniture entry; cells are reused by child index across Init calls.
    /// </summary>
    [SerializeField]
    private RectTransform parent;
    [SerializeField]
    private RectTransform contentRt;
    [SerializeField]
    private GameObject loadingGo;

    /// <summary>
    /// Placeholder head texture, shown until a usable remote photo arrives.
    /// </summary>
    [SerializeField]
    private Texture texPhoto = null;

    [SerializeField]
    private RectTransform topImg;
    [SerializeField]
    private RectTransform bottomImg;
    [SerializeField]
    private RectTransform worksRt;
    [SerializeField]
    private RectTransform infoRt;

    /// <summary>
    /// Work record set by Init and read by InitTime, Share and ShareSend; it is null until Init
    /// runs.
    /// </summary>
    private Feed1Bean f1b = null;

    /// <summary>
    /// Order matters: f1b is fetched before InitTime and the share path use it, and when the work
    /// is the player's own the author comes from local player data instead of the cache.
    /// </summary>
    public void Init(FeedBean feed , StockBean[] stocks, RawImage workImg)
    {
        InitUI();
        // Moves the content back to y = 0, so a popup that is shown again starts at the top.
        contentRt.anchoredPosition = new Vector2(contentRt.anchoredPosition.x,0);
        f1b = DataCache.Instance.GetWorks(feed.worksId);
        AccountBean requestBean;
        if (f1b.works.userId == PlayerData.Instance.UserId)
        {
            // Built from local player data only; frameId is not set, so it keeps its default and
            // the frame stays hidden when that default is zero.
            requestBean = new AccountBean
            {
                userId = PlayerData.Instance.UserId,
                name = PlayerData.Instance.UserName,
                head = PlayerData.Instance.UserPhoto
            };
        }
        else
        {
            requestBean = DataCache.Instance.GetplayerInfo(f1b.works.userId);
        }

        loadingGo.SetActive(false);
        // Shows the texture the caller already has until the remote load replaces it.
        roomImage.texture = workImg.texture;
        // The key joins author id and mission id, e.g. user 12 and mission 3 give "12_3".
        RemoteTextureManager.Instance.AddWorksPicTask(
            string.Format("{0}_{1}", f1b.works.userId, f1b.works.missionId), roomImage.gameObject, (tex) =>
            {
                roomImage.texture = tex;
            });
        // The frame is hidden for a frameId of 0 or below; otherwise its picture loads from
        // PassPic by the frame meta's file name.
        frameImg.gameObject.SetActive(requestBean.frameId > 0);
        if (requestBean.frameId > 0)
        {
            frameImg.texture = (Texture)GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(requestBean.frameId).FramePic, ".png");
        }
        image_head.texture = texPhoto;
        // The callback keeps the placeholder when the result is null or is a texture named "none".
        RemoteTextureManager.Instance.AddPhotoPicTask(requestBean.head, image_head.gameObject, (tex) =>
        {
            if (tex != null && tex.name != "none")
            {
                image_head.texture = tex;
            }
        });

        text_name.text = requestBean.name;
        text_shuoming.text = f1b.works.text;
        InitTime();
        CreateCell(stocks.ToList());
    }

    /// <summary>
    /// Both bars keep a 43:480 height-to-width ratio with the game width, e.g. a width of 1920
    /// gives a height of 172.
    /// </summary>
    private void InitUI()
    {
        topImg.sizeDelta = new Vector2(RateAdaptation.Instance.GameWidth, RateAdaptation.Instance.GameWidth * 43f / 480f);
        bottomImg.sizeDelta = new Vector2(RateAdaptation.Instance.GameWidth, RateAdaptation.Instance.GameWidth * 43f / 480f);

        // Rate -1 uses a fixed works size and a 20 unit x offset. Rate 1 shifts works and info in
        // opposite directions by (GameWidth - 1920) * 17 / 42, e.g. a width of 2340 gives 170
        // units each way. Other rates leave the layout unchanged.
        if (RateAdaptation.Instance.Rate == -1)
        {
            worksRt.sizeDelta = new Vector2(1276f, 1063f);
            worksRt.anchoredPosition = new Vector2(20f, worksRt.anchoredPosition.y);
        }
        else if(RateAdaptation.Instance.Rate == 1)
        {
            var offset = (RateAdaptation.Instance.GameWidth - 1920) * 17f / 42f;
            worksRt.anchoredPosition = new Vector2(offset, worksRt.anchoredPosition.y);
            infoRt.anchoredPosition = new Vector2(-offset, infoRt.anchoredPosition.y);
        }
    }

    /// <summary>
    /// Picks a unit from the age in milliseconds. Up to one minute shows 1 with text 11081. Under
    /// an hour shows whole minutes, e.g. 150000 ms shows 2. Under two hours shows 1. Under a day
    /// shows whole hours, e.g. 10800000 ms shows 3. A negative age, from a post time ahead of the
    /// timestamp, also lands in the first branch.
    /// </summary>
    private void InitTime()
    {
        long dhs = NetWork.Instance.Timestamp - f1b.works.time;
        if (dhs <= 60 * 1000)
        {
            text_time.text = string.Format("{0}{1}", 1, TextContentMeta.GetText(11081));
        }
        else if (dhs >= 60 * 1000 && dhs < 3600 * 1000)
        {
            text_time.text = string.Format("{0}{1}", dhs / (60 * 1000), TextContentMeta.GetText(11082));
        }
        else if (dhs >= 3600 * 1000 && dhs < 2 * 3600 * 1000)
        {
            text_time.text = string.Format("{0}{1}", 1, TextContentMeta.GetText(11083));
        }
        else if (dhs >= 2 * 3600 * 1000 && dhs < 24 * 3600 * 1000)
        {
            text_time.text = string.Format("{0}{1}", dhs / (3600 * 1000), TextContentMeta.GetText(11084));
        }
        else
        {
            // The post time is read as milliseconds since the Unix epoch and formatted in UTC, not
            // local time.
            System.DateTime dt = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            string dt_monthDay = dt.AddMilliseconds(f1b.works.time).ToString("MMM dd");
            string dt_hm = dt.AddMilliseconds(f1b.works.time).ToString("HH:mm");
            text_time.text = string.Format("{0} at {1}",dt_monthDay, dt_hm);
        }
    }

    /// <summary>
    /// Sorts by the type's OrderBy ascending, then by FurnitureId descending, so ids 5 and 9 of one
    /// type list 9 first. Existing children are reinitialised in place, missing ones are
    /// instantiated, and children past the last used index are destroyed.
    /// </summary>
    void CreateCell(List<StockBean> stockList)
    {
        List<FurnitureMeta> metaList = new List<FurnitureMeta>();
        foreach(var item in stockList)
        {
            metaList.Add(FurnitureMeta.Get(item.id));
        }
        metaList = metaList.OrderBy(meta => (FurnitureTypeMeta.Get(meta.FurnitureTypeId).OrderBy)).ThenBy(meta => -meta.FurnitureId).ToList();
        // Read before the loop, so newly instantiated cells are not counted as reusable.
        int currentCount = parent.childCount;
        GameObject go;
        var index = 0;
        for (index = 0; index < metaList.Count; index++)
        {
            if (index < currentCount)
            {
                go = parent.GetChild(index).gameObject;
            }
            else
            {
                go = GameObject.Instantiate(itemPrefab, parent);
            }
            go.GetComponent<ModelXiangqing>().Init(metaList[index]);
        }

        DestroyCell(parent, index);
    }

    /// <summary>
    /// Collects the surplus children from index onward before destroying them. GameObject.Destroy
    /// takes effect at the end of the frame, so they remain children during this call.
    /// </summary>
    void DestroyCell(Transform parent, int index)
    {
        List<GameObject> deleteGoList = new List<GameObject>();
        for (; index < parent.childCount; index++)
        {
            deleteGoList.Add(parent.GetChild(index).gameObject);
        }
        for (int i = 0; i < deleteGoList.Count; i++)
        {
            GameObject.Destroy(deleteGoList[i]);
        }
    }

    public void CloseBtn()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePopup(gameObject);
    }

    /// <summary>
    /// Only works under 30 days old are shared; older ones show a popup instead. The L suffix makes
    /// the last multiply long: 30*24*3600 is 2592000 as int, and times 1000 it gives 2592000000 ms,
    /// which is beyond int range.
    /// </summary>
    public void Share()
    {
        MusicTool.Instance.PlaySound();
        if (NetWork.Instance.Timestamp - f1b.works.time < 30*24*3600*1000L)
        {
            AddShareEvent();
            ZalreVexAndriodMgr.Instance.FacebookShare();
        }
        else
        {
            CommonPopupMgr.Instance.ShowPopup(13092, 13093, 12001, null);
        }
    }

    #region 分享
    /// <summary>
    /// Each result handler removes all three, so once a share reports any result, later events no
    /// longer reach this popup.
    /// </summary>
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

    private void ShareSucceed(string str)
    {
        DelShareEvent();
        ShareSend();
    }

    private void ShareCancel(string str)
    {
        DelShareEvent();
    }

    /// <summary>
    /// Reports code 930, then detaches the handlers and shows the failure popup.
    /// </summary>
    private void ShareFail(string str)
    {
        NetWork.Instance.SendError(930, string.Empty, 1);
        DelShareEvent();
        CommonPopupMgr.Instance.ShowPopup(13008, 13009, 12001, null);
    }

    /// <summary>
    /// Sends the work id, author id, type 4 and the post time in milliseconds as text to
    /// reply_edit; ShareBack handles the reply.
    /// </summary>
    private void ShareSend()
    {
        ReplyInfoSend reply = new ReplyInfoSend()
        {
            worksId = f1b.worksId,
            authorId = f1b.works.userId,
            type = 4,
            text = f1b.works.time.ToString()
        };
        var json = JsonUtility.ToJson(reply);
        NetWork.Instance.NetWortRequest("reply_edit", json, ShareBack);
    }

    /// <summary>
    /// Adds the reply's state, cast to int, to the cached work's share count, so the count moves
    /// only by what the server returns.
    /// </summary>
    private void ShareBack(BackBean back)
    {
        NormalInfoBack nib = JsonUtility.FromJson<NormalInfoBack>(back.back);
        f1b.share += (int)nib.state;
    }
    #endregion

    /// <summary>
    /// Cancels the loads registered under the same GameObjects in Init; it is skipped when no
    /// manager instance exists.
    /// </summary>
    private void OnDisable()
    {
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(roomImage.gameObject);
            RemoteTextureManager.Instance.CancelTask(image_head.gameObject);
        }
    }
}
