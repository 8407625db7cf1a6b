/*
 * Loads a community's pending member entries in pages and shows them through the UILoopPlus looped
 * list. Init clears the list, then requests the first page with cursor 0. The first reply fills
 * membersList and calls InitUILoop. After that, AddCellFunc asks for more pages while the list
 * holds fewer entries than the server count, and later replies are appended. Clean nulls
 * membersList, so any reply that arrives after it is dropped.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix]
[ReflectionUse]
public class RequestUI : UILoopPlus<MemberBean>
{
    //请求单元格预制体
    [SerializeField]
    private GameObject cellGo;
    //空界面文本
    [SerializeField]
    private GameObject nullLabelGo;

    [SerializeField]
    private RectTransform parentRt;


    private List<MemberBean> membersList;
    private CommunityBean communityBean;
    private CommunityPanelMgr mgr;

    //成员容量
    private int count;

    /// <summary>
    /// 初始化
    /// </summary>
    public void Init(CommunityPanelMgr mgr)
    {
        Clean();
        nullLabelGo.SetActive(false);
        this.mgr = mgr;
        communityBean = mgr.MyCommunityBean;
        membersList = new List<MemberBean>();
        RequestInfoSend();
    }

    //发送社团请求列表
    private void RequestInfoSend()
    {
        // The cursor is the largest last value held; for lasts 5, 9 and 7 it is 9. It is 0 when
        // the list is empty.
        long last = membersList.Count == 0 ? 0 :
            membersList.OrderBy(x => x.last).Select(x => x.last).Last();

        NormalInfoSend info = new NormalInfoSend()
        {
            value = 1,
            msg = string.Format("{0}:{1}", communityBean.communityId, last),
        };
        string json = JsonUtility.ToJson(info);

        NetWork.Instance.NetWortRequest("member_list", json, RequestInfoBack);
    }

    //返回社团请求列表
    private void RequestInfoBack(BackBean back)
    {
        if (membersList == null)
            return;
        MemberListBack memberListBack = JsonUtility.FromJson<MemberListBack>(back.back);
        count = memberListBack.count;
        // The empty label follows only this reply's member count.
        nullLabelGo.SetActive(memberListBack.members.Length == 0);
        if (membersList.Count == 0)
        {
            for (int i = 0; i < memberListBack.members.Length; i++)
            {
                membersList.Add(memberListBack.members[i]);
            }
            InitUILoop(membersList);
        }
        else
        {
            // Later pages go into the list object that the base class handed over through
            // AddCellFunc.
            membersList.AddRange(memberListBack.members);
        }
    }

    /// <summary>
    /// 清理cell
    /// </summary>
    public void Clean()
    {
        mgr = null;
        membersList = null;
        communityBean = null;
        CleanCell();
    }

    protected override RectTransform CreateCellFunc(MemberBean cellData, RectTransform parentRt, RectTransform lowCellRt)
    {
        RectTransform rect;
        // A new instance is made only when no recycled cell is given; a recycled cell is
        // reparented and re-initialized.
        if (lowCellRt == null)
            rect = GameObject.Instantiate(cellGo, this.parentRt).GetComponent<RectTransform>();
        else
        {
            rect = lowCellRt;
            rect.SetParent(this.parentRt);
        }
        rect.GetComponent<RequestCell>().Init(cellData, mgr);
        return rect;
    }

    protected override void CleanCellFunc(RectTransform parentRt)
    {
        List<GameObject> list = new List<GameObject>();
        // Uses the serialized parentRt rather than the parameter. Children are collected into a
        // list first and then destroyed.
        foreach (RectTransform rect in this.parentRt)
        {
            list.Add(rect.gameObject);
        }
        for (int i = 0; i < list.Count; i++)
        {
            Object.Destroy(list[i]);
        }
    }

    /// <summary>
    /// 添加邀请
    /// </summary>
    protected override void AddCellFunc(List<MemberBean> cellList)
    {
        // The next page is requested only while the list holds fewer entries than the count from
        // the last reply.
        this.membersList = cellList;
        if (membersList.Count < count)
            RequestInfoSend();
    }

    //Update
    private void Update()
    {
        // Runs the base loop logic every frame.
        BaseUpdate();
    }
}
