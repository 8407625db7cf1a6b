/*
 * Shows the same work details as MailDesign in a layout without the top bar or the rate-based
 * repositioning. Init scales only the bottom bar, then resolves the author, loads the work
 * picture, frame and head photo, and fills the name, text and relative time. It then builds
 * furniture cells under parentRT and forces an immediate layout rebuild of contentRt. Init must
 * run before Share. Each share result handler detaches all three events, and disabling the popup
 * cancels both remote loads.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 跳转到作品后进入作品界面
/// </summary>
[XLua.ReflectionUse]
[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
public class MailDesignFull : MonoBehaviour
{
    [SerializeField]
    private RawImage roomImage = null;
    [SerializeField]
    private RawImage frameImg = null;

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
    /// Cell container; children are matched to the sorted furniture entries by index.
    /// </summary>
    [SerializeField]
    private RectTransform parentRT;
    [SerializeField]
    private RectTransform contentRt;
    [SerializeField]
    private GameObject loadingGo;

    /// <summary>
    /// Default head image, kept when the remote photo is null or named "none".
    /// </summary>
    [SerializeField]
    private Texture texPhoto = null;

    [SerializeField]
    private RectTransform bottomImg;

    /// <summary>
    /// Work cached by Init; Share, InitTime and ShareSend dereference it, so Init must run first.
    /// </summary>
    private Feed1Bean f1b = null;

    public void Init(FeedBean feed, StockBean[] stocks, RawImage workImg)
    {
        // The bottom bar height is width * 43 / 480, e.g. a width of 2400 gives 215.
        bottomImg.sizeDelta = new Vector2(RateAdaptation.Instance.GameWidth, RateAdaptation.Instance.GameWidth * 43f / 480f);
        contentRt.anchoredPosition = new Vector2(contentRt.anchoredPosition.x, 0);
        f1b = DataCache.Instance.GetWorks(feed.worksId);
        AccountBean requestBean;
        // The player's own works use the local name and photo; other works take the account from
        // DataCache by user id.
        if (f1b.works.userId == PlayerData.Instance.UserId)
        {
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
        // The caller's texture is shown at once; the remote result keyed by "userId_missionId"
        // replaces it.
        roomImage.texture = workImg.texture;
        RemoteTextureManager.Instance.AddWorksPicTask(
            string.Format("{0}_{1}", f1b.works.userId, f1b.works.missionId), roomImage.gameObject, (tex) =>
            {
                roomImage.texture = tex;
            });
        // A frameId above zero enables the frame and loads its .png from PassPic.
        frameImg.gameObject.SetActive(requestBean.frameId > 0);
        if (requestBean.frameId > 0)
        {
            frameImg.texture = (Texture)GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(requestBean.frameId).FramePic, ".png");
        }
        image_head.texture = texPhoto;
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
    /// The age is the timestamp minus the post time in ms. For example, 30 minutes (1800000) shows
    /// 30 with text 11082, and 5 hours shows 5 with 11084. A day or more switches to a UTC date in
    /// the form "MMM dd at HH:mm".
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
            System.DateTime dt = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            string dt_monthDay = dt.AddMilliseconds(f1b.works.time).ToString("MMM dd");
            string dt_hm = dt.AddMilliseconds(f1b.works.time).ToString("HH:mm");
            text_time.text = string.Format("{0} at {1}", dt_monthDay, dt_hm);
        }
    }

    /// <summary>
    /// The sort key is the type's OrderBy ascending, then FurnitureId descending. Cells beyond the
    /// current child count are cloned from itemPrefab, and those past the final index are removed.
    /// </summary>
    void CreateCell(List<StockBean> stockList)
    {
        List<FurnitureMeta> metaList = new List<FurnitureMeta>();
        foreach (var item in stockList)
        {
            metaList.Add(FurnitureMeta.Get(item.id));
        }
        metaList = metaList.OrderBy(meta => (FurnitureTypeMeta.Get(meta.FurnitureTypeId).OrderBy)).ThenBy(meta => -meta.FurnitureId).ToList();
        int currentCount = parentRT.childCount;
        GameObject go;
        var index = 0;
        for (index = 0; index < metaList.Count; index++)
        {
            if (index < currentCount)
            {
                go = parentRT.GetChild(index).gameObject;
            }
            else
            {
                go = GameObject.Instantiate(itemPrefab, parentRT);
            }
            go.GetComponent<ModelXiangqing>().Init(metaList[index]);
        }
        // Recomputes the content layout right away, so sizes reflect the reinitialised cells
        // within this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentRt.GetComponent<RectTransform>());
        DestroyCell(parentRT, index);
    }

    /// <summary>
    /// Gathers the children from index to the end first, then destroys them; destruction is
    /// deferred to the end of the frame.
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

    public void Share()
    {
        MusicTool.Instance.PlaySound();
        // 2592000000 ms is 30 days; the L suffix keeps the product in long, since it exceeds int
        // range.
        if (NetWork.Instance.Timestamp - f1b.works.time < 30 * 24 * 3600 * 1000L)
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
    /// Called just before the share starts; every result handler calls DelShareEvent.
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
    /// A failure sends error code 930, detaches the handlers and shows a popup.
    /// </summary>
    private void ShareFail(string str)
    {
        NetWork.Instance.SendError(930, string.Empty, 1);
        DelShareEvent();
        CommonPopupMgr.Instance.ShowPopup(13008, 13009, 12001, null);
    }

    /// <summary>
    /// The payload carries type 4 and the post time as text; ShareBack receives the reply.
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
    /// Adds the returned state to the cached work's share count.
    /// </summary>
    private void ShareBack(BackBean back)
    {
        NormalInfoBack nib = JsonUtility.FromJson<NormalInfoBack>(back.back);
        f1b.share += (int)nib.state;
    }
    #endregion

    /// <summary>
    /// Cancels both remote loads started in Init, if the texture manager still exists.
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
