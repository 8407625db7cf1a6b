/*
 * Runs a club panel with up to four tabs: a community list, the player's own community, its
 * members and join requests. Init stores the player's job, community and chat history, then shows
 * the tabs that job allows and opens a starting tab by simulating a click on its toggle. Each
 * tab's OnClick handler hides the other three panels and creates its own panel from a prefab the
 * first time, reusing it afterwards. Other code can change the job or community through the
 * setters, then call a SkipTo method to rebuild the tabs and jump to one. Closing destroys every
 * created panel before MainUI hides this object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;
using UnityEngine.EventSystems;
//俱乐部

[ReflectionUse]
[Hotfix]
public class CommunityPanelMgr : MonoBehaviour
{
    [SerializeField]
    private Toggle togCommunityList;
    [SerializeField]
    private Toggle togMyCommunity;
    [SerializeField]
    private Toggle togMembers;
    [SerializeField]
    private Toggle togRequest;
    [SerializeField]
    private GameObject communityListPrefab;
    [SerializeField]
    private GameObject myCommunityPrefab;
    [SerializeField]
    private GameObject membersPrefab;
    [SerializeField]
    private GameObject requestPrefab;
    [SerializeField]
    private RectTransform parentRt;
    [SerializeField]
    private GameObject tipsGo;

    /// <summary>
    /// Stay null until their tab is first opened; ShowPanel fills them and Clean destroys them.
    /// </summary>
    private CommunityListPanel communityList;
    private MyCommunityPanel myCommunity;
    private MembersPanel members;
    private RequestPanel request;

    /// <summary>
    /// Remember each toggle's last value so a handler can tell a fresh selection (show and Init the
    /// panel) from a repeated true (only ToTop).
    /// </summary>
    private bool isOnCommunityList;
    private bool isOnMyCommunity;
    private bool isOnMembers;
    private bool isOnRequest;

    public int MyJob { get; private set; }

    public CommunityBean MyCommunityBean { get; private set; }

    public List<ChatBean> ChatBeans { get; private set; }

    public void Init(CommunityInfoBack info)
    {
        MyJob = info.job;
        MyCommunityBean = info.communityBean;
        // Copies info.chats into a new list, so CleanChat empties this copy only; a null
        // info.chats makes the List constructor throw.
        ChatBeans = new List<ChatBean>(info.chats);
        // Cleared before InitLabel's simulated click, so that click counts as a fresh selection
        // and runs the panel's Init.
        isOnCommunityList = false;
        isOnMyCommunity = false;
        isOnMembers = false;
        isOnRequest = false;
        InitLabel();
        InitGuide();
    }

    private void InitGuide()
    {
        // The community message is sent for every job value except 100.
        if (MyJob != 100)
        {
            NetWork.Instance.SendMsg("community", 0);
        }

        // Needs guideDate1 to have more than 30 characters. Example: if position 30 holds '1',
        // Remove then Insert gives the same string with '2' there; ConnetGuideData's result goes
        // to guideDate, PlayerPrefs under "Guide" plus the user id, and the server.
        if (PlayerData.Instance.guideDate1[30] != '2')
        {
            string str = PlayerData.Instance.guideDate1.Remove(30, 1).Insert(30, "2");
            PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(str, 1);

            PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate + "");

            // The response callback is empty, so a failed request leaves the local guide data
            // changed anyway.
            NetWork.Instance.NetWortRequest("info_guide", JsonUtility.ToJson(new NormalInfoSend { value = 98, msg = PlayerData.Instance.guideDate + "" }),
                x =>
                {

                });
            tipsGo.SetActive(true);
            FirstUIMgr.Instance.FreshGuideHand(false);
        }
        else
        {
            tipsGo.SetActive(false);
        }

    }
    /// <summary>
    /// Initiator and Vice get all four tabs and Menber gets every tab except Request. Any other job
    /// sees only the community list, which becomes the starting tab.
    /// </summary>
    private void InitLabel()
    {
        if (MyJob == (int)CommunityJob.Initiator || MyJob == (int)CommunityJob.Vice)
        {
            togCommunityList.gameObject.SetActive(true);
            togMyCommunity.gameObject.SetActive(true);
            togMembers.gameObject.SetActive(true);
            togRequest.gameObject.SetActive(true);

            // isOn is forced false first so the simulated left click flips it to true, which
            // raises the toggle's value-changed event.
            togMyCommunity.isOn = false;
            togMyCommunity.OnPointerClick(new PointerEventData(EventSystem.current));
        }
        else
        if (MyJob == (int)CommunityJob.Menber)
        {
            togCommunityList.gameObject.SetActive(true);
            togMyCommunity.gameObject.SetActive(true);
            togMembers.gameObject.SetActive(true);
            togRequest.gameObject.SetActive(false);

            togMyCommunity.isOn = false;
            togMyCommunity.OnPointerClick(new PointerEventData(EventSystem.current));
        }
        else
        {
            togCommunityList.gameObject.SetActive(true);
            togMyCommunity.gameObject.SetActive(false);
            togMembers.gameObject.SetActive(false);
            togRequest.gameObject.SetActive(false);

            togCommunityList.isOn = false;
            togCommunityList.OnPointerClick(new PointerEventData(EventSystem.current));
        }
    }
    /// <summary>
    /// Creates the panel under parentRt on first use and reuses it later. The caller must store the
    /// returned reference, or the next call makes another copy.
    /// </summary>
    private T ShowPanel<T>(T panel, GameObject prefab) where T : MonoBehaviour
    {
        if (panel == null)
        {
            GameObject go = GameObject.Instantiate<GameObject>(prefab, parentRt);
            panel = go.GetComponent<T>();
        }
        panel.gameObject.SetActive(true);
        return panel;
    }
    /// <summary>
    /// Does nothing for a tab that was never opened.
    /// </summary>
    private void HidePanel<T>(T panel) where T : MonoBehaviour
    {
        if (panel != null)
        {
            panel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Calls each created panel's Clean before destroying its GameObject.
    /// </summary>
    private void Clean()
    {
        if (communityList != null)
        {
            communityList.Clean();
            Destroy(communityList.gameObject);
        }
        if (myCommunity != null)
        {
            myCommunity.Clean();
            Destroy(myCommunity.gameObject);
        }
        if (members != null)
        {
            members.Clean();
            Destroy(members.gameObject);
        }
        if (request != null)
        {
            request.Clean();
            Destroy(request.gameObject);
        }
    }
    /// <summary>
    /// Forwarded only after the list tab has been opened; before that the change is dropped, not
    /// queued.
    /// </summary>
    public void AddCommunity(CommunityBean community)
    {
        if (communityList != null)
        {
            communityList.AddCommunity(community);
        }
    }
    public void DelCommunity(CommunityBean community)
    {
        if (communityList != null)
        {
            communityList.DelCommunity(community);
        }
    }

    /// <summary>
    /// Changes no tab visibility; RefreshLabel or a SkipTo method must run afterwards for the tabs
    /// to match the new job.
    /// </summary>
    public void SetMyJob(int job)
    {
        MyJob = job;
    }

    public void SetMyCommunity(CommunityBean bean)
    {
        MyCommunityBean = bean;
    }

    public void CleanChat()
    {
        ChatBeans.Clear();
    }

    /// <summary>
    /// Same visibility rules as InitLabel, without simulating a click.
    /// </summary>
    public void RefreshLabel()
    {
        if (MyJob == (int)CommunityJob.Initiator || MyJob == (int)CommunityJob.Vice)
        {
            togCommunityList.gameObject.SetActive(true);
            togMyCommunity.gameObject.SetActive(true);
            togMembers.gameObject.SetActive(true);
            togRequest.gameObject.SetActive(true);
        }
        else
        if (MyJob == (int)CommunityJob.Menber)
        {
            togCommunityList.gameObject.SetActive(true);
            togMyCommunity.gameObject.SetActive(true);
            togMembers.gameObject.SetActive(true);
            togRequest.gameObject.SetActive(false);
        }
        else
        {
            togCommunityList.gameObject.SetActive(true);
            togMyCommunity.gameObject.SetActive(false);
            togMembers.gameObject.SetActive(false);
            togRequest.gameObject.SetActive(false);

        }
    }


    //跳转
    public void SkipToCommunityList()
    {
        // Visibility is refreshed before the click, so a tab that the new job enables is active
        // when it receives the click.
        RefreshLabel();
        togCommunityList.isOn = false;
        togCommunityList.OnPointerClick(new PointerEventData(EventSystem.current));


    }
    public void SkipToMyCommunity()
    {

        RefreshLabel();
        togMyCommunity.isOn = false;
        togMyCommunity.OnPointerClick(new PointerEventData(EventSystem.current));
    }
    public void SkipToMembers()
    {

        RefreshLabel();
        togMembers.isOn = false;
        togMembers.OnPointerClick(new PointerEventData(EventSystem.current));
    }
    public void SkipToRequest()
    {

        RefreshLabel();
        togRequest.isOn = false;
        togRequest.OnPointerClick(new PointerEventData(EventSystem.current));
    }



    /// <summary>
    /// Also runs with isOn false when another toggle takes over; then only the flag is cleared and
    /// the sound still plays.
    /// </summary>
    public void OnClickCommunityList(bool isOn)
    {
        MusicTool.Instance.PlaySound();
        if (!isOnCommunityList && isOn)
        {
            HidePanel<MyCommunityPanel>(myCommunity);
            HidePanel<MembersPanel>(members);
            HidePanel<RequestPanel>(request);
            // Init runs on every fresh selection, not only when the panel is first created, so
            // reopening a tab re-initialises it.
            communityList = ShowPanel<CommunityListPanel>(communityList, communityListPrefab);
            communityList.Init(this);
        }
        else if (isOnCommunityList && isOn)
        {
            communityList.ToTop();
        }
        isOnCommunityList = isOn;
    }

    public void OnClickMyCommunity(bool isOn)
    {
        MusicTool.Instance.PlaySound();
        if (!isOnMyCommunity && isOn)
        {
            HidePanel<MembersPanel>(members);
            HidePanel<RequestPanel>(request);
            HidePanel<CommunityListPanel>(communityList);
            myCommunity = ShowPanel<MyCommunityPanel>(myCommunity, myCommunityPrefab);
            myCommunity.Init(this);
        }
        else if (isOnMyCommunity && isOn)
        {
            myCommunity.ToTop();
        }
        // When isOn is false the panel stays visible here; it is hidden by the next tab's handler.
        isOnMyCommunity = isOn;
    }

    public void OnClickMembers(bool isOn)
    {
        MusicTool.Instance.PlaySound();
        if (!isOnMembers && isOn)
        {
            HidePanel<RequestPanel>(request);
            HidePanel<CommunityListPanel>(communityList);
            HidePanel<MyCommunityPanel>(myCommunity);
            members = ShowPanel<MembersPanel>(members, membersPrefab);
            members.Init(this);
        }
        else if (isOnMembers && isOn)
        {
            members.ToTop();
        }
        isOnMembers = isOn;
    }

    public void OnClickRequest(bool isOn)
    {
        // The Request tab is only active for Initiator and Vice jobs, so this handler only runs
        // for those jobs unless the toggle is clicked some other way.
        MusicTool.Instance.PlaySound();
        if (!isOnRequest && isOn)
        {
            HidePanel<CommunityListPanel>(communityList);
            HidePanel<MyCommunityPanel>(myCommunity);
            HidePanel<MembersPanel>(members);
            request = ShowPanel<RequestPanel>(request, requestPrefab);
            request.Init(this);
        }
        else if (isOnRequest && isOn)
        {
            request.ToTop();
        }

        // Stored last so the checks above compare the new value with the previous one.
        isOnRequest = isOn;
    }
    /// <summary>
    /// Only hides the tips object; the guide data saved in InitGuide stays as written.
    /// </summary>
    public void OnClickTips()
    {
        MusicTool.Instance.PlaySound();
        tipsGo.SetActive(false);
    }
    public void OnClickClose()
    {
        MusicTool.Instance.PlaySound();
        // Panels are cleaned and destroyed before MainUI hides this panel's GameObject.
        Clean();
        MainUI.Instance.HideCommunityPanel(gameObject);
    }
    public void OnClickHelp()
    {
        MusicTool.Instance.PlaySound();
        // Opens the FAQ entry with id 11601 through MainUI.
        MainUI.Instance.ShowFaq(11601);
    }
}
