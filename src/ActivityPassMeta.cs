/*
 * Describes a pass activity loaded from a tab-separated table into a static dictionary keyed by
 * ActivityID, and reports its phase compared with NetWork.Instance.SystemTime. Three moments are
 * built the same way, each a packed date (year*10000 + month*100 + day) plus seconds after that
 * midnight: StartDate/StartTime, EndDate/EndTime and CloseDate/CloseTime. The running window goes
 * from the start to start + ContinueTime. IsPassExchange reads the EndDate moment, and IsPassClose
 * reads the CloseDate moment. A packed date that is not a real calendar day makes the DateTime
 * constructor throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 导入活动通行证MetaData
/// </summary>
public class ActivityPassMeta : MetaDataBase
{
    //表格数据
    public int ActivityID; // 活动ID
    public int limitLevel; // 限制等级
    public int StartDate; // 开始日期
    public int StartTime; // 开始时间
    public int ContinueTime; // 持续时间
    public int EndDate; // 截止日期
    public int EndTime; // 截止时间
    public int CloseDate; // 关闭日期
    public int CloseTime; // 关闭时间
    public int BuyOrdinaryPass; // 购买普通通行证
    public int BuyAdvancedPass; // 购买高级通行证
    public int[] BuyPassPoints; // 购买等级
    public int Para1;
    public int Para2;
    public int[] Change; // 正常奖励
    public int[] WeekMission; // 每周任务
    public int SeasonMission; //挑战任务
    //图标
    public string TierPointPicOn;
    public string TierPointPicOff;
    public string TierPointPicRank;
    public string FreePassPic;
    public string PayPassPic;
    public string PassPrizePic;
    public string PassBG;
    public string FreePointGiftPic;
    public string PayPointGiftPic;
    public string BPassBG;
    public string BFlowerP;
    public string BPrizeP;
    public string BPointP;
    public string FUpassP;
    public string PUpassP;
    public string GPrizeP;
    //文字
    public int Point;
    public int PointB;
    public int PointsS;
    public int Points;
    public int PointsB;
    public int PointsAB;
    public int PassName;
    public int PassNameB;
    public int PortraitId;
    public int PrizeNums;
    public string PassEnter;

    /// <summary>
    /// Null until Reload runs. Before that, Get returns null and GetAll throws.
    /// </summary>
    private static Dictionary<int, ActivityPassMeta> s_dict = null;

    public static void Reload(string path)
    {
        s_dict = LoadTextTable<ActivityPassMeta>(path);
    }

    public static ActivityPassMeta Get(int id)
    {
        ActivityPassMeta v = null;
        if (s_dict != null)
        {
            s_dict.TryGetValue(id, out v);
        }
        return v;
    }

    public static IEnumerable<ActivityPassMeta> GetAll()
    {
        return s_dict.Values;
    }

    public override int LoadText(string line)
    {
        string[] fields = line.Split('\t');
        // Column 0 is skipped, and 44 columns are read from index 1 in declaration order, so a row
        // with fewer than 45 columns throws IndexOutOfRangeException. The reading order must match
        // the table's column order.
        int i = 1;

        ActivityID = int.Parse(fields[i++]);
        limitLevel = int.Parse(fields[i++]);
        StartDate = int.Parse(fields[i++]);
        StartTime = int.Parse(fields[i++]);
        ContinueTime = int.Parse(fields[i++]);
        EndDate = int.Parse(fields[i++]);
        EndTime = int.Parse(fields[i++]);
        CloseDate = int.Parse(fields[i++]);
        CloseTime = int.Parse(fields[i++]);
        BuyOrdinaryPass = int.Parse(fields[i++]);
        BuyAdvancedPass = int.Parse(fields[i++]);
        // BuyPassPoints, Change and WeekMission are '|'-separated integers. An empty cell splits
        // into one empty piece and makes int.Parse throw.
        BuyPassPoints = fields[i++].Split("|"[0]).Select(x => { return int.Parse(x); }).ToArray();
        Para1 = int.Parse(fields[i++]);
        Para2 = int.Parse(fields[i++]);
        Change = fields[i++].Split("|"[0]).Select(x => { return int.Parse(x); }).ToArray();
        WeekMission = fields[i++].Split("|"[0]).Select(x => { return int.Parse(x); }).ToArray();
        SeasonMission = int.Parse(fields[i++]);

        // These sixteen picture names are stored as raw strings, with no parsing or checks.
        TierPointPicOn = fields[i++];
        TierPointPicOff = fields[i++];
        TierPointPicRank = fields[i++];
        FreePassPic = fields[i++];
        PayPassPic = fields[i++];
        PassPrizePic = fields[i++];
        PassBG = fields[i++];
        FreePointGiftPic = fields[i++];
        PayPointGiftPic = fields[i++];
        BPassBG = fields[i++];
        BFlowerP = fields[i++];
        BPrizeP = fields[i++];
        BPointP = fields[i++];
        FUpassP = fields[i++];
        PUpassP = fields[i++];
        GPrizeP = fields[i++];

        // Point through PrizeNums must be integers. PassEnter, the last column read, stays a
        // string.
        Point = int.Parse(fields[i++]);
        PointB = int.Parse(fields[i++]);
        PointsS = int.Parse(fields[i++]);
        Points = int.Parse(fields[i++]);
        PointsB = int.Parse(fields[i++]);
        PointsAB = int.Parse(fields[i++]);
        PassName = int.Parse(fields[i++]);
        PassNameB = int.Parse(fields[i++]);
        PortraitId = int.Parse(fields[i++]);
        PrizeNums = int.Parse(fields[i++]);
        PassEnter = fields[i++];

        return ActivityID;
    }

    /// <summary>
    ///通行证是否开始 
    /// </summary>
    /// <returns></returns>
    public bool IsPassStart()
    {
        return IsStart(StartDate, StartTime);
    }

    /// <summary>
    ///通行证是否正在进行
    /// </summary>
    /// <returns></returns>
    public bool IsPassNow()
    {
        return IsNow(StartDate, StartTime, ContinueTime);
    }

    /// <summary>
    ///通行证是否结束
    /// </summary>
    /// <returns></returns>
    public bool IsPassEnd()
    {
        // Ended means start + ContinueTime is strictly before SystemTime. This is the same moment
        // GetPassTimeRemaining and GetPassEndTime use, and EndDate plays no part in it.
        return IsEnd(StartDate, StartTime, ContinueTime);
    }
    /// <summary>
    ///通行证是否开始兑换 
    /// </summary>
    /// <returns></returns>
    public bool IsPassExchange()
    {
       // True while SystemTime is at or before the EndDate/EndTime moment. It is already true
       // before the pass starts and turns false just after that moment.
       return IsExchange(EndDate, EndTime);
    }
    /// <summary>
    ///通行证是否关闭 
    /// </summary>
    /// <returns></returns>
    public bool IsPassClose()
    {
        return IsClose(CloseDate,CloseTime);
    }

    bool IsStart(int Date, int STime)
    {
        int year = Date / 10000;
        int month = (Date % 10000) / 100;
        int day = (Date % 10000) % 100;
        DateTime dTime = new DateTime(year, month, day, 0, 0, 0);
        // Example: a StartTime of 7200 places the start at 02:00 on StartDate.
        dTime = dTime.AddSeconds(STime);

        if (dTime <= NetWork.Instance.SystemTime)
        {
            return true;
        }

        return false;
    }

    bool IsNow(int Date, int STime, int ETime)
    {
        int year = Date / 10000;
        int month = (Date % 10000) / 100;
        int day = (Date % 10000) % 100;

        DateTime dTime = new DateTime(year, month, day, 0, 0, 0);
        dTime = dTime.AddSeconds(STime);
        DateTime aTime = new DateTime(year, month, day, 0, 0, 0);
        aTime = aTime.AddSeconds(STime + ETime);

        // Both bounds are inclusive. At exactly start + ContinueTime, IsPassNow is true while
        // IsPassEnd, which uses a strict comparison, is still false.
        if (dTime <= NetWork.Instance.SystemTime && aTime >= NetWork.Instance.SystemTime)
        {
            return true;
        }

        return false;
    }

    bool IsEnd(int Date, int STime, int ETime)
    {
        int year = Date / 10000;
        int month = (Date % 10000) / 100;
        int day = (Date % 10000) % 100;
        DateTime dTime = new DateTime(year, month, day, 0, 0, 0);
        dTime = dTime.AddSeconds(STime + ETime);
        if (dTime < NetWork.Instance.SystemTime)
        {
            return true;
        }

        return false;
    }
    
    bool IsExchange(int EDate,int ETime)
    {
        int year = EDate / 10000;
        int month = (EDate % 10000) / 100;
        int day = (EDate % 10000) % 100;
        DateTime dTime = new DateTime(year, month, day, 0, 0, 0);
        dTime = dTime.AddSeconds(ETime);
        if (NetWork.Instance.SystemTime <= dTime)
        {
            return true;
        }
            
        return false;
    }
    bool IsClose(int CDate,int CTime)
    {
        int year = CDate / 10000;
        int month = (CDate % 10000) / 100;
        int day = (CDate % 10000) % 100;
        DateTime dTime = new DateTime(year, month, day, 0, 0, 0);
        dTime = dTime.AddSeconds(CTime);
        // Closed from the close moment on, inclusive of that moment, unlike IsEnd's strict test.
        if (dTime <= NetWork.Instance.SystemTime)
        {
            return true;
        }

        return false;
    }
    /// <summary>
    /// 得到大厅显示的活动时间
    /// </summary>
    /// <returns></returns>
    public long GetPassTimeRemaining()
    {
        int year = StartDate / 10000;
        int month = (StartDate % 10000) / 100;
        int day = (StartDate % 10000) % 100;

        DateTime dTime = new DateTime(year, month, day, 0, 0, 0);
        dTime = dTime.AddSeconds(StartTime + ContinueTime);
        // Positive before start + ContinueTime and negative after. For example, two hours left
        // gives 7200000.
        return (long) (dTime - NetWork.Instance.SystemTime).TotalMilliseconds;
    }

    /// <summary>
    /// Gives the same end moment that IsPassEnd tests, as a DateTime instead of a countdown.
    /// </summary>
    public DateTime GetPassEndTime()
    {
        int year = StartDate / 10000;
        int month = (StartDate % 10000) / 100;
        int day = (StartDate % 10000) % 100;

        DateTime dTime = new DateTime(year, month, day, 0, 0, 0);
        dTime = dTime.AddSeconds(StartTime + ContinueTime);
        return dTime;
    }
}
