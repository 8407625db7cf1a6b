/*
 * Shows the paged list of notifications. Init requests a page only when no list is cached, and
 * InfoNoticeBack either builds the loop list from the first page or appends later pages. The
 * UILoopPlus base creates rows through CreateCellFunc, which reuses a recycled row or instantiates
 * cellGo and calls MessageCell.Init. Clean drops the cache so the next Init reloads from cursor 0.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using UnityEngine;
using XLua;
using Random = UnityEngine.Random;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class MessageUI : UILoopPlus<MsgNewBean>
{
    [SerializeField] private GameObject noMessgaeIcon;
    [SerializeField] private GameObject loadingGo;
    public GameObject cellGo;
    public RectTransform parentRt;
    private List<MsgNewBean> msgList;
    /// <summary>
    /// Paging cursor sent as the request's msg string: 0 for the first page, then the last value
    /// from each non-empty reply.
    /// </summary>
    private long last;

    public void Init()
    {
        noMessgaeIcon.SetActive(false);
        if (msgList == null)
        {
            loadingGo.SetActive(true);
            last = 0;
            InfoNoticeSend();
        }
    }

    public void ToTop() { }

    public void Clean()
    {
        msgList = null;
        CleanCell();
    }

    private void InfoNoticeSend()
    {
        var send = new NormalInfoSend
        {
            value = 0,
            msg = last.ToString(),
        };

        var sendStr = JsonUtility.ToJson(send);
        NetWork.Instance.NetWortRequest("info_notice", sendStr, InfoNoticeBack);
    }

    private void InfoNoticeBack(BackBean back)
    {
        NoticeListBack data = JsonUtility.FromJson<NoticeListBack>(back.back);
        // An empty page shows the no-message icon even if earlier pages loaded, and leaves the
        // list and cursor unchanged.
        if (data.msgs.Length > 0)
        {
            last = data.last;
            noMessgaeIcon.SetActive(false);
            if (msgList == null)
            {
                msgList = data.msgs.ToList();
                SetReadState();
                InitUILoop(msgList);
            }
            else
            {
                // Later pages only extend msgList; SetReadState runs again over the whole list,
                // including earlier entries.
                msgList.AddRange(data.msgs);
                SetReadState();
            }
        }
        else
        {
            noMessgaeIcon.SetActive(true);
        }
        loadingGo.SetActive(false);
    }

    private void SetReadState()
    {
        foreach (var msg in msgList)
        {
            DataCache.Instance.InitReadState(msg);
        }
    }

    protected override RectTransform CreateCellFunc(MsgNewBean cellData, RectTransform parentRt, RectTransform lowCellRt)
    {
        RectTransform rectTrans;
        // A null lowCellRt means no recycled row is available, so a new one is instantiated. Both
        // paths parent under this component's parentRt field, not the parameter.
        if (lowCellRt == null)
        {
            rectTrans = Instantiate(cellGo, this.parentRt).GetComponent<RectTransform>();
        }
        else
        {
            rectTrans = lowCellRt;
            rectTrans.SetParent(this.parentRt);
        }

        rectTrans.GetComponent<MessageCell>().Init(cellData);
        return rectTrans;
    }

    protected override void CleanCellFunc(RectTransform parentRt)
    {
        // Children are gathered first and destroyed afterwards rather than destroyed while the
        // transform is being enumerated.
        var list = new List<GameObject>();
        foreach (RectTransform childRt in this.parentRt)
        {
            list.Add(childRt.gameObject);
        }
        for (int i = 0; i < list.Count; i++)
        {
            Destroy(list[i]);
        }
    }

    protected override void AddCellFunc(List<MsgNewBean> cellList)
    {

    }

    private void Update()
    {
        // The base loop needs a per-frame call to update its rows.
        BaseUpdate();
    }
}
