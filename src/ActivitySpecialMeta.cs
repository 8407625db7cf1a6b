/*
 * Holds rows of a tab-separated activity table and answers timing questions about each row against
 * NetWork.Instance.SystemTime. LoadText fills one instance from one line. Reload stores the parsed
 * rows in the static s_dict, and Get and GetAll read from it, so Reload must run first. Dates are
 * ints packed as yyyyMMdd, and times are second offsets from that day's midnight. Each check
 * rebuilds a DateTime from these values and compares it with the server time, either for the
 * StartDate window of ContinueTime seconds or for a window of the same length that starts at a
 * given login time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class ActivitySpecialMeta : MetaDataBase
{
    /// <summary>
    /// Type is stored as a raw int, so compare it against
    /// (int)EnumActivitySpecialType.RangeActivity.
    /// </summary>
    public enum EnumActivitySpecialType { RangeActivity = 1003 } // values of Type

    public int ActivityID;
    public int Type;
    public int Group;
    public string[] Para;
    public int[] Prize;
    public int StartDate;
    public int StartTime;
    public int ContinueTime;
    public string Pic;
    public int EndDate;
    public int EndTime;
    public int TotalValue;
    public List<int> LImitFurnitureID;

    public int EmailPre;
    public string EmailPreTitle;
    public string EmailPreContent;
    public string EmailPrePic;

    public int Email;
    public string EmailTitle;
    public string EmailContent;
    public string EmailPic;

    public int EmailEnd;
    public string EmailEndTitle;
    public string EmailEndContent;
    public string EmailEndPic;

    public int Message;
    public string MessageTitle;
    public string MessageContent;

    public string LoginBg;
    public string BtnPic;

    static Dictionary<int, ActivitySpecialMeta> s_dict;

    public static void Reload(string path){s_dict = LoadTextTable<ActivitySpecialMeta>(path);}

    /// <summary>
    /// Returns null rather than throwing when Reload has not run or the id is absent.
    /// </summary>
    public static ActivitySpecialMeta Get(int id){ActivitySpecialMeta d = null;if(s_dict != null)s_dict.TryGetValue(id, out d);return d;}

    public static IEnumerable<ActivitySpecialMeta> GetAll()
    {
        // Unlike Get, this does not check s_dict for null, so calling it before Reload throws
        // NullReferenceException.
        return s_dict.Values;
    }

    public override int LoadText(string line)
    {
        var segs = line.Split('\t');
        // Column 0 is skipped and fields are read by position from column 1, so adding or
        // reordering a table column needs the same change in this sequence.
        int index = 1;
        ActivityID = int.Parse(segs[index++]);
        Type = int.Parse(segs[index++]);
        Group = int.Parse(segs[index++]);
        // Each '|'-separated piece is kept as a string; an empty cell yields an array with one
        // empty string, not an empty array.
        Para = segs[index++].Split('|').Select(x => x).ToArray();
        // Every piece must be an integer: an empty cell splits into one empty string and int.Parse
        // throws FormatException, so a row with no prize still needs a value here, as does the
        // furniture list below.
        Prize = segs[index++].Split('|').Select(x => int.Parse(x)).ToArray();
        StartDate = int.Parse(segs[index++]);
        StartTime = int.Parse(segs[index++]);
        ContinueTime = int.Parse(segs[index++]);
        Pic = segs[index++];
        EndDate = int.Parse(segs[index++]);
        EndTime = int.Parse(segs[index++]);
        TotalValue = int.Parse(segs[index++]);
        LImitFurnitureID = segs[index++].Split('|').Select(x => int.Parse(x)).ToList();

        EmailPre = int.Parse(segs[index++]);
        EmailPreTitle = segs[index++];
        EmailPreContent = segs[index++];
        EmailPrePic = segs[index++];

        Email = int.Parse(segs[index++]);
        EmailTitle = segs[index++];
        EmailContent = segs[index++];
        EmailPic = segs[index++];

        EmailEnd = int.Parse(segs[index++]);
        EmailEndTitle = segs[index++];
        EmailEndContent = segs[index++];
        EmailEndPic = segs[index++];

        Message = int.Parse(segs[index++]);
        MessageTitle = segs[index++];
        MessageContent = segs[index++];

        LoginBg = segs[index++];
        BtnPic = segs[index++];

        return ActivityID;
    }

    // 活动开始了吗？
    public bool IsActivityStart()
    {
        return IsStart(StartDate, StartTime);
    }
    //活动正在进行吗？
    public bool IsActivityNow()
    {
        return IsNow(StartDate, StartTime, ContinueTime);
    }
    // 活动结束了吗？
    public bool IsActivityEnd()
    {
        return IsEnd(StartDate, StartTime, ContinueTime);
    }
    bool IsStart(int Date, int STime)
    {
        // Date / 10000 gives the year, the middle two digits give the month and the last two the
        // day; a zero or invalid month or day makes the DateTime constructor throw
        // ArgumentOutOfRangeException.
        int year = Date / 10000;
        int month = (Date % 10000) / 100;
        int day = (Date % 10000) % 100;

        DateTime dateTime = new DateTime(year, month, day, 0, 0, 0);
        // STime is seconds after midnight, so 3600 means 01:00 of that day.
        dateTime = dateTime.AddSeconds(STime);
        if (dateTime <= NetWork.Instance.SystemTime)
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

        DateTime dateTime = new DateTime(year, month, day, 0, 0, 0);
        dateTime = dateTime.AddSeconds(STime);
        DateTime dateTimeTmp = new DateTime(year, month, day, 0, 0, 0);
        dateTimeTmp = dateTimeTmp.AddSeconds(STime + ETime);
        // Both bounds are inclusive: with StartTime 3600 and ContinueTime 7200, the activity
        // counts as running from 01:00 through exactly 03:00.
        if(dateTime <= NetWork.Instance.SystemTime && dateTimeTmp >= NetWork.Instance.SystemTime)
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

        DateTime dateTime = new DateTime(year, month, day, 0, 0, 0);
        dateTime = dateTime.AddSeconds(STime + ETime);
        // The comparison is strict, so at the exact end instant IsNow is still true and IsEnd is
        // false; the two are never true together.
        if (dateTime < NetWork.Instance.SystemTime)
        {
            return true;
        }
        return false;
    }
    public bool IsActivityNow(DateTime LoginTime)
    {
        DateTime loginTimeTmp = new DateTime();
        loginTimeTmp = LoginTime;
        // Here the window starts at the given LoginTime instead of StartDate and lasts
        // ContinueTime seconds.
        loginTimeTmp = loginTimeTmp.AddSeconds(ContinueTime);

        if (LoginTime <= NetWork.Instance.SystemTime && loginTimeTmp >= NetWork.Instance.SystemTime)
        {
            return true;
        }
        return false;
    }
    public bool IsActivityEnd(DateTime LoginTime)
    {
        DateTime loginTimeTmp = new DateTime();
        loginTimeTmp = LoginTime;
        loginTimeTmp = loginTimeTmp.AddSeconds(ContinueTime);

        if (loginTimeTmp < NetWork.Instance.SystemTime)
        {
            return true;
        }
        return false;
    }
    public bool IsFurnitureShelf()
    {
        return IsShelf(StartDate, StartTime);
    }
    public bool IsFurnitureObtained()
    {
        return IsObtained(EndDate, EndTime);
    }

    bool IsShelf(int dataTime, int continueTime)
    {
        int year = dataTime / 10000;
        int month = (dataTime % 10000) / 100;
        int day = (dataTime % 10000) % 100;

        // 注意，needTime单位位秒，不能加天，需要加秒
        DateTime needTime = new DateTime(year, month, day, 0, 0, 0);
        needTime = needTime.AddSeconds(continueTime);
        // True once StartDate plus StartTime seconds has been reached, inclusive of that instant.
        return DateTime.Compare(needTime, NetWork.Instance.SystemTime) <= 0;
    }

    bool IsObtained(int endDate, int continueTime)
    {
        int year = endDate / 10000;
        int month = (endDate % 10000) / 100;
        int day = (endDate % 10000) % 100;

        // 注意，needTime单位位秒，不能加天，需要加秒
        DateTime needTime = new DateTime(year, month, day, 0, 0, 0);
        needTime = needTime.AddSeconds(continueTime);
        // True until EndDate plus EndTime seconds has passed, inclusive of that instant; the
        // offset is EndTime, not ContinueTime.
        return DateTime.Compare(needTime, NetWork.Instance.SystemTime) >= 0;
    }

    public long GetMissionTimeRemaining(DateTime LoginTime)
    {
        DateTime loginTimeTmp = new DateTime();
        loginTimeTmp = LoginTime;
        loginTimeTmp = loginTimeTmp.AddSeconds(ContinueTime);

        // The result is in milliseconds and goes negative once the window is over; for example,
        // ContinueTime 600 with a login 100 seconds ago gives 500000.
        return (long)((loginTimeTmp - NetWork.Instance.SystemTime).TotalMilliseconds);
    }
    public long GetMissionTimeRemaining()
    {
        int year = EndDate / 10000;
        int month = (EndDate % 10000) / 100;
        int day = (EndDate % 10000) % 100;

        DateTime loginTimeTmp = new DateTime(year, month, day, 0, 0, 0);
        loginTimeTmp = loginTimeTmp.AddSeconds(EndTime);

        // Counts down to EndDate plus EndTime, not to the end of the ContinueTime window.
        return (long)((loginTimeTmp - NetWork.Instance.SystemTime).TotalMilliseconds);
    }

    public DateTime FormatChange(int Time)
    {
        int year = Time / 10000;
        int month = (Time % 10000) / 100;
        int day = (Time % 10000) % 100;
        DateTime loginTimeTmp = new DateTime(year, month, day, 0, 0, 0);
        // StartTime is the offset added whichever packed date is passed in.
        loginTimeTmp = loginTimeTmp.AddSeconds(StartTime);
        return loginTimeTmp;
    }
}
