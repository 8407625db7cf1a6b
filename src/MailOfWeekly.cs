/*
 * Builds the on-screen view of one weekly-event mail. MailOfWeeklyInit splits the mail's value
 * string, loads the WeeklyMeta row for the week id and turns its start day and offsets into start
 * and end times. It then runs one of four section builders chosen by mail type 10 to 13. Each
 * builder clones template objects under parent, widens them to prefabWidth and records them in
 * m_list. A closing section is appended last, and OpenPanel then shows the popup, updates mail
 * bookkeeping and may grant the attached reward. Clear destroys the recorded clones when the popup
 * is closed or loading is cancelled.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// XLua attributes; Hotfix lets xLua patch this class's methods from Lua.
/// </summary>
[ReflectionUse, Hotfix(HotfixFlag.Stateless)]
public class MailOfWeekly : MonoBehaviour
{
    /// <summary>
    /// Title label, filled from a TextContentMeta string chosen by mail type.
    /// </summary>
    [SerializeField]
    private Text text_tittle;
    /// <summary>
    /// Shows the mail's send time as formatted by DataString.
    /// </summary>
    [SerializeField]
    private Text text_time;

    /// <summary>
    /// Template for the countdown headline that only the reminder builder clones.
    /// </summary>
    [SerializeField]
    private GameObject top_text;
    //前三排名
    [SerializeField]
    private GameObject QiansanImage;
    /// <summary>
    /// Template for the paragraph sections; each builder sets a different formatted text on its
    /// clone.
    /// </summary>
    [SerializeField]
    private GameObject ShuoMing;

    //名次区域
    [SerializeField]
    private GameObject Jiangli;
    //名次奖励
    [SerializeField]
    private GameObject jiangli2;
    //总排行
    [SerializeField]
    private GameObject Leaderboard;

    //结束
    [SerializeField]
    private GameObject end;

    /// <summary>
    /// Scroll content, reset to the top and given at least the screen height on each init.
    /// </summary>
    [SerializeField]
    private RectTransform content;
    /// <summary>
    /// Container for every cloned section; Instantiate with a parent adds each clone as the last
    /// child, so sections stack in creation order.
    /// </summary>
    [SerializeField]
    private RectTransform parent;
    [SerializeField]
    private RectTransform topImg;
    [SerializeField]
    private RectTransform bottomImg;

    /// <summary>
    /// Owns every clone made for this mail so Clear can destroy them; init never clears it, so
    /// Clear must run before the popup is filled again.
    /// </summary>
    private List<GameObject> m_list;

    /// <summary>
    /// Server payload for the week: rankings, the reward and a state value that OpenPanel checks.
    /// </summary>
    private MailWeeklyBack mailweek;

    private List<AccountBean> accounts;
    private List<int> stars;
    /// <summary>
    /// Stays null unless the payload carries a reward, and OpenPanel grants only a non-null reward.
    /// </summary>
    private RewardBean reward;

    //邮件
    private MailBean mailBean;
    /// <summary>
    /// Meta row for weeklys[0], source of the event's start day and durations.
    /// </summary>
    private WeeklyMeta meta_week;
    /// <summary>
    /// Colon-separated parts of mailBean.value: [0] is the week id, [1] the player's rank (read
    /// only when type is not 10) and [2] a value that some reminder texts show.
    /// </summary>
    private string[] weeklys;

    /// <summary>
    /// Mail-list button handed to ChangeMailState when the popup opens.
    /// </summary>
    private MailButtonScr mailBtn;
    // 列表宽度
    private int prefabWidth;
    //邮件时间
    private System.DateTime baseTime;
    //活动开始时间
    private long startTime;
    //活动结束时间
    private long endTime;

    //玩家名次
    private int mingci;
    //活动结束时间
    private System.DateTime End;
    /// <summary>
    /// UTC start of the event; GetTime sets it but no other code here reads it.
    /// </summary>
    private System.DateTime m_StartTime;

    /// <summary>
    /// Gate for OpenPanel: it increments first and acts only above 2, so init's set to 2 makes the
    /// first call act.
    /// </summary>
    private int number;
    /// <summary>
    /// Builds the list in the constructor so it exists before any init adds to it.
    /// </summary>
    public MailOfWeekly()
    {
        m_list = new List<GameObject>();
    }

    /// <summary>
    /// Entry point: sizes the layout, parses the mail, builds the sections for its type, then opens
    /// the popup through OpenPanel.
    /// </summary>
    public void MailOfWeeklyInit(MailWeeklyBack mailweek, MailBean mailBean, string weekly, MailButtonScr mailBtn)
    {
        // The top and bottom bars keep a 480:43 ratio to the game width; for example a width of
        // 1080 gives a height of 96.75.
        this.mailBtn = mailBtn;

        //适配bar修正
        this.topImg.sizeDelta = new Vector2(RateAdaptation.Instance.GameWidth, RateAdaptation.Instance.GameWidth * 43f / 480f);
        this.bottomImg.sizeDelta = new Vector2(RateAdaptation.Instance.GameWidth, RateAdaptation.Instance.GameWidth * 43f / 480f);


        // Sections are 1550 wide only when the adaptation rate is exactly 1; any other rate gives
        // 1302.
        this.prefabWidth = RateAdaptation.Instance.Rate != 1 ? 1302 : 1550;
        // Resets the scroll position to the top so a reused popup does not open scrolled down.
        content.anchoredPosition = new Vector2(content.anchoredPosition.x,0);
        content.gameObject.GetComponent<LayoutElement>().minHeight = RateAdaptation.Instance.GameHeight;
        parent.gameObject.GetComponent<LayoutElement>().preferredWidth = prefabWidth;

        number = 0;
        this.mailBean = mailBean;
        // Mail time is milliseconds since the Unix epoch, kept as a UTC DateTime; the reminder
        // countdown measures from it.
        this.baseTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(mailBean.time);
        // A value with fewer than three parts makes the branches that read weeklys[1] or
        // weeklys[2] throw.
        weeklys = mailBean.value.Split(':');
        // Type 10 mails carry no rank, so the rank is forced to 0 and the builders treat it as
        // unranked.
        if (mailBean.type != 10)
        {
            mingci = int.Parse(weeklys[1]);
        }
        else
        {
            mingci = 0;
        }
        meta_week = WeeklyMeta.Get(int.Parse(weeklys[0]));
        this.mailweek = mailweek;
        accounts = mailweek.accounts;
        stars = mailweek.stars;
        // Keeps the reward only when it is present and not equal to "0".
        if (mailweek.reward != null && !mailweek.reward.Equals("0"))
        {
            reward = mailweek.reward;
        }
        text_time.text = DataString(mailBean.time);
        // Must run before the switch, because the builders format startTime, endTime and End.
        GetTime();
        // Types other than 10 to 13 build no sections; only the closing section below is added.
        switch (mailBean.type)
        {
            case 10:
                GameStart();
                break;
            case 11:
                GameRemind();
                break;
            case 12:
                GameReward();
                break;
            case 13:
                GameEnd();
                break;
        }

        // The closing section is always added last, so it sits at the bottom under whatever the
        // type added.
        var obj = Instantiate(end, parent);
        obj.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(prefabWidth, obj.transform.GetComponent<RectTransform>().sizeDelta.y);
        m_list.Add(obj);

        // Set to 2 so the OpenPanel call below passes its check (3 > 2) and the popup opens at
        // once.
        number = 2;
        OpenPanel();
    }

    /// <summary>
    /// Formats a mail timestamp for the list. The server-versus-local clock offset moves it onto
    /// the local clock; it shows "H:mm" when its day-of-month equals today's local day, otherwise
    /// "MMM d".
    /// </summary>
    private string DataString(long dataTimeSpan)
    {
        DateTime f = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(dataTimeSpan);
        var chaTime = NetWork.Instance.SystemTime - f;
        var timeFarm = NetWork.Instance.SystemTime - DateTime.Now;
        var nowTime = f - timeFarm;
        if (nowTime.Day != DateTime.Now.Day)
        {
            return (f - timeFarm).ToString("MMM d");
        }
        else
        {
            return (f - timeFarm).ToString("H:mm");
        }
    }
    //时间转换
    private string GetDataString(long timestr)
    {
        // Subtracts 28,800,000 ms (eight hours) before converting; the result then formats as,
        // say, "Mar 5,3:07 pm" under an English culture.
        DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(timestr - 28800000);
        var str = string.Format("{0},{1}", dt.ToString("MMM d"), dt.ToString("h:mm tt"));
        str = str.Replace("AM", "am").Replace("PM", "pm");
        return str;
    }
    //获取开始结束时间
    private void GetTime()
    {
        // StartDay is a decimal yyyymmdd number: dividing by 10000 gives the year, the next two
        // digits the month and the last two the day.
        int startyear = meta_week.StartDay / 10000;
        int startmounth = meta_week.StartDay % 10000 / 100;
        int startday = meta_week.StartDay % 10000 % 100;
        DateTime f = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        m_StartTime = new DateTime(startyear, startmounth, startday, 0, 0, 0, DateTimeKind.Utc);
        // StartTime is seconds after UTC midnight of that day; with StartTime 3600 the event
        // starts at 01:00.
        m_StartTime = m_StartTime.AddSeconds(meta_week.StartTime);
        startTime = (long)(m_StartTime - f).TotalMilliseconds;
        var endstart = new DateTime(startyear, startmounth, startday, 0, 0, 0, DateTimeKind.Utc);
        // ContinuedTime adds the length in seconds: StartTime 3600 plus ContinuedTime 604800 ends
        // the event seven days and one hour after that midnight.
        endstart = endstart.AddSeconds(meta_week.StartTime + meta_week.ContinuedTime);
        endTime = (long)(endstart - f).TotalMilliseconds;
        // End keeps the end as a DateTime so the reminder can count days from the mail time.
        End = endstart;
    }
    //获取活动开始时间
    private long GetStartTime(WeeklyMeta weekMeta)
    {
        int startyear = weekMeta.StartDay / 10000;
        int startmounth = weekMeta.StartDay % 10000 / 100;
        int startday = weekMeta.StartDay % 10000 % 100;
        DateTime f = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        DateTime datestart = new DateTime(startyear, startmounth, startday, 0, 0, 0, DateTimeKind.Utc);
        datestart = datestart.AddSeconds(weekMeta.StartTime);
        return (long)(datestart - f).TotalMilliseconds;
    }
    //获取活动结束时间
    private long GetEndTime(WeeklyMeta weekMeta)
    {
        int startyear = weekMeta.StartDay / 10000;
        int startmounth = weekMeta.StartDay % 10000 / 100;
        int startday = weekMeta.StartDay % 10000 % 100;
        DateTime f = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        DateTime datestart = new DateTime(startyear, startmounth, startday, 0, 0, 0, DateTimeKind.Utc);
        datestart = datestart.AddSeconds(weekMeta.StartTime + weekMeta.ContinuedTime);
        return (long)(datestart - f).TotalMilliseconds;
    }
    /// <summary>
    /// 活动开始
    /// </summary>
    private void GameStart()
    {
        // Start mail: the title, then a description showing the week id and the event window, then
        // the rank reward block with rank 0.
        text_tittle.text = string.Format(TextContentMeta.GetText(11266));

        var tiaoshi = Instantiate(ShuoMing, parent);
        tiaoshi.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(prefabWidth, tiaoshi.transform.GetComponent<RectTransform>().sizeDelta.y);
        m_list.Add(tiaoshi);
        //活动说明
        tiaoshi.GetComponent<Text>().text = string.Format(TextContentMeta.GetText(11267),
            weeklys[0],
            GetDataString(endTime),
            GetDataString(startTime),
            GetDataString(endTime)
            );

        //名次奖励
        var jiangli = Instantiate(Jiangli, parent);
        jiangli.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(prefabWidth, jiangli.transform.GetComponent<RectTransform>().sizeDelta.y);
        m_list.Add(jiangli);

        // Hands this instance to the reward block, which can use it to call back into this popup.
        jiangli.GetComponent<WeekJiangli>().WeekJiangliInit(weeklys[0], mailBean.type, mingci, this);
    }
    /// <summary>
    /// 活动提醒
    /// </summary>
    private void GameRemind()
    {
        // Reminder mail, split by rank: 0, 1 to 30, 31 to 100, and all others.
        text_tittle.text = string.Format(TextContentMeta.GetText(11268), weeklys[0]);

        //活动倒计时
        if (mingci == 0)
        {
            var tiaoshi = Instantiate(top_text, parent);

            tiaoshi.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(prefabWidth, tiaoshi.transform.GetComponent<RectTransform>().sizeDelta.y);
            m_list.Add(tiaoshi);

            // Days left counts from the mail time to the event end and adds 1: an end 2 days 5
            // hours later has Days = 2 and shows 3.
            tiaoshi.GetComponent<Text>().text = string.Format(TextContentMeta.GetText(11271), (End.Subtract(baseTime).Days + 1));
            // The top-three section is added only when the payload lists at least one account.
            if (mailweek.accounts.Count > 0)
            {
                //前三排名
                var ranking = Instantiate(QiansanImage, parent);
                ranking.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(prefabWidth, ranking.transform.GetComponent<RectTransform>().sizeDelta.y);
                m_list.Add(ranking);

                ranking.GetComponent<WeekQiansan>().Init(mailweek, meta_week);
            }
            //活动介绍
            var introduce = Instantiate(ShuoMing, parent);
            introduce.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(prefabWidth, introduce.transform.GetComponent<RectTransform>().sizeDelta.y);
            // The unranked introduction formats the end time, the rank and weeklys[2].
            introduce.GetComponent<Text>().text = string.Format(TextContentMeta.GetText(11284), GetDataString(endTime), mingci, weeklys[2]);
            m_list.Add(introduce);
        }
        else if (mingci <= 30)
        {
            var tiaoshi = Instantiate(top_text, parent);
            tiaoshi.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(prefabWidth, tiaoshi.transform.GetComponent<RectTransform>().sizeDelta.y);
            m_list.Add(tiaoshi);
            // Ranks 1 to 30 get their own headline text, which includes the rank and the days
            // left.
            tiaoshi.GetComponent<Text>().text = string.Format(TextContentMeta.GetText(11285), mingci, (End.Subtract(baseTime).Days + 1));
            if (mailweek.accounts.Count > 0)
            {
                //前三排名
                var ranking = Instantiate(QiansanImage, parent);
                ranking.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(prefabWidth, ranking.transform.GetComponent<RectTransform>().sizeDelta.y);
                m_list.Add(ranking);
                ranking.GetComponent<WeekQiansan>().Init(mailweek, meta_week);
            }
            //活动介绍
            var introduce = Instantiate(ShuoMing, parent);
            introduce.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(prefabWidth, introduce.transform.GetComponent<RectTransform>().sizeDelta.y);
            introduce.GetComponent<Text>().text =
                string.Format(TextContentMeta.GetText(11286),
                weeklys[0],
                GetDataString(endTime),
                GetDataString(startTime),
                GetDataString(endTime)
                );
            m_list.Add(introduce);
        }
        else if (mingci <= 100)
        {
            var tiaoshi = Instantiate(top_text, parent);
            tiaoshi.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(prefabWidth, tiaoshi.transform.GetComponent<RectTransform>().sizeDelta.y);
            m_list.Add(tiaoshi);
            // Ranks 31 to 100 use a third headline text but otherwise the same sections as ranks 1
            // to 30.
            tiaoshi.GetComponent<Text>().text = string.Format(TextContentMeta.GetText(11269), mingci, (End.Subtract(baseTime).Days + 1));
            if (mailweek.accounts.Count > 0)
            {
                //前三排名
                var ranking = Instantiate(QiansanImage, parent);
                ranking.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(prefabWidth, ranking.transform.GetComponent<RectTransform>().sizeDelta.y);
                m_list.Add(ranking);
                ranking.GetComponent<WeekQiansan>().Init(mailweek, meta_week);
            }
            var introduce = Instantiate(ShuoMing, parent);
            introduce.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(prefabWidth, introduce.transform.GetComponent<RectTransform>().sizeDelta.y);
            m_list.Add(introduce);
            introduce.GetComponent<Text>().text = string.Format(TextContentMeta.GetText(11270),
                weeklys[0],GetDataString(endTime),GetDataString(startTime),GetDataString(endTime)
                );
        }
        else
        {
            //活动提醒
            text_tittle.text = string.Format(TextContentMeta.GetText(11268), weeklys[0]);
            //活动超出100
            if (mingci == 0 || mingci > 100)
            {
                var tiaoshi = Instantiate(top_text, parent);
                tiaoshi.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(prefabWidth, tiaoshi.transform.GetComponent<RectTransform>().sizeDelta.y);
                m_list.Add(tiaoshi);
                tiaoshi.GetComponent<Text>().text = string.Format(TextContentMeta.GetText(11271), (End.Subtract(baseTime).Days + 1));

                if (mailweek.accounts.Count > 0)
                {
                    //前三排名
                    var ranking = Instantiate(QiansanImage, parent);
                    ranking.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(prefabWidth, ranking.transform.GetComponent<RectTransform>().sizeDelta.y);
                    m_list.Add(ranking);
                    ranking.GetComponent<WeekQiansan>().Init(mailweek, meta_week);
                }

                //活动介绍
                var introduce = Instantiate(ShuoMing, parent);
                introduce.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(prefabWidth, introduce.transform.GetComponent<RectTransform>().sizeDelta.y);
                m_list.Add(introduce);

                introduce.GetComponent<Text>().text = string.Format(TextContentMeta.GetText(11284), GetDataString(endTime), mingci, weeklys[2]);
            }
        }

        // Every reminder branch ends with the rank reward block.
        var jiangli = Instantiate(Jiangli, parent);
        jiangli.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(prefabWidth, jiangli.transform.GetComponent<RectTransform>().sizeDelta.y);
        m_list.Add(jiangli);
        jiangli.GetComponent<WeekJiangli>().WeekJiangliInit(weeklys[0], mailBean.type, mingci, this);
    }
    /// <summary>
    /// 奖励
    /// </summary>
    private void GameReward()
    {
        // Has no effect on opening, since init sets number to 2 again after the builders.
        number = 2;
        //活动奖励
        text_tittle.text = string.Format(TextContentMeta.GetText(11264), weeklys[0]);
        //排名
        var tiaoshi = Instantiate(ShuoMing, parent);
        tiaoshi.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(prefabWidth, tiaoshi.transform.GetComponent<RectTransform>().sizeDelta.y);
        m_list.Add(tiaoshi);
        // Ranks 1 to 3 and all other ranks get the same sections: the congratulation text and a
        // jiangli2 reward block.
        if (mingci <= 3 && mingci > 0)
        {
            //恭喜你获得第几名奖励
            tiaoshi.GetComponent<Text>().text = string.Format(TextContentMeta.GetText(11265), mingci, weeklys[0]);
            var jiangli = Instantiate(jiangli2, parent);
            jiangli.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(prefabWidth, jiangli.transform.GetComponent<RectTransform>().sizeDelta.y);
            m_list.Add(jiangli);

            jiangli.GetComponent<WeekJiangli>().WeekJiangliInit(weeklys[0], mailBean.type, mingci, this);
        }
        else
        {
            //恭喜你获得第几名奖励
            tiaoshi.GetComponent<Text>().text = string.Format(TextContentMeta.GetText(11265), mingci, weeklys[0]);
            var jiangli = Instantiate(jiangli2, parent);
            jiangli.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(prefabWidth, jiangli.transform.GetComponent<RectTransform>().sizeDelta.y);
            m_list.Add(jiangli);

            jiangli.GetComponent<WeekJiangli>().WeekJiangliInit(weeklys[0], mailBean.type, mingci, this);
        }
        
    }
    /// <summary>
    /// 活动结束
    /// </summary>
    private void GameEnd()
    {
        // The end mail advertises the next week, so the times come from meta row week id + 1.
        WeeklyMeta meta = WeeklyMeta.Get(int.Parse(weeklys[0]) + 1);
        var startTimes = GetDataString(GetStartTime(meta));
        var endTimes = GetDataString(GetEndTime(meta));
        text_tittle.text = string.Format(TextContentMeta.GetText(11287), weeklys[0]);
        // Ranks 1 to 100 get a text that includes the rank; rank 0 and ranks above 100 get one
        // without it.
        if (mingci <= 100 && mingci != 0)
        {
            var tiaoshi = Instantiate(ShuoMing, parent);
            tiaoshi.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(prefabWidth, tiaoshi.transform.GetComponent<RectTransform>().sizeDelta.y);
            m_list.Add(tiaoshi);
            tiaoshi.GetComponent<Text>().text = string.Format(TextContentMeta.GetText(11288), weeklys[0], mingci, int.Parse(weeklys[0]) + 1, startTimes, endTimes);

        }
        else
        {
            var tiaoshi = Instantiate(ShuoMing, parent);
            tiaoshi.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(prefabWidth, tiaoshi.transform.GetComponent<RectTransform>().sizeDelta.y);
            m_list.Add(tiaoshi);
            tiaoshi.GetComponent<Text>().text = string.Format(TextContentMeta.GetText(11289), weeklys[0], int.Parse(weeklys[0]) + 1, startTimes, endTimes);
        }
        var jiangli = Instantiate(Jiangli, parent);
        jiangli.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(prefabWidth, jiangli.transform.GetComponent<RectTransform>().sizeDelta.y);
        m_list.Add(jiangli);
        jiangli.GetComponent<WeekJiangli>().WeekJiangliInit(weeklys[0], mailBean.type, mingci, this);

        // The full leaderboard is added only when more than one account is listed.
        if (mailweek.accounts.Count > 1)
        {
            var leaderboard = Instantiate(Leaderboard, parent);
            leaderboard.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(prefabWidth, leaderboard.transform.GetComponent<RectTransform>().sizeDelta.y);
            m_list.Add(leaderboard);
            leaderboard.GetComponent<WeekLeaderboard>().Init(mailweek, meta_week);
        }
    }

    /// <summary>
    /// Each call increments number first; it acts when number exceeds 2 or when MailListScr.isPopup
    /// is 1. After init number is already 3, so every later call also acts.
    /// </summary>
    public void OpenPanel()
    {
        number++;
        if (number > 2 || MailListScr.isPopup == 1)
        {
            // Resets the popup flag so that its next set value is the only one another call can
            // act on.
            MailListScr.isPopup = 0;
            MainUI.Instance.ShowPopup<MailOfWeekly>(false);
            MailSystemMgr.Instance.lastMailCount--;
            MailSystemMgr.Instance.ChangeMailState(mailBtn);
            // The reward is credited and its popup shown only when a reward exists and the payload
            // state equals 9527.
            if (reward != null && mailweek.state == 9527)
            {
                PlayerData.Instance.ReceiveRewardBackdata(reward);
                MainUI.Instance.ShowPopup<AwardsPopupMgr>(true).Init(reward);
            }
        }
    }
    /// <summary>
    /// Close handler: destroys the sections, plays the button sound and hides this popup.
    /// </summary>
    public void closeBtn()
    {
        Clear();
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePopup(this.gameObject);
    }
    /// <summary>
    /// Destroy takes effect at the end of the frame; clearing the list at once keeps the next init
    /// from touching destroyed clones.
    /// </summary>
    void Clear()
    {
        for (int i = 0; i < this.m_list.Count; i++)
        {
            GameObject.Destroy(this.m_list[i]);
        }
        this.m_list.Clear();
    }
    /// <summary>
    /// Cancels remote texture tasks registered under this object whenever the popup is disabled;
    /// the null check covers a missing manager.
    /// </summary>
    private void OnDisable()
    {
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(this.gameObject);
        }
    }
    /// <summary>
    /// Same cleanup as closing but without sound or hiding: destroys the sections and cancels
    /// pending texture loads.
    /// </summary>
    public void CancelLoad()
    {
        Clear();
        if (RemoteTextureManager.Instance != null)
        {
            RemoteTextureManager.Instance.CancelTask(this.gameObject);
        }
    }
}
