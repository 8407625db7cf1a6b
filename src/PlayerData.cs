/*
 * Keeps the logged-in player's client-side state in one lazily created instance: profile fields,
 * currencies, counters that drive UI badges, stock items, friends, check-ins, daily tasks, series
 * progress, guide progress and activity flags. Init takes the login response and first wipes
 * earlier state through Clean. It then fills each area by parsing the server's colon- and
 * pipe-separated strings and bitmasks, and merges guide progress with what PlayerPrefs holds
 * locally. Most properties raise a parameterless ChangedEventHandler event from their setter so
 * views can refresh: some raise only on a real change, others on every assignment. Calls such as
 * ReceiveRewardBackdata, TaskAddNum and AddSeries then update this state in place during play.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class PlayerData
{
    #region 单例类

    /// <summary>
    /// Backing field for the single instance, created on the first read of Instance and reused
    /// afterwards; Init refills the same object for a new login rather than replacing it.
    /// </summary>
    static PlayerData instance;
    public static PlayerData Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new PlayerData();
            }

            return instance;
        }
    }

    #endregion 单例类

    #region 全服属性

    public long UserId { get; private set; }
    public long NutsId { get; private set; }
    public string FbId { get; private set; }
    public int HotCount { get; set; }
    public int RecCount { get; set; }
    public int Fans { get; set; }

    /// <summary>
    /// Shared signature for every change event below; handlers get no arguments and read the new
    /// value back from this object.
    /// </summary>
    public delegate void ChangedEventHandler();

    private string userPhoto;
    public event ChangedEventHandler OnUserPhotoChange;
    public string UserPhoto
    {
        get
        {
            return userPhoto;
        }
        set
        {
            // Raises the event only on a real change; string != compares by value, so assigning an
            // equal name again is silent.
            if (value != userPhoto)
            {
                userPhoto = value;
                if (OnUserPhotoChange != null)
                    OnUserPhotoChange();
            }
        }
    }

    private int userFrame;
    public event ChangedEventHandler OnUserFrameChange;
    public int UserFrame
    {
        get
        {
            return userFrame;
        }
        set
        {
            if (value != userFrame)
            {
                userFrame = value;
                if (OnUserFrameChange != null)
                    OnUserFrameChange();
            }
        }
    }

    private string userName;
    public event ChangedEventHandler OnUserNameChange;
    public string UserName
    {
        get
        {
            return userName;
        }
        set
        {
            if (value != userName)
            {
                userName = value;
                if (OnUserNameChange != null)
                    OnUserNameChange();
            }
        }
    }

    private int exp;
    public event ChangedEventHandler OnExpChange;
    public int Exp
    {
        get
        {
            return exp;
        }
        set
        {
            if (value != exp)
            {
                exp = value;
                if (OnExpChange != null)
                    OnExpChange();
            }
        }
    }

    private bool isGetCard;
    public event ChangedEventHandler OnCardChange;
    public bool IsGetCard
    {
        get
        {
            return isGetCard;
        }
        set
        {
            if (value != isGetCard)
            {
                isGetCard = value;
                if (OnCardChange != null)
                    OnCardChange();
            }
        }
    }

    private int mailCount;
    public event ChangedEventHandler OnMailCountChange;
    public int MailCount
    {
        get
        {
            return mailCount;
        }
        // Unlike the guarded setters, this raises OnMailCountChange on every assignment, even when
        // the count is unchanged.
        set
        {
            mailCount = value;
            if (OnMailCountChange != null)
                OnMailCountChange();
        }
    }

    private string collectionRed;
    public event ChangedEventHandler OnCollectionRedChange;
    public string CollectionRed
    {
        get
        {
            return collectionRed;
        }
        set
        {
            collectionRed = value;
            if (OnCollectionRedChange != null)
                OnCollectionRedChange();
        }
    }

    private int flowerRed;
    public event ChangedEventHandler OnFlowerRedChange;
    public int FlowerRed
    {
        get
        {
            return flowerRed;
        }
        set
        {
            flowerRed = value;
            if (OnFlowerRedChange != null)
                OnFlowerRedChange();
        }
    }


    private string passRed;
    public event ChangedEventHandler OnPassRedChange;
    public string PassRed
    {
        get
        {
            return passRed;
        }
        set
        {
            passRed = value;
            if (OnPassRedChange != null)
                OnPassRedChange();
        }
    }

    /// <summary>
    /// Only replacing the whole list raises the event; adding to or removing from the returned list
    /// changes nothing observable.
    /// </summary>
    private List<FlowerPieceBean> flowerFragment;
    public event ChangedEventHandler OnFlowerFragmentChange;
    public List<FlowerPieceBean> FlowerFragment
    {
        get
        {
            return flowerFragment;
        }
        set
        {
            flowerFragment = value;

            if (OnFlowerFragmentChange != null)
                OnFlowerFragmentChange();
        }
    }

    private long msgTime;
    public event ChangedEventHandler OnMsgTimeChange;
    public long MsgTime
    {
        get
        {
            return msgTime;
        }
        set
        {
            msgTime = value;
            if (OnMsgTimeChange != null)
                OnMsgTimeChange();
        }
    }

    private int activityCount;
    public event ChangedEventHandler OnActivityCountChange;
    public int ActivityCount
    {
        get
        {
            return activityCount;
        }
        set
        {
            if (value != activityCount)
            {
                activityCount = value;
                if (OnActivityCountChange != null)
                    OnActivityCountChange();
            }
        }
    }

    private int checkinCount;
    public event ChangedEventHandler OnCheckinCountChange;
    public int CheckinCount
    {
        get
        {
            return checkinCount;
        }
        set
        {
            if (value != checkinCount)
            {
                checkinCount = value;
                if (OnCheckinCountChange != null)
                    OnCheckinCountChange();
            }
        }
    }

    private int taskCount;
    public event ChangedEventHandler OnTaskCountChange;
    public int TaskCount
    {
        get
        {
            return taskCount;
        }
        set
        {
            if (value != taskCount)
            {
                taskCount = value;
                if (OnTaskCountChange != null)
                    OnTaskCountChange();
            }
        }
    }

    private int giftCount;
    public event ChangedEventHandler OnGiftCountChange;
    public int GiftCount
    {
        get
        {
            return giftCount;
        }
        set
        {
            if (value != giftCount)
            {
                giftCount = value;
                if (OnGiftCountChange != null)
                    OnGiftCountChange();
            }
        }
    }

    private int star;
    public event ChangedEventHandler OnStarChange;
    public int Star
    {
        get
        {
            return star;
        }
        set
        {
            if (value != star)
            {
                star = value;
                if (OnStarChange != null)
                    OnStarChange();
            }
        }
    }

    private int heart;
    public event ChangedEventHandler OnHeartChange;
    public int Heart
    {
        get
        {
            return heart;
        }
        set
        {
            if (value != heart)
            {
                heart = value;
                if (OnHeartChange != null)
                    OnHeartChange();
            }
        }
    }

    private int gold;
    public event ChangedEventHandler OnGoldChange;
    public int Gold
    {
        get
        {
            return gold;
        }
        set
        {
            if (value != gold)
            {
                gold = value;
                if (OnGoldChange != null)
                    OnGoldChange();
            }
        }
    }

    private int diamond;
    public event ChangedEventHandler OnDiamondChange;
    public int Diamond
    {
        get
        {
            return diamond;
        }
        set
        {
            if (value != diamond)
            {
                diamond = value;
                if (OnDiamondChange != null)
                    OnDiamondChange();
            }
        }
    }

    private int medal;
    public event ChangedEventHandler OnMedalChange;
    public int Medal
    {
        get
        {
            return medal;
        }
        set
        {
            if (value != medal)
            {
                medal = value;
                if (OnMedalChange != null)
                    OnMedalChange();
            }
        }
    }

    /// <summary>
    /// Public field alongside a property, so code that writes action01 directly (as Init does)
    /// skips OnAction01Change.
    /// </summary>
    public int action01;
    public event ChangedEventHandler OnAction01Change;
    public int Action01
    {
        get
        {
            return action01;
        }
        set
        {
            if (value != action01)
            {
                action01 = value;
                if (OnAction01Change != null)
                    OnAction01Change();
            }
        }
    }

    private long oldNewsTime;
    public long OldNewsTime
    {
        get
        {
            return oldNewsTime;
        }
        // Each assignment also persists the value under "<UserId>_OldNewsTime", the same key Init
        // reads back, so UserId must be set before this is written.
        set
        {
            oldNewsTime = value;
            PlayerPrefs.SetString(string.Format("{0}_OldNewsTime", UserId), oldNewsTime.ToString());
        }
    }

    private long newsTime;
    public event ChangedEventHandler OnNewsChange;
    public long NewsTime
    {
        get
        {
            return newsTime;
        }
        set
        {
            newsTime = value;
            if (OnNewsChange != null)
                OnNewsChange();
        }
    }

    /// <summary>
    /// Held items keyed by id; InitStock fills it, ChangeStockCount adjusts it, and Clean empties
    /// it on each Init.
    /// </summary>
    private List<StockBean> stock = new List<StockBean>();
    public StockBean GetStock(int id)
    {
        return stock.Find(x => x.id == id);
    }
    public IEnumerable<StockBean> GetStockAll()
    {
        // Returns the live list itself, so a caller that casts and mutates it changes the stored
        // stock.
        return stock;
    }
    public int GetStockCount()
    {
        return stock.Count;
    }
    /// <summary>
    /// Adds or subtracts each entry's count by id; a null array does nothing.
    /// </summary>
    private void ChangeStockCount(StockBean[] giveArry, bool isAdd)
    {
        if (giveArry == null)
        {
            return;
        }

        if (isAdd)
        {
            foreach (StockBean item in giveArry)
            {
                // An existing id is merged by adding counts, so holding 3 and receiving 2 leaves
                // one entry with 5.
                StockBean rules = GetStockAll().FirstOrDefault(x => x.id == item.id);

                if (rules != null)
                {
                    rules.count += item.count;
                }
                else
                {
                    // A new entry is a fresh StockBean copied from the incoming one, so later
                    // edits to the reward object do not reach the stock list.
                    var stockBean = new StockBean();
                    stockBean.id = item.id;
                    stockBean.count = item.count;
                    stockBean.time = item.time;
                    stock.Add(stockBean);
                }
            }
        }
        else
        {
            foreach (StockBean item in giveArry)
            {
                // First throws when the id is not held, so removals require the item to already be
                // in stock.
                StockBean result = GetStockAll().First(x => x.id == item.id);
                result.count -= item.count;
                // An entry reaching zero or below is dropped; holding 3 and removing 5 gives -2
                // and removes it.
                if (result.count <= 0)
                {
                    stock.Remove(result);
                }
            }
        }
    }

    #endregion 全服属性

    #region 创作相关属性

    /// <summary>
    /// Count of created works, loaded by Init and raised locally by AddWorksCount; Init also uses
    /// it to decide which guide steps stay open.
    /// </summary>
    private int works;

    public int GetWorksCount()
    {
        return works;
    }

    public void AddWorksCount()
    {
        works++;
    }

    #endregion 创作相关属性

    #region 签到相关

    private long Sign;
    private Dictionary<int, bool> checkInDic;

    /// <summary>
    /// Expands a bitmask where bit (day - 1) means that day was signed, covering only the days of
    /// the current month from NetWork.SystemTime.
    /// </summary>
    public void InitCheckIn(long value)
    {
        checkInDic = new Dictionary<int, bool>();

        int TodayInMonth = DateTime.DaysInMonth(NetWork.Instance.SystemTime.Year, NetWork.Instance.SystemTime.Month);

        for (int i = 1; i <= TodayInMonth; i++)
        {
            // Example: value 5 is binary 101, so days 1 and 3 are true and day 2 is false.
            bool isGet = ((value >> (i - 1)) & 1) == 1;

            checkInDic.Add(i, isGet);
        }
    }

    /// <summary>
    /// Days outside the current month read as not signed; InitCheckIn must have run first or
    /// checkInDic is null.
    /// </summary>
    public bool GetCheckInGet(int day)
    {
        if (checkInDic.ContainsKey(day))
        {
            return checkInDic[day];
        }

        return false;
    }

    /// <summary>
    /// Overwrites a known day or adds an unknown one, so this never throws for out-of-month days.
    /// </summary>
    public void SetCheckInGet(int day, bool isGet = true)
    {
        if (checkInDic.ContainsKey(day))
        {
            checkInDic[day] = isGet;
        }
        else
        {
            checkInDic.Add(day, isGet);
        }
    }

    #endregion 签到相关

    #region 好友相关

    /// <summary>
    /// Plain public fields below carry no change events; Init writes most of them and Clean resets
    /// only some.
    /// </summary>
    public int buyCardTimes 
    ;
    public int loginDatTimes;
    public int favourableWorks;
    public List<long> friendsIDList;
    public List<long> fbIDList;
    /// <summary>
    /// Story progress as a digit string; Init keeps this all-zero default when the server sends
    /// story 0.
    /// </summary>
    public string storyPro = "00000000000";
    public long noticeTime;
    public long noticeTempTime;
    /// <summary>
    /// Guide progress as four colon-separated digit sections, mirrored into guideDate1 to
    /// guideDate4 and rebuilt from them by ConnetGuideData.
    /// </summary>
    public StringBuilder guideDate = new StringBuilder("00000000000000000000000000000000:000000000000000000000000000000:000000:0000000");
    public string guideDate1;
    public string guideDate2;
    public string guideDate3;
    public string guideDate4;
    /// <summary>
    /// Expanded level-reward flags built in Init from the compact levelPrizePro1 string.
    /// </summary>
    public string levelPrizePro = string.Empty;
    public string levelPrizePro1 = "";
    public int cardDay
    ;
    public int cardEnd;
    public long rech;
    public bool designHint;

    /// <summary>
    /// Ignores ids already listed and the player's own id, so the list holds no duplicates of ids
    /// added this way.
    /// </summary>
    public void AddFriends(long addID)
    {
        if (friendsIDList.Contains(addID))
        {
            return;
        }

        if (addID == UserId)
        {
            return;
        }

        // Inserting at index 0 keeps the most recently added friend first.
        friendsIDList.Insert(0, addID);
    }

    /// <summary>
    /// 是不是玩家的好友，如果是好友则返回true
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public bool IsFriend(long id)
    {
        // Checks both the server friend list and fbIDList, which Init resets to empty.
        return friendsIDList.Contains(id) || fbIDList.Contains(id);
    }
    #endregion 好友相关

    #region 其他系统相关

    public string Order { get; private set; }

    /// <summary>
    /// Filled at the end of Init from data.ctrls split on ':'; each field must parse as an integer
    /// or int.Parse throws.
    /// </summary>
    public int[] Ctrls { get; private set; }

    public long BanEndTime { get; private set; }

    //活动新字段
    private string ActivityStr;
    private string ActivitySpeStr;
    private string ActivityLimitStr;
    private string ActivityRoomStr;
    public int honorIsOpen;
    public int honorLv;
    public int flowerIsOpen;
    public int communityIsOpen;
    public int actViewIsOpen;
    public int actFeaturedOpen;
    /// <summary>
    /// One character per accumulation prize, '1' once claimed; Init loads it from the part after
    /// ':' in data.rooms, defaulting to "0000".
    /// </summary>
    private string RoomReceiveNum;
    public string thirdGuide = "00000";

    //特殊商品新加量
    public int SpecReceiveNum;
    private long SpecTimeSpan;
    public System.DateTime SpecLoginTime;

    //限时抢购相关
    public int LimitDisplay;
    private long LimitTimeSpan;
    public System.DateTime LimitOpenTime;
    public int LimitReceiveNum;

    //积攒活动相关
    private int RoomCounts;

    /// <summary>
    /// Sets the flag at index to '1' by removing one character and inserting "1"; "0010" with index
    /// 0 becomes "1010".
    /// </summary>
    public void ReRoomCount(int index)
    {
        RoomReceiveNum = RoomReceiveNum.Remove(index, 1).Insert(index, "1");
    }

    /// <summary>
    /// Index must be within RoomReceiveNum or the indexer throws.
    /// </summary>
    public bool GetRoomRecNum(int index)
    {
        return RoomReceiveNum[index] == '1' ? true : false;
    }


    //充值测试
    public bool isTopUpTest = true;

    /// <summary>
    /// True only when the string is exactly "1111", so it assumes four prize flags.
    /// </summary>
    public bool IsAllPrizeGet()
    {
        return RoomReceiveNum == "1111" ? true : false;
    }

    /// <summary>
    /// Scans every special activity meta of type 1004 that is currently running; each Para entry is
    /// a threshold paired by index with a flag in RoomReceiveNum.
    /// </summary>
    public bool IsCanReceive()
    {
        foreach (ActivitySpecialMeta item in ActivitySpecialMeta.GetAll())
        {
            if (item.Type == 1004 && item.IsActivityNow())
            {
                for (int i = 0; i < item.Para.Length; i++)
                {
                    // Example: Para {"5","10"}, RoomCounts 7 and flags "0000" return true at i = 0
                    // because 7 >= 5 and prize 0 is unclaimed.
                    if (RoomCounts >= int.Parse(item.Para[i]) && !GetRoomRecNum(i))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    public void AddRoomCount()
    {
        RoomCounts++;
    }

    /// <summary>
    /// Read-write access to the room counter that AddRoomCount increments and IsCanReceive compares
    /// against thresholds.
    /// </summary>
    public int GetRoomCount
    {
        get
        {
            return RoomCounts;
        }
        set
        {
            RoomCounts = value;
        }
    }

    /// <summary>
    /// 初始化玩家数据
    /// </summary>
    /// <param name="data"></param>
    public void Init(LoginInfoBack data)
    {
        // Clean runs first so old handlers, counters and lists from a prior login do not carry
        // over; it also sets counters to -1 so the property assignments below register as changes.
        Clean();

        // DataCache is emptied as well, before any new account data is stored.
        DataCache.Instance.CleanCache();

        UserId = data.account.userId;
        NutsId = data.account.nutsId;
        FbId = data.account.fbId;
        HotCount = data.account.hot;
        // The initial favourable works count is taken from the hot count.
        favourableWorks = HotCount;
        RecCount = data.account.rec;
        Fans = data.account.fans;
        UserName = data.account.name;
        UserPhoto = data.account.head;
        UserFrame = data.account.frameId;
        Star = data.account.score;
        Exp = data.account.exp;
        works = data.account.works;
        honorLv = data.account.honor;
        buyCardTimes = data.user.numC;
        loginDatTimes = data.user.numL;
        NetWork.Instance.session = data.user.session;
        // Written to the field, so OnAction01Change is not raised here.
        action01 = data.user.action01;
        Order = data.user.order;
        // PlayerPrefs keys are per user, so these reads depend on UserId being assigned above; a
        // missing key falls back to "0".
        oldNewsTime = long.Parse(PlayerPrefs.GetString(string.Format("{0}_OldNewsTime", UserId), "0"));
        noticeTime = long.Parse(PlayerPrefs.GetString(Instance.UserId + "_notice", "0"));
        // unlockItems was cleared by Clean, so this holds exactly the login's unlocked ids.
        unlockItems.AddRange(data.items);
        // Runs before the local guide check so a preset written by SkipGuide is picked up by the
        // HasKey branch below.
        SkipGuide();

        // Local progress wins as the base when present; server progress is merged into it by
        // GuideCorrection afterwards.
        if (PlayerPrefs.HasKey("Guide" + Instance.UserId))
        {
            guideDate = new StringBuilder(PlayerPrefs.GetString("Guide" + Instance.UserId));
            var arr = guideDate.ToString().Split(':');
            // Short first and second sections get padding appended: a section of 9 or fewer
            // characters gets "22", one of 22 or fewer gets "111".
            guideDate1 = arr[0].Length > 9 ? arr[0] : arr[0] + "22";
            guideDate2 = arr[1].Length > 22 ? arr[1] : arr[1] + "111";
            guideDate3 = "000000";
            guideDate4 = "0000000";

            if (arr.Length == 3)
            {
                guideDate3 = arr[2];
            }

            // With a fourth section, guideDate4 is right-padded with '0' to the default length; a
            // longer section is kept as it is.
            if (arr.Length == 4)
            {
                guideDate3 = arr[2];

                if (arr[3].Length != guideDate4.Length)
                {
                    int m = guideDate4.Length;
                    guideDate4 = arr[3];
                    guideDate4 = guideDate4.PadRight(m, '0');
                }
                else
                {
                    guideDate4 = arr[3];
                }
            }
            // Merges the server's guide string character by character so that neither side's
            // completed steps are lost.
            GuideCorrection(data.user.guide);
        }
        else
        {
            // A server guide of "0" means no progress was stored, so all four sections take their
            // all-zero defaults.
            if (data.user.guide != "0")
            {
                guideDate = new StringBuilder(data.user.guide);
                var arr = guideDate.ToString().Split(':');
                guideDate1 = arr[0].Length > 9 ? arr[0] : arr[0] + "22";
                guideDate2 = arr[1].Length > 22 ? arr[1] : arr[1] + "111";
                guideDate3 = "000000";
                guideDate4 = "0000000";

                if (arr.Length == 3)
                {
                    guideDate3 = arr[2];
                }

                if (arr.Length == 4)
                {
                    guideDate3 = arr[2];

                    if (arr[3].Length != guideDate4.Length)
                    {
                        int m = guideDate4.Length;
                        guideDate4 = arr[3];
                        guideDate4 = guideDate4.PadRight(m, '0');
                    }
                    else
                    {
                        guideDate4 = arr[3];
                    }
                }
            }
            else
            {
                guideDate1 = "00000000000000000000000000000000";
                guideDate2 = "000000000000000000000000000000";
                guideDate3 = "000000";
                guideDate4 = "0000000";
            }
        }

        // Appends "00" when the first section has 12 or fewer characters.
        guideDate1 = guideDate1.Length > 12 ? guideDate1 : guideDate1 + "00";

        // A second section of 25 or fewer characters gets five characters inserted before its last
        // one, for example a 25-character string becomes 30.
        if (guideDate2.Length <= 25)
        {
            var end = guideDate2[guideDate2.Length - 1];
            var strTop = guideDate2.Remove(guideDate2.Length - 1, 1);
            // With fewer than two works, character 2 of the first section is reset to '0', the
            // combined guideDate is rebuilt, and the five inserted characters are zeros; otherwise
            // they are ones.
            if (works < 2)
            {
                var ss = guideDate1.Remove(2, 1).Insert(2, "0");
                guideDate = ConnetGuideData(ss, 1);
                guideDate2 = strTop + "00000" + end;
            }
            else
            {
                guideDate2 = strTop + "11111" + end;
            }
        }

        // A four-character fourth section is extended to seven.
        if (guideDate4.Length == 4)
        {
            guideDate4 = guideDate4 + "000";
        }

        // Successive padding grows short first sections: a 10-character string becomes 12 above,
        // then 21, 30, 31 and 32 here; only ConnetGuideData rebuilds the combined guideDate from
        // these fields.
        guideDate1 = guideDate1.Length > 13 ? guideDate1 : guideDate1 + "000000000";
        guideDate1 = guideDate1.Length > 22 ? guideDate1 : guideDate1 + "000000000";
        guideDate1 = guideDate1.Length > 31 ? guideDate1 : guideDate1 + "0";
        guideDate1 = guideDate1.Length > 32 ? guideDate1 : guideDate1 + "0";
        // Currencies are written to their fields, so their change events do not fire here and the
        // values stay as received.
        heart = data.user.power;
        gold = data.user.gold;
        diamond = data.user.diamond;
        medal = data.user.badage;
        // Story 0 keeps the zero string; any other value is stored as its decimal text.
        storyPro = data.user.story == 0 ? "00000000000" : data.user.story + "";
        // A new list copies the server ids, so later AddFriends calls do not alter data.friends.
        friendsIDList = new List<long>(data.friends);
        fbIDList = new List<long>();
        Sign = data.user.sign;
        // Sign is a day bitmask; see InitCheckIn.
        InitCheckIn(Sign);

        // A null recommendation list becomes {"0"} so Recommonds is never null.
        if (data.recs == null)
            data.recs = new string[] { "0" };

        Recommonds = new List<string>(data.recs);

        // The raw string is kept before the empty case is replaced with "0:0".
        ActivityStr = data.acts;
        if (data.acts == string.Empty)
        {
            data.acts = "0:0";
        }
        // Expected form "<type>:<sum>|<coin>"; for example "102:5|30" gives getActivitySum 5 and,
        // because the type is 102, getAccruingCoin 30. Both are written to fields without events.
        string[] str1 = data.acts.Split(':');
        for (int i = 0; i < str1.Length; i++)
        {
            string[] str2 = str1[1].Split('|');
            getActivitySum = int.Parse(str2[0]);
            if (str1[0] == "102")
            {
                getAccruingCoin = int.Parse(str2[1]);
            }
        }

        ActivitySpeStr = data.spes;
        if (data.spes == string.Empty)
        {
            data.spes = "0:0";
        }
        string[] str3 = data.spes.Split(':');
        // Format "<milliseconds>:<count>"; the milliseconds are counted from the Unix epoch in
        // UTC, so 0 yields the epoch itself.
        SpecTimeSpan = long.Parse(str3[0]);

        DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        SpecLoginTime = startTime.AddMilliseconds(SpecTimeSpan);

        SpecReceiveNum = int.Parse(str3[1]);

        ActivityLimitStr = data.lims;
        if (data.lims == string.Empty)
        {
            data.lims = "0:0:0";
        }
        // Format "<display>:<milliseconds>:<count>", with empty input treated as "0:0:0";
        // LimDiamondCount parses its server reply the same way.
        string[] str4 = data.lims.Split(':');
        LimitDisplay = int.Parse(str4[0]);
        LimitTimeSpan = long.Parse(str4[1]);
        DateTime startTimeLimit = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        LimitOpenTime = startTimeLimit.AddMilliseconds(LimitTimeSpan);

        LimitReceiveNum = int.Parse(str4[2]);

        ActivityRoomStr = data.rooms;
        if (data.rooms == string.Empty)
        {
            data.rooms = "0:0000";
        }
        // Format "<count>:<flags>", where the flags become RoomReceiveNum.
        string[] str5 = data.rooms.Split(':');
        RoomCounts = int.Parse(str5[0]);
        RoomReceiveNum = str5[1];

        honorIsOpen = data.honorIsOpen;

        flowerIsOpen = data.flowerIsOpen;

        communityIsOpen = data.communityIsOpen;

        actViewIsOpen = data.actViewIsOpen;

        actFeaturedOpen = data.featuredActivityFlag;
        
        BanEndTime = data.banEndTime;
        // The level string ends in three digits giving how many leading rewards are claimed; "0"
        // is widened to "000" so that split always works.
        levelPrizePro1 = data.user.level;

        if (levelPrizePro1 == "0")
            levelPrizePro1 = "000";

        // Builds a 60-character buffer of zeros to receive the expanded flags.
        StringBuilder levelPri = new StringBuilder();
        for (int i = 0; i < 60; i++)
            levelPri.Append("0");

        int cutLength = 0;

        // Only the last three characters are parsed as the claimed count; a string of three or
        // fewer characters is parsed whole.
        if (levelPrizePro1.Length > 3)
        {
            cutLength = int.Parse(levelPrizePro1.Remove(0, levelPrizePro1.Length - 3));
        }
        else
        {
            cutLength = int.Parse(levelPrizePro1);
        }

        // Example: "12005" gives cutLength 5, so positions 0 to 4 become '1' and the leading "12"
        // is copied into positions 5 and 6, giving "1111112" followed by zeros.
        for (int i = 0; i < cutLength; i++)
            levelPri[i] = '1';

        for (int i = 0; i < levelPrizePro1.Remove(levelPrizePro1.Length - 3).Length; i++)
        {
            levelPri[cutLength + i] = levelPrizePro1[i];
        }

        levelPrizePro = levelPri.ToString();

        rech = data.user.rech;
        // GiftCount is 1 when nothing has been recharged and 0 otherwise, raising
        // OnGiftCountChange since Clean left it at -1.
        GiftCount = data.user.rech == 0 ? 1 : 0;

        // These initialisers parse the remaining login fields and each replaces or fills its own
        // collection.
        InitMissionDic(data.user.works);
        InitTask(data.daily);
        InitCard(data.user.card);
        InitStock(data.stocks);
        InitSeriesDic(data.user.series);

        PlayerPrefs.SetInt("lastID", (int)UserId);
        // Music and sound settings are read per user and default to on when no value is saved.
        MusicTool.Instance.audioPlaying = PlayerPrefs.GetInt(UserId + "music", 1) == 1 ? true : false;
        MusicTool.Instance.sound = PlayerPrefs.GetInt(UserId + "sound", 1) == 1 ? true : false;
        //获取Control数据
        Ctrls = data.ctrls.Split(':').Select(int.Parse).ToArray();
    }

    /// <summary>
    /// 逻辑同步与服务器数据
    /// </summary>
    /// <param name="serverGuide"></param>
    private void GuideCorrection(string serverGuide)
    {
        // A server value of "0" leaves local progress untouched; otherwise at least two sections
        // are expected, and the third and fourth are merged only if present.
        if (serverGuide != "0")
        {
            var arr = serverGuide.Split(':');

            guideDate1 = MergeGuide(guideDate1, arr[0]);
            guideDate2 = MergeGuide(guideDate2, arr[1]);

            if (arr.Length >= 3)
            {
                guideDate3 = MergeGuide(guideDate3, arr[2]);
            }

            if (arr.Length >= 4)
            {
                guideDate4 = MergeGuide(guideDate4, arr[3]);
            }
        }
    }

    /// <summary>
    /// 取最大值
    /// </summary>
    /// <param name="local"></param>
    /// <param name="server"></param>
    /// <returns></returns>
    private string MergeGuide(string local, string server)
    {
        string max;
        string min;

        // The longer string becomes the base so that its extra tail is kept as it is.
        if (local.Length < server.Length)
        {
            max = server;
            min = local;
        }
        else
        {
            max = local;
            min = server;
        }

        StringBuilder stringBuilder = new StringBuilder(max.Length);
        for (int i = 0; i < max.Length; i++)
        {
            if (i < min.Length)
            {
                // Picks the greater character at each shared position; local "120" and server "21"
                // merge to "220".
                stringBuilder.Append(max[i] > min[i] ? max[i] : min[i]);
            }
            else
            {
                stringBuilder.Append(max[i]);
            }
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Replaces section num (1 to 4) and rebuilds guideDate from all four sections joined with ':';
    /// any other num just rebuilds.
    /// </summary>
    public StringBuilder ConnetGuideData(string str, int num)
    {
        switch (num)
        {
            case 1:
                guideDate1 = str;
                break;

            case 2:
                guideDate2 = str;
                break;

            case 3:
                guideDate3 = str;
                break;

            case 4:
                guideDate4 = str;
                break;
        }

        var arr = new string[] { guideDate1, guideDate2, guideDate3, guideDate4 };
        guideDate = new StringBuilder(string.Join(":", arr));

        return guideDate;
    }

    /// <summary>
    /// 跳过新手引导，方便调bug
    /// </summary>
    private void SkipGuide()
    {
        // Runs once per flag: it writes a fixed preset locally and sends it to the server through
        // "info_guide", then deletes the flag key.
        if (PlayerPrefs.HasKey("SKIP_GUIDE"))
        {
            Debug.Log("**********SKIP_GUIDE**********");
            guideDate = new StringBuilder("2222222222222222222222000000000:" + "111111111111111111111111111111:" + "000000:"  + "0000000");
            // Uses Instance.UserId, so it relies on Init having set UserId before calling this.
            PlayerPrefs.SetString("Guide" + Instance.UserId, guideDate.ToString());
            NetWork.Instance.NetWortRequest("info_guide", JsonUtility.ToJson(new NormalInfoSend()
                                                                                         {
                                                                                             value = 98,
                                                                                             msg = guideDate.ToString()
                                                                                         }),
                delegate (BackBean x)
                {
                });
            PlayerPrefs.DeleteKey("SKIP_GUIDE");
        }
    }


    #region 活动相关

    /// <summary>
    /// Recommendation ids seeded from the login data; AddRecommondsID adds further ids without
    /// duplicates.
    /// </summary>
    private List<string> Recommonds;
    private List<string> unlockItems = new List<string>();

    public event ChangedEventHandler OnGetActivitySumChange;
    /// <summary>
    /// Event fires on every assignment, including equal values; Init writes the field directly and
    /// skips it.
    /// </summary>
    private int getActivitySum;
    public int GetActivitySum
    {
        get
        {
            return getActivitySum;
        }

        set
        {
            getActivitySum = value;

            if (OnGetActivitySumChange != null)
                OnGetActivitySumChange();
        }
    }

    public event ChangedEventHandler OnGetAccruingCoinChange;
    private int getAccruingCoin;
    public int GetAccruingCoin
    {
        get
        {
            return getAccruingCoin;
        }
        set
        {
            getAccruingCoin = value;
            if (OnGetAccruingCoinChange != null)
                OnGetAccruingCoinChange();
        }
    }

    /// <summary>
    /// 精度处理
    /// </summary>
    /// <param name="num"></param>
    public void Precision(float num)
    {
        // Scales to hundredths and truncates; a result ending in 8, such as 128, is bumped to 129
        // before it is added through the property, which raises OnGetAccruingCoinChange.
        int a = (int)(num * 100);
        if (a % 10 == 8)
        {
            a++;
        }
        GetAccruingCoin += a;
    }

    public void LimDiamondCount()
    {
        var res = NetWork.Instance.SystemTime - LimitOpenTime;
        // 604800000 ms is seven days; the request is sent only when the balance is below 2000, the
        // display flag is 1, that long has passed since LimitOpenTime, and the UI does not report
        // the offer as open.
        if (Diamond < 2000 && LimitDisplay == 1 && res.TotalMilliseconds > 604800000 && !FirstUIMgr.Instance.IsLimitOpen)
        {
            NetWork.Instance.NetWortRequest("show_limitact", "", x =>
                {
                    // The reply is parsed as "<display>:<milliseconds>:<count>", the same layout
                    // as data.lims in Init.
                    string[] str3 = x.back.Split(':');
                    LimitDisplay = int.Parse(str3[0]);
                    LimitTimeSpan = long.Parse(str3[1]);
                    System.DateTime startTimeLimit = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                    LimitOpenTime = startTimeLimit.AddMilliseconds(LimitTimeSpan);
                    LimitReceiveNum = int.Parse(str3[2]);
                });
        }
    }

    public bool IsRecommondsHave(string id)
    {
        return Recommonds.Contains(id);
    }

    public void AddRecommondsID(string id)
    {
        if (!Recommonds.Contains(id))
        {
            Recommonds.Add(id);
        }
    }

    public bool IsUnlock(string id)
    {
        return unlockItems.Contains(id);
    }

    /// <summary>
    /// Unlocking an id twice has no further effect.
    /// </summary>
    public void AddUnlock(string id)
    {
        if (!unlockItems.Contains(id))
        {
            unlockItems.Add(id);
        }
    }

    #endregion 活动相关

    #region 任务

    /// <summary>
    /// 日期（当月的几号）
    /// </summary>
    public int TaskDate { get; private set; }

    /// <summary>
    /// Per-task claim flags, counts, activity reward flags and the activity total together drive
    /// ReTaskCount and the TaskCount badge.
    /// </summary>
    private Dictionary<int, bool> tasksGetDic;//每日任务是否领取

    private Dictionary<int, int> tasksNumDic;//每日任务当前数量

    private Dictionary<int, bool> activityGetDic;//活跃度奖励是否领取

    private int activityNum;//活跃度数量

    /// <summary>
    /// Bit (TaskId - 1) of daily.state marks a claimed task and bit (ActivityId - 1) of
    /// daily.state2 a claimed activity reward.
    /// </summary>
    private void InitTask(DailyBean daily)
    {
        tasksGetDic = new Dictionary<int, bool>();
        tasksNumDic = new Dictionary<int, int>();
        activityGetDic = new Dictionary<int, bool>();

        activityNum = daily.jump;

        foreach (var item in DailyTaskMeta.GetAll())
        {
            tasksGetDic.Add(item.TaskId, ((daily.state >> (item.TaskId - 1)) & 1) == 1);

            // Tasks 1 to 3 all share the design count; only ids 1 to 8 get an entry, and
            // ReTaskCount reads an entry for every meta task, so any other id would throw
            // KeyNotFoundException there.
            switch (item.TaskId)
            {
                case 1:
                    tasksNumDic.Add(item.TaskId, daily.design);
                    break;

                case 2:
                    tasksNumDic.Add(item.TaskId, daily.design);
                    break;

                case 3:
                    tasksNumDic.Add(item.TaskId, daily.design);
                    break;

                case 4:
                    tasksNumDic.Add(item.TaskId, daily.used);
                    break;

                case 5:
                    tasksNumDic.Add(item.TaskId, daily.share);
                    break;

                case 6:
                    tasksNumDic.Add(item.TaskId, daily.vote);
                    break;

                case 7:
                    tasksNumDic.Add(item.TaskId, daily.like);
                    break;

                case 8:
                    tasksNumDic.Add(item.TaskId, daily.reply);
                    break;
            }
        }

        foreach (var item in DailyTaskActivityMeta.GetAll())
        {
            activityGetDic.Add(item.ActivityId, ((daily.state2 >> (item.ActivityId - 1)) & 1) == 1);
        }

        // Stores the day of the month in USATime so later calls can detect a new day.
        TaskDate = NetWork.Instance.USATime.Day;
        ReTaskCount();
    }

    /// <summary>
    /// Counts rewards that are reached but not yet claimed; for example a task needing 3 with count
    /// 3 and no claim adds 1.
    /// </summary>
    private void ReTaskCount()
    {
        int count = 0;

        foreach (var item in DailyTaskMeta.GetAll())
        {
            if (tasksGetDic[item.TaskId] == false)
            {
                if (tasksNumDic[item.TaskId] >= item.Num)
                {
                    count++;
                }
            }
        }

        foreach (var item in DailyTaskActivityMeta.GetAll())
        {
            if (activityGetDic[item.ActivityId] == false)
            {
                if (activityNum >= item.Activity)
                {
                    count++;
                }
            }
        }

        // Assigning through the property raises OnTaskCountChange only when the total changes.
        TaskCount = count;
    }

    public void CheckDailyTask()
    {
        // Only the day number is compared, and a different day clears all daily progress.
        if (TaskDate != NetWork.Instance.USATime.Day)
        {
            CleanDailyTask();
        }
    }

    /// <summary>
    /// Zeroes counts and claim flags for every meta task and activity reward, then re-stamps the
    /// day and recomputes the badge.
    /// </summary>
    public void CleanDailyTask()
    {
        foreach (var item in DailyTaskMeta.GetAll())
        {
            tasksGetDic[item.TaskId] = false;
            tasksNumDic[item.TaskId] = 0;
        }

        foreach (var item in DailyTaskActivityMeta.GetAll())
        {
            activityGetDic[item.ActivityId] = false;
        }

        activityNum = 0;
        TaskDate = NetWork.Instance.USATime.Day;

        ReTaskCount();
    }

    /// <summary>
    /// 完成了某项功能，或者打赏，或者创作过多少个作品
    /// </summary>
    /// <param name="type"></param>
    /// <param name="num"></param>
    public void TaskAddNum(int type, int num = 1)
    {
        // Resets first on a new day, so progress is counted toward the current day only.
        if (TaskDate != NetWork.Instance.USATime.Day)
        {
            CleanDailyTask();
        }

        // Every task of the given type advances, so one action can count toward several tasks.
        List<DailyTaskMeta> lst = DailyTaskMeta.GetAll().Where(x => x.Type == type).ToList();
        foreach (var item in lst)
        {
            tasksNumDic[item.TaskId] += num;
        }
        ReTaskCount();
    }

    /// <summary>
    /// 活跃度+
    /// </summary>
    /// <param name="num"></param>
    public void ActivityAddNum(int num)
    {
        if (TaskDate != NetWork.Instance.USATime.Day)
        {
            CleanDailyTask();
        }

        activityNum += num;

        ReTaskCount();
    }

    /// <summary>
    /// Marks a claim by id and refreshes the badge count.
    /// </summary>
    public void TaskFinish(int id)
    {
        tasksGetDic[id] = true;
        ReTaskCount();
    }

    public void ActivityFinish(int id)
    {
        activityGetDic[id] = true;
        ReTaskCount();
    }

    /// <summary>
    /// Claims every reward that is currently reachable, with the same tests as ReTaskCount, which
    /// then reports 0.
    /// </summary>
    public void TaskAllFinish()
    {
        foreach (var item in DailyTaskMeta.GetAll())
        {
            if (tasksGetDic[item.TaskId] == false)
            {
                if (tasksNumDic[item.TaskId] >= item.Num)
                {
                    tasksGetDic[item.TaskId] = true;
                }
            }
        }

        foreach (var item in DailyTaskActivityMeta.GetAll())
        {
            if (activityGetDic[item.ActivityId] == false)
            {
                if (activityNum >= item.Activity)
                {
                    activityGetDic[item.ActivityId] = true;
                }
            }
        }

        ReTaskCount();
    }

    /// <summary>
    /// Indexer reads: ids not set up by InitTask throw KeyNotFoundException.
    /// </summary>
    public int GetTaskNum(int id)
    {
        return tasksNumDic[id];
    }

    public bool GetTaskFinish(int id)
    {
        return tasksGetDic[id];
    }

    public int GetActivityNum()
    {
        return activityNum;
    }

    public bool GetActivityFinish(int id)
    {
        return activityGetDic[id];
    }

    #endregion 任务

    #region 成就 系列成就

    /// <summary>
    /// Series id to the highest stage cleared, filled from the works string and updated by
    /// AddMission.
    /// </summary>
    private Dictionary<int, int> MissionDic;

    private void InitMissionDic(string str)
    {
        MissionDic = new Dictionary<int, int>();

        var arr = str.Split(':');
        // Reads id:stage pairs; an odd trailing value is ignored, and a repeated id would make Add
        // throw.
        for (int i = 0; arr != null && i < (arr.Length - 1); i += 2)
        {
            // Ids are offset by 10000, so "21:3" stores key 10021 with value 3.
            MissionDic.Add(int.Parse(arr[i]) + 10000, int.Parse(arr[i + 1]));
        }
    }

    /// <summary>
    /// 获取已完成最大关卡 - 当没有时返回0
    /// </summary>
    /// <param name="id">系列ID</param>
    /// <returns></returns>
    public int MissionFinish(int id)
    {
        // Unknown series report 0.
        if (MissionDic.ContainsKey(id))
        {
            return MissionDic[id];
        }

        return 0;
    }

    /// <summary>
    /// 往已过字典里添加关卡
    /// </summary>
    /// <param name="id">系列ID</param>
    /// <param name="sceneId">关卡ID</param>
    public void AddMission(int id, int sceneId)
    {
        // A repeated id replaces the stage recorded for that series.
        MissionDic[id] = sceneId;
    }

    /// <summary>
    /// 系列成就-key系列ID 值 关卡id 过字典
    /// </summary>
    private Dictionary<int, List<int>> seriesDic;

    /// <summary>
    /// 初始化系列成就   10021：3：2
    /// </summary>
    /// <param name="str"></param>
    private void InitSeriesDic(string str)
    {
        // Only one series is read: "10021:3:2" becomes {10021: [3, 2]}, and an empty value or "0"
        // leaves the dictionary empty.
        seriesDic = new Dictionary<int, List<int>>();

        if (!string.IsNullOrEmpty(str) && str != "0")
        {
            var arr = str.Split(':');
            var ides = new List<int>();

            for (int i = 1; i < arr.Length; i++)
            {
                ides.Add(int.Parse(arr[i]));
            }

            seriesDic.Add(int.Parse(arr[0]), ides);
        }
    }

    /// <summary>
    /// 判断传入系列 关卡是否在系列完成里
    /// </summary>
    /// <param name="seriesId"></param>
    /// <param name="missionId"></param>
    public bool IsSeriesFinish(int seriesId, int missionId)
    {
        bool result = false;
        if (seriesDic.ContainsKey(seriesId))
        {
            result = seriesDic[seriesId].Contains(missionId);
        }

        return result;
    }

    /// <summary>
    /// 当游戏通关启动此方法往系列里添加关卡id
    /// </summary>
    /// <param name="seriesId"></param>
    /// <param name="missionId"></param>
    public void AddSeries(int seriesId, int missionId)
    {
        // Series ids of 100 or less are ignored; ids are appended without a duplicate check.
        if (seriesId > 100)
        {
            if (seriesDic.ContainsKey(seriesId))
            {
                seriesDic[seriesId].Add(missionId);
            }
            else
            {
                var ides = new List<int>();
                ides.Add(missionId);
                seriesDic.Add(seriesId, ides);
            }
        }
    }

    #endregion 成就 系列成就

    #region 月卡

    /// <summary>
    /// 初始化月卡相关数据
    /// </summary>
    /// <param name="num"></param>
    private void InitCard(long num)
    {
        // The low 16 bits hold the start day and the next 16 bits the end day, so 1310735 gives
        // cardDay 15 and cardEnd 20.
        cardDay = (int)(num & 65535);
        cardEnd = (int)((num >> 16) & 65535);

        // Claimable when the start is before today, the start is before the end, and the end is
        // not past today; with NowDay 16 the example above gives true.
        IsGetCard = ((cardDay < NetWork.Instance.NowDay) && (cardDay < cardEnd) && (!(cardEnd < NetWork.Instance.NowDay)));
    }

    #endregion 月卡

    #region 仓库

    /// <summary>
    /// 初始化仓库
    /// </summary>
    /// <param name="beans"></param>
    private void InitStock(StockBean[] beans)
    {
        // Only positive counts are kept, and the incoming beans are stored as they are, not
        // copied.
        foreach (StockBean item in beans)
        {
            if (item.count > 0)
            {
                stock.Add(item);
            }
        }
    }

    #endregion 仓库


    /// <summary>
    /// 此方法是为了钻石计数而写，add中的数量加上，del中的数量减去
    /// </summary>
    /// <param name="add"></param>
    /// <param name="del"></param>
    public void ReceiveRewardBackdata(RewardBean add, RewardBean del = null)
    {
        // A null add or del counts as zero; Diamond 100 with add 50 and del 30 becomes 120, and
        // each assignment raises its event only if the total changes.
        Diamond = Diamond + (add != null ? add.diamond : 0) - (del != null ? del.diamond : 0);
        Gold = Gold + (add != null ? add.gold : 0) - (del != null ? del.gold : 0);
        Heart = Heart + (add != null ? add.power : 0) - (del != null ? del.power : 0);
        Medal = Medal + (add != null ? add.badage : 0) - (del != null ? del.badage : 0);

        if (add != null)
        {
            ChangeStockCount(add.stocks, true);
        }

        if (del != null)
        {
            ChangeStockCount(del.stocks, false);

            // Runs after Diamond is updated, so the limited-offer check sees the new balance.
            if (del.diamond > 0)
            {
                LimDiamondCount();
            }
        }
    }

    /// <summary>
    /// Assigns fields directly so that no events fire during the reset.
    /// </summary>
    private void Clean()
    {
        userPhoto = string.Empty;
        userFrame = 0;
        userName = string.Empty;
        // -1 marks these counters as unset; since real values differ, the next property assignment
        // raises its event.
        exp = -1;
        mailCount = -1;
        activityCount = -1;
        checkinCount = -1;
        giftCount = -1;
        star = -1;
        heart = -1;
        gold = -1;
        diamond = -1;
        medal = -1;
        taskCount = -1;
        isGetCard = false;
        designHint = true;
        Order = "0";
        unlockItems.Clear();
        stock.Clear();

        buyCardTimes = 0;
        loginDatTimes = 0;
        favourableWorks = 0;
        storyPro = "00000000000";

        // Handlers on the listed events are dropped; those on UserFrame, FlowerRed, PassRed and
        // FlowerFragment stay attached across logins.
        OnUserPhotoChange = null;
        OnUserNameChange = null;
        OnExpChange = null;
        OnCardChange = null;
        OnMsgTimeChange = null;
        OnTaskCountChange = null;
        OnMailCountChange = null;
        OnCollectionRedChange = null;
        OnNewsChange = null;
        OnActivityCountChange = null;
        OnCheckinCountChange = null;
        OnGiftCountChange = null;
        OnAction01Change = null;
        OnStarChange = null;
        OnHeartChange = null;
        OnGoldChange = null;
        OnDiamondChange = null;
        OnMedalChange = null;
        OnGetAccruingCoinChange = null;
        OnGetActivitySumChange = null;
    }

    #endregion 其他系统相关
}
