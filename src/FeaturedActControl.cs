/*
 * Shows or hides the entry button for the featured activity and opens its popup, with one
 * component registered as the static Instance between Awake and OnDestroy. Init takes the first
 * running special activity of the featured type, remembers it and its ID, shows the button only
 * while the player's featured-opened flag is 0 and writes the remaining time; if none is running
 * the button is hidden. OnClickOpen relies on that state: with a remembered, still running
 * activity it opens the activity popup and hands it HideButton as a callback, otherwise it hides
 * the button and shows an ended notice.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix]
[ReflectionUse]
public class FeaturedActControl : MonoBehaviour
{
    private static FeaturedActControl ts;

    public static FeaturedActControl Instance
    {
        get
        {
            return ts;
        }
        private set
        {
            ts = value;
        }
    }

    [SerializeField]
    private GameObject featuredPrefab;
    [SerializeField]
    private GameObject buttonGo;
    [SerializeField]
    private Text timeTxt;

    private RectTransform panelRt;
    private ActivitySpecialMeta specialMeta;
    private GameObject featuredPopup;

    private int tt;
    public int ActCurrendID
    {
        get
        {
            return tt;
        }

        private set
        {
            tt = value;
        }
    }

    public void Init()
    {
        foreach (var item in ActivitySpecialMeta.GetAll())
        {
            if (item.Type == (int)ActivitySpecialType.FeaturedAct && item.IsActivityNow())
            {
                specialMeta = item;
                // The opened flag is reset only when an earlier ID is known and differs, e.g.
                // stored 3 and now 5; on the first Init the stored ID is 0, so the saved flag is
                // kept.
                if (ActCurrendID != 0 && ActCurrendID!=specialMeta.ActivityID)
                {
                    PlayerData.Instance.actFeaturedOpen = 0;
                }
                ActCurrendID = specialMeta.ActivityID;
                buttonGo.SetActive(PlayerData.Instance.actFeaturedOpen == 0);
                timeTxt.text = GlobalTools.InitTime(specialMeta.GetMissionTimeRemaining());
                // This message is sent on every Init that finds a running activity while the works
                // count is at least 2.
                if (PlayerData.Instance.GetWorksCount() >= 2)
                {
                    NetWork.Instance.SendMsg("featuredAct", (int)GameProtocol.Action.FirstClick);
                }
                // Returning here means only the first matching entry is used.
                return;
            }
        }
        HideButton();
    }

    public void HideButton()
    {
        buttonGo.SetActive(false);
    }

    public void OnClickOpen()
    {
        MusicTool.Instance.PlaySound();
        // ActCurrendID stays 0 until Init has found an activity, so this also covers specialMeta
        // never being set; the activity may also have ended since Init ran.
        if (ActCurrendID != 0 && specialMeta.IsActivityNow())
        {
            MainUI.Instance.GetPopup<ActivityFeaturedMgr>().Init(specialMeta, HideButton);
        }
        else
        {
            HideButton();
            CommonPopupMgr.Instance.ShowPopup((int)InfoID.ActivityEndTips, (int)InfoID.PopupDes, (int)InfoID.PopupClose, () =>
            {
                MusicTool.Instance.PlaySound();
            });

        }
    }

    IEnumerator UpdateOneFrameForPopup(GameObject popup)
    {
        (popup.transform as RectTransform).localScale = Vector3.zero;
        yield return new WaitForEndOfFrame();
        MainUI.Instance.ShowPopup2(popup);
    }

    private void Awake()
    {
        // Only the first component registers; a later one leaves Instance pointing at the earlier
        // one.
        if (Instance == null)
        {
            Instance = this;
        }
    }

    private void OnDestroy()
    {
        // Clearing only when this is the registered component keeps a destroyed duplicate from
        // wiping the live Instance.
        if (Instance == this)
        {
            Instance = null;
        }
    }

}
