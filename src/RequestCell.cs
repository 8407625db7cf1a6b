/*
 * Shows one pending member entry with avatar, frame, stats and accept or reject buttons. Init
 * picks which entry of buttonList to show from the member's job code. A click stores the chosen
 * action in type and sends a "member_edit" request. A reply with state 0 switches the cell to its
 * accepted or rejected layout. Other states show a popup whose confirm action may change the
 * cell's layout or move the manager to another view. curNum starts as the community's member count
 * at Init and is raised locally on each acceptance in this cell.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix]
[ReflectionUse]
public class RequestCell : MonoBehaviour
{
    [SerializeField]
    private RawImage rawPhoto, rawFrame;
    /// <summary>
    /// A default texture shown until the remote avatar arrives.
    /// </summary>
    [SerializeField]
    private Texture texPhoto;

    [SerializeField]
    private Text nameTxt;
    [SerializeField]
    private Text expTxt;
    [SerializeField]
    private Text starTxt;
    [SerializeField]
    private Text lvTxt;
    [SerializeField]
    private Text worksCountTxt;
    [SerializeField]
    private Text hotCountTxt;
    [SerializeField]
    private Text RecomCountTxt;

    [SerializeField]
    private GameObject worksGo;
    [SerializeField]
    private GameObject hotGo;
    [SerializeField]
    private GameObject recomGo;

    /// <summary>
    /// Indexed by position; Init, InitAccpeted and InitRejected all expect at least four entries.
    /// </summary>
    [SerializeField]
    private System.Collections.Generic.List<GameObject> buttonList;

    //单元格
    [SerializeField]
    private LayoutElement cellElement;
    [SerializeField]
    private RectTransform headRect;
    [SerializeField]
    private RectTransform badgeRect;
    [SerializeField]
    private RectTransform buttonGroupRect;

    //成员信息
    private MemberBean memberBean;
    //成员账户信息
    private AccountBean accountMem;
    //社团信息
    private CommunityBean communityBean;
    //社团管理器
    private CommunityPanelMgr mgr;

    //请求处理类型 -1：未确定 0：接受 1：拒绝
    private int type = -1;

    //当前社团成员数量
    private int curNum;

    //组件初始化
    private void Awake()
    {
        InitRate();
    }

    //屏幕适配初始化
    private void InitRate()
    {
        if (RateAdaptation.Instance.Rate == 1)
        {
            // At rate 1 the cell widens by the screen width beyond 1920; a 2160 GameWidth gives
            // 1890 + 240 = 2130. The head moves 20 right, and the badge and buttons move 20 left.
            cellElement.preferredWidth = 1890 + (RateAdaptation.Instance.GameWidth - 1920);
            headRect.anchoredPosition = new Vector2(headRect.anchoredPosition.x + 20, headRect.anchoredPosition.y);
            badgeRect.anchoredPosition = new Vector2(badgeRect.anchoredPosition.x - 20, badgeRect.anchoredPosition.y);
            buttonGroupRect.anchoredPosition = new Vector2(buttonGroupRect.anchoredPosition.x - 20, buttonGroupRect.anchoredPosition.y);
        }
        else
            cellElement.preferredWidth = 1890;
    }

    //初始化信息
    public void Init(MemberBean memberBean, CommunityPanelMgr mgr)
    {
        this.mgr = mgr;
        this.memberBean = memberBean;
        communityBean = mgr.MyCommunityBean;
        accountMem = memberBean.account;
        InitUserInfo();
        // Job 100 shows the first two buttons, job 2 shows the third and job 101 shows the fourth;
        // other job codes show none.
        buttonList[0].SetActive(memberBean.job == 100);
        buttonList[1].SetActive(memberBean.job == 100);
        buttonList[2].SetActive(memberBean.job == 2);
        buttonList[3].SetActive(memberBean.job == 101);
    }

    //初始化用户信息
    private void InitUserInfo()
    {
        rawFrame.gameObject.SetActive(accountMem.frameId > 0);
        if (accountMem.frameId > 0)
            rawFrame.texture = GlobalTools.LoadImg("PassPic/" + PortraitFrameMeta.Get(accountMem.frameId).FramePic);
        // Resets to the default first because RequestUI reuses cell objects. The callback replaces
        // the default only when the texture is non-null and not named "none".
        rawPhoto.texture = texPhoto;
        RemoteTextureManager.Instance.AddPhotoPicTask(accountMem.head, rawPhoto.gameObject, (tex) =>
        {
            if (tex != null && tex.name != "none")
            {
                rawPhoto.texture = tex;
            }
        });

        curNum = communityBean.curNum;
        nameTxt.text = accountMem.name;
        expTxt.text = accountMem.exp.ToString();
        // Score is held in hundredths; 1234 displays as "12.34".
        starTxt.text = string.Format("{0:F2}", accountMem.score * 0.01);
        lvTxt.text = LevelPrizeMeta.GetLv(accountMem.exp).ToString();
        worksGo.SetActive(accountMem.works > 0);
        worksCountTxt.text = accountMem.works.ToString();
        hotGo.SetActive(accountMem.hot > 0);
        hotCountTxt.text = accountMem.hot.ToString();
        recomGo.SetActive(accountMem.rec > 0);
        RecomCountTxt.text = accountMem.rec.ToString();
    }

    //发送接受/拒绝请求
    private void RequestSend()
    {
        // The message is "community:user:type", where type is 0 for accept and 1 for reject, as
        // set by the click handlers.
        NormalInfoSend info = new NormalInfoSend()
        {
            value = 1,
            msg = string.Format("{0}:{1}:{2}",
            communityBean.communityId, accountMem.userId, type),
        };
        string json = JsonUtility.ToJson(info);

        NetWork.Instance.NetWortRequest("member_edit", json, RequestBack);
    }

    private void RequestBack(BackBean back)
    {
        NormalInfoBack info = JsonUtility.FromJson<NormalInfoBack>(back.back);
        if (info.state == 0)
        {
            if (type == 0)
                InitAccpeted();
            else
                InitRejected();
        }
        else
        {
            // State 1 only informs. On confirm, state 2 sets the own job to 2 and opens the own
            // community, 3 marks the entry accepted, 4 and 5 mark it rejected, and 6 sets the job
            // to 100 and opens the community list. Any other state does nothing.
            if (info.state == 1)
            {
                CommonPopupMgr.Instance.ShowPopup(13085, 14038, 12001, null, null);
            }
            else if (info.state == 2)
            {
                CommonPopupMgr.Instance.ShowPopup(13085, 13121, 12001,
                    () => 
                    {
                        mgr.SetMyJob(2);
                        mgr.SkipToMyCommunity();
                    }, null);
            }
            else if (info.state == 3)
            {
                CommonPopupMgr.Instance.ShowPopup(13085, 14043, 12001,
                    () =>
                    {
                        InitAccpeted();
                    }, null);
            }
            else if (info.state == 4)
            {
                CommonPopupMgr.Instance.ShowPopup(13085, 14044, 12001,
                    () =>
                    {
                        InitRejected();
                    }, null);
            }
            else if (info.state == 5)
            {
                CommonPopupMgr.Instance.ShowPopup(13085, 13118, 12094,
                    () =>
                    {
                        InitRejected();
                    }, null);
            }
            else if (info.state == 6)
            {
                CommonPopupMgr.Instance.ShowPopup(13085, 13120, 12001,
                   () =>
                   {
                       mgr.SetMyJob(100);
                       mgr.SkipToCommunityList();
                   }, null);
            }
        }
    }

    //点击接受申请/加入邀请
    public void OnClickAccept()
    {
        MusicTool.Instance.PlaySound();
        // Checked against the local count. When the community is full, the cell is shown as
        // rejected without sending a request.
        if (curNum >= communityBean.tarNum)
        {
            GuideMgr.Instance.LightHint(TextContentMeta.GetText(14038));
            InitRejected();
            return;
        }

        type = 0;
        RequestSend();
    }

    //点击拒绝申请/退出邀请
    public void OnClickReject()
    {
        MusicTool.Instance.PlaySound();
        type = 1;
        RequestSend();
    }

    //初始化已接受信息
    private void InitAccpeted()
    {
        // Job 2 matches the accepted layout that Init would choose, so the data and the buttons
        // agree if the cell is shown again.
        memberBean.job = 2;
        ++curNum;
        buttonList[0].SetActive(false);
        buttonList[1].SetActive(false);
        buttonList[2].SetActive(true);
        buttonList[3].SetActive(false);
    }

    //初始化已拒绝信息
    private void InitRejected()
    {
        // Job 101 likewise matches Init's rejected layout.
        memberBean.job = 101;
        buttonList[0].SetActive(false);
        buttonList[1].SetActive(false);
        buttonList[2].SetActive(false);
        buttonList[3].SetActive(true);
    }


    //当被禁用时回调
    private void OnDisable()
    {
        // Skipped when no texture manager instance exists; otherwise it cancels the photo task
        // that InitUserInfo keyed to rawPhoto's object.
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(rawPhoto.gameObject);
        }
    }
}
