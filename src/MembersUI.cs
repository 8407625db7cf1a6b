/*
 * Requests one community's member list from the server, sorts it, and hands it to the UILoopPlus
 * base class, which builds rows through CreateCellFunc and clears them through CleanCellFunc. Init
 * has to run first, because it stores the manager and the row callback that each MembersCell
 * receives and then sends the request at once. Update drives the base class's per-frame
 * BaseUpdate.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using System;
using System.Linq;

[XLua.ReflectionUse] [XLua.Hotfix(XLua.HotfixFlag.Stateless)]
public class MembersUI : UILoopPlus<MemberBean>
{
    [SerializeField] private GameObject cellGo;
    [SerializeField] private RectTransform parentRt;

    private CommunityPanelMgr mgr;
    private Action<MemberBean, RectTransform> callback;

    public void Init(CommunityPanelMgr mgr, Action<MemberBean, RectTransform> callback)
    {
        this.mgr = mgr;
        this.callback = callback;
        MembersListSend();
    }

    public void Clean()
    {
        CleanCell();
    }

    #region 获取成员列表信息
    private void MembersListSend()
    {
        NormalInfoSend info = new NormalInfoSend();
        info.value = 0;
        // The request's msg is the cached community id from the manager, so mgr must already hold
        // a community when Init is called.
        info.msg = mgr.MyCommunityBean.communityId.ToString();
        string infoJson = JsonUtility.ToJson(info);
        NetWork.Instance.NetWortRequest("member_list", infoJson, MembersListBack);
    }

    void MembersListBack(BackBean back)
    {
        var data = JsonUtility.FromJson<MemberListBack>(back.back);
        // Sorts by ascending job, then by descending last and descending account exp through
        // negation; e.g. two job 1 members with last 5 and 9 come out as 9 then 5.
        List<MemberBean> list = data.members.OrderBy(x => x.job).ThenBy(x => -x.last).ThenBy(x => -x.account.exp).ToList();
        InitUILoop(new List<MemberBean>(list));
    }
    #endregion

    #region UILoop
    protected override RectTransform CreateCellFunc(MemberBean cellData, RectTransform parentRt, RectTransform lowCellRt)
    {
        RectTransform rt;
        // When the base class passes lowCellRt, that transform is reparented and reinitialised
        // with the new data instead of instantiating another cellGo.
        if (lowCellRt == null)
        {
            rt = Instantiate(cellGo, this.parentRt).GetComponent<RectTransform>();
        }
        else
        {
            rt = lowCellRt;
            rt.SetParent(this.parentRt);
        }
        rt.GetComponent<MembersCell>().Init(mgr, cellData, callback);
        return rt;
    }

    protected override void CleanCellFunc(RectTransform parentRt)
    {
        List<GameObject> go = new List<GameObject>();
        // Clears the serialized this.parentRt container, not the parentRt argument; children are
        // gathered first and then destroyed.
        foreach (RectTransform item in this.parentRt)
        {
            go.Add(item.gameObject);
        }
        for (int i = 0; i < go.Count; i++)
        {
            Destroy(go[i]);
        }
    }

    protected override void AddCellFunc(List<MemberBean> cellList)
    {
    }

    private void Update()
    {
        BaseUpdate();
    }
    #endregion
}
