/*
 * Shows the player's mail list as a popup, fetching it from the server and caching it between
 * openings. Init sends a "mail_list" request. With an empty cache it asks from "0", and BackOfone
 * builds the cache from scratch. Otherwise it asks from the newest cached id, and BackOftwo merges
 * the result in front. Both callbacks filter the cache through CanShow and IsOutdate into
 * mail_item, hand it to mailListScr and show the popup. A static click lock, which also freezes
 * vertical scrolling, guards the buttons: Init clears it, and the close and delete actions set it.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using XLua;
using UnityEngine.Events;

[Hotfix]
[ReflectionUse]
public class MailSystemMgr : MonoBehaviour
{
    [SerializeField]
    private MailListScr mailListScr;

    [SerializeField]
    private GameObject mainPanel;

    [SerializeField]
    private GameObject nothingImg;

    [SerializeField]
    private GameObject CloseBtn;

    /// <summary>
    /// Cache of fetched mails, sorted by mailId descending so index 0 is the newest; BackOftwo caps
    /// it at 100 entries and DeleteBtn empties it, which sends the next Init down the full-fetch
    /// path.
    /// </summary>
    private List<MailBean> allMailBean = new List<MailBean>();

    /// <summary>
    /// Highest mailId in the cache, sent by Init as the starting point of an incremental fetch.
    /// </summary>
    private int lastMailID;

    public int lastMailCount = -99;

    private MailButtonScr currentSelect;

    /// <summary>
    /// Mails currently handed to mailListScr: the part of allMailBean that passes CanShow and is
    /// not outdated. DeleteBtn removes entries from it directly.
    /// </summary>
    private List<MailBean> mail_item;

    private List<GameObject> items;

    public bool isShow;

    public int itemsCount = 0;

    /// <summary>
    /// Static and assigned only in Init, so the canClick setter needs Init to have run on some
    /// instance first.
    /// </summary>
    private static ScrollRect scrollRect;

    private static bool canUserClick = false;

    /// <summary>
    /// Resets the click lock, caches the scroll view and picks a full or incremental fetch; the
    /// popup itself is shown from the response callbacks.
    /// </summary>
    public void Init()
    {
        canUserClick = true;
        scrollRect = transform.Find("Panel/MainPanel/ListScroll").GetComponent<ScrollRect>();
       
        items = new List<GameObject>();

        mainPanel.SetActive(isShow);
        nothingImg.SetActive(false);
        CloseBtn.SetActive(true);
       
        if (allMailBean.Count == 0)
        {
            NetWork.Instance.NetWortRequest("mail_list", JsonUtility.ToJson(new NormalInfoSend
            {
                value = 0,
                msg = "0"
            }), BackOfone);
        }
        else
        {
            NetWork.Instance.NetWortRequest("mail_list", JsonUtility.ToJson(new NormalInfoSend
            {
                value = 0,
                msg = lastMailID.ToString()
            }), BackOftwo);
        }
    }

    private void BackOfone(BackBean backBean)
    {
        MailListBack mailListBack = JsonUtility.FromJson<MailListBack>(backBean.back);
        // No mails at all: hide the list and close button, show the empty image, and still open
        // the popup so the player sees that state.
        if (mailListBack.mails == null || mailListBack.mails.Length == 0)
        {
            mainPanel.SetActive(false);
            nothingImg.SetActive(true);
            CloseBtn.SetActive(false);
            gameObject.SetActive(true);
            // Scale zero keeps the panel from being seen during the frame before updateOneFrame
            // calls ShowPopup.
            transform.localScale = Vector3.zero;
            StartCoroutine(updateOneFrame());
            return;
        }
        // Newest first, so allMailBean[0] gives the highest id for the next incremental request.
        allMailBean = new List<MailBean>(mailListBack.mails.OrderByDescending((MailBean current) => {return current.mailId; }));
        lastMailID = allMailBean[0].mailId;
        lastMailCount = PlayerData.Instance.MailCount;
        
        var maillist = new List<MailBean>();
        mail_item = maillist;
        for (int i = 0; i < allMailBean.Count; i++)
        {
            // Only mails inside their visibility window and not past their end time are listed.
            if (CanShow(allMailBean[i]) && !IsOutdate(allMailBean[i]))
            {
                maillist.Add(allMailBean[i]);
            }
        }
        if (maillist.Count > 0)
        {
            nothingImg.SetActive(false);
            CloseBtn.SetActive(true);
        }
        else
        {
            nothingImg.SetActive(true);
            CloseBtn.SetActive(false);
        }
            
        mailListScr.Init(maillist);
        gameObject.SetActive(true);
        transform.localScale = Vector3.zero;
        StartCoroutine(updateOneFrame());
    }
    
    /// <summary>
    /// Waits one frame after the list is rebuilt, then stops any scroll movement and moves the
    /// content back to local position zero before showing the popup.
    /// </summary>
    IEnumerator updateOneFrame()
    {
        yield return null;
        MailSystemMgr.scrollRect.velocity = Vector2.zero;
        MailSystemMgr.scrollRect.content.localPosition = Vector3.zero;
        MainUI.Instance.ShowPopup<MailSystemMgr>(true);
    }

    private void BackOftwo(BackBean backBean)
    {
       
        MailListBack mailListBack = JsonUtility.FromJson<MailListBack>(backBean.back);
        if (mailListBack.mails != null)
        {
            // The returned batch is sorted on its own and put in front of the cache; the cache
            // stays in descending order only if every returned id is above the cached ones.
            allMailBean.InsertRange(0, new List<MailBean>(mailListBack.mails.OrderByDescending((MailBean current) => { return current.mailId; })));
        }
        if (allMailBean.Count > 100)
        {
            // Keeps the 100 newest: with 130 entries, RemoveRange(100, 30) drops indices 100 to
            // 129.
            allMailBean.RemoveRange(100, allMailBean.Count - 100);
        }
        lastMailID = allMailBean[0].mailId;
        lastMailCount = PlayerData.Instance.MailCount;
        
        var maillist = new List<MailBean>();
        for (int i = 0; i < allMailBean.Count; i++)
        {
            if (CanShow(allMailBean[i]) && !IsOutdate(allMailBean[i]))
            {
                maillist.Add(allMailBean[i]);
            }
        }
        if (maillist.Count > 0)
        {
            nothingImg.SetActive(false);
            CloseBtn.SetActive(true);
        }
        else
        {
            nothingImg.SetActive(true);
            CloseBtn.SetActive(false);
        }
        mail_item = maillist;
        mailListScr.Init(maillist);
        MainUI.Instance.ShowPopup<MailSystemMgr>(true);
    }

    /// <summary>
    /// Mail time is in milliseconds since the Unix epoch in UTC, and offset is a lifetime in
    /// seconds.
    /// </summary>
    private bool CanShow(MailBean mail)
    {
        // A type 1 mail with exactly this text passes whatever its time.
        if (mail.type == 1 && mail.text == "10001") { return true; };
        DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(mail.time);
        // Visible once server time is past the send time and, when offset is non-zero, until send
        // time plus offset; for example, offset 3600 keeps it visible for one hour. Offset 0 sets
        // no end here.
        return DateTime.Compare(NetWork.Instance.SystemTime, time) > 0 && (mail.offset == 0 ? true :
            DateTime.Compare(time.AddSeconds(mail.offset), NetWork.Instance.SystemTime) > 0);
    }

    /// <summary>
    /// True when server time is not strictly between start and end; an offset of 0 gets a default
    /// end, so such mails still expire.
    /// </summary>
    private bool IsOutdate(MailBean bean)
    {
        DateTime starttime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(bean.time);
        DateTime endtime;
        if (bean.offset == 0)
        {
            // 2592000 seconds is 30 days.
            endtime = starttime.AddSeconds(2592000);
        }
        else
        {
            endtime = starttime.AddSeconds(bean.offset);
        }
        return !(DateTime.Compare(NetWork.Instance.SystemTime, starttime) > 0 && DateTime.Compare(NetWork.Instance.SystemTime, endtime) < 0);
    }

    /// <summary>
    /// Marks the opened mail with state 0, the value DeleteBtn treats as removable, and remembers
    /// it as the current selection.
    /// </summary>
    public void ChangeMailState(MailButtonScr changeMail)
    {
        changeMail.saveBean.state = 0;
        currentSelect = changeMail;
        changeMail.ChangeStatus(-1);
    }

    /// <summary>
    /// Shared by all instances; setting it also turns vertical scrolling on or off, so the list
    /// cannot be dragged while input is locked.
    /// </summary>
    public static bool canClick
    {
        get
        {
            return canUserClick;
        }
        set
        {
            canUserClick = value;
            scrollRect.vertical = value;
        }
    }

    public void OnHelp()
    {
        if (!canClick) return;
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowFaq(11101);
    }

    public void CloseButton()
    {
        if (!canClick) return;
        // Stays locked after closing; the next Init resets it.
        canClick = false;

        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePopup(gameObject, () =>
        {
            mailListScr.Clean();
        });
    }

    public void DeleteBtn()
    {
        if (!canClick) return;
        canClick = false;

        MusicTool.Instance.PlaySound();
        // Asks for confirmation first; on confirm it sends "mail_edit" with value 1 and, once the
        // answer arrives, drops state 0 mails from the displayed list.
        CommonPopupMgr.Instance.ShowPopup(13100, 13101, 12022, 12003, () =>
        {
            NetWork.Instance.NetWortRequest("mail_edit", JsonUtility.ToJson(new NormalInfoSend()
            {
                value = 1,
                msg = "0"
            }), (BackBean x) =>
            {
                // Walks backwards so that removing an entry does not shift the ones still to be
                // checked.
                for (int i = mail_item.Count -1; i >= 0; i--)
                {
                    if (mail_item[i].state == 0)
                    {
                        mail_item.Remove(mail_item[i]);
                    }
                 }
                // Emptying the cache makes the next Init take the full-fetch path through
                // BackOfone.
                allMailBean.Clear();
                // Only the empty view is switched on here; mailListScr.Init still runs with the
                // empty list.
                if(mail_item.Count < 1){
                    nothingImg.SetActive(true);
                    CloseBtn.SetActive(false);
                }
                mailListScr.Init(mail_item); 
                canClick = true;
            });
        }, () =>
        {
            // Cancelling the dialog restores input. On confirm it stays locked until the answer
            // has rebuilt the list.
            canClick = true;
        });
    }

    public static MailSystemMgr Instance
    {
        get
        {
            return instance;
        }
        private set
        {
            instance = value;
        }
    }
    private void Awake()
    {
        // The first instance to wake becomes Instance, and later ones leave it unchanged;
        // OnDestroy clears it only for the one that holds it.
        if (Instance == null)
        {
            Instance = this;
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
    private static MailSystemMgr instance;
}
