/*
 * Shows one community row in a toggle-grouped list and handles joining that community. Init fills
 * the texts, chooses which join or wait objects are visible from the bean's state and the player's
 * level, and resets the colors. Every other method reads mgr or community, so Init must run first.
 * Toggling the row on highlights it and passes the bean to the callback given to Init. OnClickJoin
 * sends a join request, and JoinBack then hands off to the manager, switches the row to waiting,
 * or shows a popup or cooldown hint.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;


[ReflectionUse]
[Hotfix(HotfixFlag.Stateless)]
public class CommunityListCell : MonoBehaviour
{
    /// <summary>
    /// 当前Cell的Toggle对象
    /// </summary>
    [SerializeField]
    private Toggle toggle;
    /// <summary>
    /// 工会名
    /// </summary>
    [SerializeField]
    private Text txtName;
    /// <summary>
    /// 成员人数
    /// </summary>
    [SerializeField]
    private Text txtMember;
    /// <summary>
    /// 等级要求
    /// </summary>
    [SerializeField]
    private Text txtRequire;
    /// <summary>
    /// 开放文字
    /// </summary>
    [SerializeField]
    private Text txtOpen;
    /// <summary>
    /// 等待加入文字
    /// </summary>
    [SerializeField]
    private Text txtWait;
    /// <summary>
    /// 等待文字图标
    /// </summary>
    [SerializeField]
    private Image imgWait;
    /// <summary>
    /// 加入对象
    /// </summary>
    [SerializeField]
    private GameObject joinGo;
    /// <summary>
    /// 未加入对象
    /// </summary>
    [SerializeField]
    private GameObject noJoinGo;
    /// <summary>
    /// 开放对象
    /// </summary>
    [SerializeField]
    private GameObject openGo;
    /// <summary>
    /// 加入等待对象
    /// </summary>
    [SerializeField]
    private GameObject waitGo;

    /// <summary>
    /// 对外面板管理器
    /// </summary>
    private CommunityPanelMgr mgr;
    /// <summary>
    /// 当前列表对象信息
    /// </summary>
    private CommunityBean community;
    /// <summary>
    /// 刷新信息方法
    /// </summary>
    private System.Action<CommunityBean> refreshInfo;

    /// <summary>
    /// 初始化
    /// </summary>
    public void Init(CommunityPanelMgr mgr, CommunityBean community, ToggleGroup group, System.Action<CommunityBean> callback)
    {
        this.mgr = mgr;
        this.community = community;
        toggle.group = group;
        refreshInfo = callback;
        txtName.text = community.CommunityName;
        txtMember.text = string.Format(TextContentMeta.GetText(11462), community.curNum, community.tarNum);
        txtRequire.text = string.Format(TextContentMeta.GetText(11463), community.applyLevel);
        // Player level comes from total experience. While applyState is 0, exactly one of joinGo
        // and noJoinGo is shown, and neither is shown otherwise; for example, level 10 against
        // applyLevel 12 shows noJoinGo.
        int a = LevelPrizeMeta.GetLv(PlayerData.Instance.Exp);
        joinGo.SetActive(community.applyState == 0 && (!(a < community.applyLevel)));
        noJoinGo.SetActive(community.applyState == 0 && a < community.applyLevel);
        openGo.SetActive(community.applyState == 0 && community.auditState == 0);
        waitGo.SetActive((!(community.applyState == 0)));
        // Resets the colors, so a cell that is initialised again after being selected starts
        // without the highlight.
        NormalState();
    }

    /// <summary>
    /// 设置开选中
    /// </summary>
    public void SetOn()
    {
        // Goes through the Toggle's own click handling instead of setting isOn, so the group and
        // value-changed listeners react as they would to a real click.
        toggle.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
    }

    /// <summary>
    /// 普通状态
    /// </summary>
    private void NormalState()
    {
        txtName.color = new Color32(74, 74, 74, 255);
        txtMember.color = new Color32(124, 124, 124, 255);
        txtRequire.color = new Color32(74, 74, 74, 255);
        txtOpen.color = new Color32(124, 124, 124, 255);
        txtWait.color = new Color32(124, 124, 124, 255);
        imgWait.color = new Color32(124, 124, 124, 255);
    }

    /// <summary>
    /// 按压状态
    /// </summary>
    private void PressedState()
    {
        txtName.color = new Color32(69, 128, 200, 255);
        txtMember.color = new Color32(69, 128, 200, 255);
        txtRequire.color = new Color32(69, 128, 200, 255);
        txtOpen.color = new Color32(69, 128, 200, 255);
        txtWait.color = new Color32(69, 128, 200, 255);
        imgWait.color = new Color32(69, 128, 200, 255);
    }

    /// <summary>
    /// 加入消息
    /// </summary>
    private void JoinSend()
    {
        // The community id is sent as a string in msg with value 0, and the reply is routed to
        // JoinBack.
        NormalInfoSend send = new NormalInfoSend
        {
            value = 0,
            msg = community.communityId.ToString()
        };
        string str = JsonUtility.ToJson(send);
        NetWork.Instance.NetWortRequest("community_join", str, JoinBack);
    }

    /// <summary>
    /// 加入回执
    /// </summary>
    private void JoinBack(BackBean back)
    {
        // Only states 0, 1 and 3 to 6 are handled; any other state leaves the row unchanged.
        CommunityJoinBack join = JsonUtility.FromJson<CommunityJoinBack>(back.back);
        if (join.state == 0)
        {
            mgr.SetMyJob(2);
            mgr.SkipToMyCommunity();
        }
        else if (join.state == 1)
        {
            // The popup shows only when auditState moves from 0 to 1, because it is set to 1 right
            // here.
            if (community.auditState == 0)
            {
                community.auditState = 1;
                CommonPopupMgr.Instance.ShowPopup(13085, 13147, 12001);
            }
            // Writes back to the shared bean, so a later Init with the same bean shows only the
            // wait object, as Init's visibility rules require.
            community.applyState = 1;
            joinGo.SetActive(false);
            noJoinGo.SetActive(false);
            openGo.SetActive(false);
            waitGo.SetActive(true);
        }
        else if (join.state == 3)
        {
            CommonPopupMgr.Instance.ShowPopup(13085, 13119, 12001);
        }
        else if (join.state == 4)
        {
            CommonPopupMgr.Instance.ShowPopup(13085, 13146, 12001);
        }
        else if (join.state == 5)
        {
            CommonPopupMgr.Instance.ShowPopup(13085, 14037, 12001);
        }
        else if (join.state == 6)
        {
            InitTime(join.lastExit);

        }
    }

    private void InitTime(long quitTime)
    {
        // Remaining cooldown in milliseconds is twelve hours minus the time since lastExit,
        // reading Timestamp and quitTime as milliseconds.
        long value = 12 * 3600 * 1000 - (NetWork.Instance.Timestamp - quitTime);
        if (value > 3600000)
        {
            // Rounds hours up: 19,800,000 ms is 5.5 hours, and 5.5 > 5, so 6 is shown; exactly
            // 10,800,000 ms shows 3. One hour or less falls through to a fixed hint.
            if (value / 3600000.0f > value / 3600000)
            {
                GuideMgr.Instance.LightHint(string.Format(TextContentMeta.GetText(14036), value / 3600000 + 1));
            }
            else
            {
                GuideMgr.Instance.LightHint(string.Format(TextContentMeta.GetText(14036), value / 3600000));
            }
        }
        else
        {
            GuideMgr.Instance.LightHint(14040);
        }

    }

    /// <summary>
    /// 点击当前列表
    /// </summary>
    public void OnClickToggle(bool isOn)
    {
        // Only turning the row on notifies the callback; turning it off just restores the normal
        // colors.
        if (isOn)
        {
            MusicTool.Instance.PlaySound();
            PressedState();
            refreshInfo(community);
        }
        else
        {
            NormalState();
        }
    }

    /// <summary>
    /// 点击加入
    /// </summary>
    public void OnClickJoin()
    {
        MusicTool.Instance.PlaySound();
        // The request is sent only when the manager's MyJob is 100; any other value shows a hint
        // instead.
        if (mgr.MyJob != 100)
        {
            GuideMgr.Instance.LightHint(14042);
        }
        else
        {
            JoinSend();
        }

    }
}
