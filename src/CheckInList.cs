/*
 * Builds and shows the monthly check-in popup. Init rebuilds one CheckInRect per day of the
 * server's current month when the list is empty or the month has changed. Even months take their
 * data from NoticeSignDoubleMeta and odd months from NoticeSignMeta. After the popup is activated,
 * a coroutine waits for the end of the frame, scrolls so that today sits near the top, and then
 * shows the popup through MainUI. A static Instance holds the first copy that wakes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix]
[ReflectionUse]
public class CheckInList : MonoBehaviour
{
    [SerializeField]
    private GameObject prefab;
    [SerializeField]
    private RectTransform content;
    [SerializeField]
    private ScrollRect scrollRect;

    /// <summary>
    /// Only the month number is stored and compared, so the cells built in a month are reused on
    /// every later opening in that month.
    /// </summary>
    int lastInMonth;  //上次打开时的月份

    public List<CheckInRect> rectlist;

    public void Init()
    {
        // A fresh list on each call; it is filled only in the rebuild branch below.
        rectlist = new List<CheckInRect>();

        if(content.childCount == 0 || lastInMonth != NetWork.Instance.SystemTime.Month)
        {
            //生成时间的容器
            int oldcout = content.childCount;
            // The loop runs a fixed count taken beforehand and always removes child 0, because
            // DestroyImmediate detaches it at once and shifts the remaining children down.
            for (int i = 0; i < oldcout; i++)
            {
                DestroyImmediate(content.GetChild(0).gameObject);
            }
            lastInMonth = NetWork.Instance.SystemTime.Month;

            //获取当前月的天数
            int day = DateTime.DaysInMonth(NetWork.Instance.SystemTime.Year, NetWork.Instance.SystemTime.Month);

            if (NetWork.Instance.SystemTime.Month % 2 == 0)
            {
                for (int i = 1; i <= day; i++)
                {
                    CheckInRect t = Instantiate(prefab, content).GetComponent<CheckInRect>();
                    rectlist.Add(t);
                    // Days after today always pass false; days up to and including today pass the
                    // claimed flag from PlayerData.
                    t.Init(i, NoticeSignDoubleMeta.Get(i), NetWork.Instance.SystemTime.Day >= i ? PlayerData.Instance.GetCheckInGet(i) : false);
                }
            }
            else
            {
                for (int i = 1; i <= day; i++)
                {
                    CheckInRect t = Instantiate(prefab, content).GetComponent<CheckInRect>();
                    rectlist.Add(t);
                    t.Init(i, NoticeSignMeta.Get(i), NetWork.Instance.SystemTime.Day >= i ? PlayerData.Instance.GetCheckInGet(i) : false);
                }
            }
        }

        // Scale starts at zero before activation; the popup itself is only shown at the end of
        // updateOneFrame.
        transform.localScale = Vector3.zero;
        gameObject.SetActive(true);
        StartCoroutine(updateOneFrame());
    }

    IEnumerator updateOneFrame()
    {
        // Waiting for the end of the frame lets the layout place the new cells before content is
        // repositioned and any scroll inertia is cancelled.
        yield return new WaitForEndOfFrame();
        scrollRect.velocity = Vector2.zero;
        // Rows are treated as 250 units tall. For day 10 the offset is (10-2)*250 = 2000; on the
        // last day of a 31-day month it is (31-3)*250 = 7000.
        if (NetWork.Instance.SystemTime.Day == 1)
        {
            //一号停在最上面
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, 0);
        }
        else if (NetWork.Instance.SystemTime.Day == DateTime.DaysInMonth(NetWork.Instance.SystemTime.Year, NetWork.Instance.SystemTime.Month))
        {
            //最后天停在最上面
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, (content.childCount - 3) * 250);
        }
        else
        {
            //当天的前2个停到最上面
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, (NetWork.Instance.SystemTime.Day - 2) * 250);
        }
        MainUI.Instance.ShowPopup<CheckInList>(true);
    }

    public void CloseButtong()
    {
        MusicTool.Instance.PlaySound();
        // clear runs as the completion callback, after the hide has finished.
        MainUI.Instance.HidePopup(gameObject, () =>
        {
            clear();
        }, true, true);
    }

    public void clear()
    {
    }

    public void HelpFunc()
    {
        MainUI.Instance.ShowFaq(11301);
    }
    static CheckInList wj;
    public static CheckInList Instance
    {
        get
        {
            return wj;
        }
        private set
        {
            wj = value;
        }
    }
    /// <summary>
    /// Only the first instance to wake becomes Instance; OnDestroy releases the slot only if it
    /// still points to this copy.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
            Instance = this;
    }
    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }
}
