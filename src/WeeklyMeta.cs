/*
 * Parses a tab-separated row describing a timed weekly event with five reward tiers. It answers
 * whether the event has started, is running or has ended by comparing against
 * NetWork.Instance.SystemTime. StartDay packs a calendar date as year times 10000 plus month times
 * 100 plus day; StartTime is a seconds offset from that day's midnight, and ContinuedTime is the
 * duration in seconds. Reload must run before Get can return rows or GetAll can be called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class WeeklyMeta : MetaDataBase
{
    public int WeekID = 0;
    public int StartDay = 0;
    public long StartTime = 0;
    public long ContinuedTime = 0;
    public int FirstLevelID = 0;
    public int FirstLevelCurrency = 0;
    public int[] FirstLevelReward;

    public int SecondLevelID = 0;
    public int SecondLevelCurrency = 0;
    public int[] SecondLevelReward;

    public int ThreeLevelID = 0;
    public int ThreeLevelCurrency = 0;
    public int[] ThreeLevelReward;

    public int FourLevelID = 0;
    public int FourLevelCurrency = 0;
    public int[] FourLevelReward;

    public int FiveLevelID = 0;
    public int FiveLevelCurrency = 0;
    public int[] FiveLevelReward;
    static Dictionary<int, WeeklyMeta> s_dict;

    public static void Reload(string path)
    {
        s_dict = LoadTextTable<WeeklyMeta>(path);
    }

    public static WeeklyMeta Get(int id)
    {
        WeeklyMeta item = null;

        if (s_dict != null)
        {
            s_dict.TryGetValue(id, out item);
        }

        return item;
    }

    public static IEnumerable<WeeklyMeta> GetAll()
    {
        return s_dict.Values;
    }

    public override int LoadText(string line)
    {
        // Splits on tabs only, so empty fields stay in place and then fail int.Parse; index 0 is
        // skipped.
        var parts = line.Split(new[] { '\t' });
        int i = 1;
        WeekID = int.Parse(parts[i++]);
        StartDay = int.Parse(parts[i++]);
        StartTime = long.Parse(parts[i++]);
        ContinuedTime = long.Parse(parts[i++]);

        // Each of the five tiers reads three fields in order: level id, currency amount and a
        // '|'-separated reward id list.
        FirstLevelID = int.Parse(parts[i++]);
        FirstLevelCurrency = int.Parse(parts[i++]);
        FirstLevelReward = parts[i++].Split('|').Select(int.Parse).ToArray();

        SecondLevelID = int.Parse(parts[i++]);
        SecondLevelCurrency = int.Parse(parts[i++]);
        SecondLevelReward = parts[i++].Split('|').Select(int.Parse).ToArray();

        ThreeLevelID = int.Parse(parts[i++]);
        ThreeLevelCurrency = int.Parse(parts[i++]);
        ThreeLevelReward = parts[i++].Split('|').Select(int.Parse).ToArray();

        FourLevelID = int.Parse(parts[i++]);
        FourLevelCurrency = int.Parse(parts[i++]);
        FourLevelReward = parts[i++].Split('|').Select(int.Parse).ToArray();

        FiveLevelID = int.Parse(parts[i++]);
        FiveLevelCurrency = int.Parse(parts[i++]);
        FiveLevelReward = parts[i++].Split('|').Select(int.Parse).ToArray();

        return WeekID;
    }

    public bool IsWeeklyStart()
    {
        return IsStart(StartDay, StartTime);
    }

    public bool IsWeeklyNow()
    {
        return IsNow(StartDay, StartTime, ContinuedTime);
    }

    public bool IsWeeklyEnd()
    {
        return IsEnd(StartDay, StartTime, ContinuedTime);
    }

    /// <summary>
    /// Takes the year from the leading digits, the month from the middle two and the day from the
    /// last two; a month or day out of range makes the DateTime constructor throw.
    /// </summary>
    bool IsStart(int Date, long STime)
    {
        int year = Date / 10000;
        int month = (Date % 10000) / 100;
        int day = (Date % 10000) % 100;
        DateTime theDate = new DateTime(year, month, day, 0, 0, 0);
        theDate = theDate.AddSeconds(STime);
        // Inclusive, so this is already true at the exact start moment.
        if (theDate <= NetWork.Instance.SystemTime)
        {
            return true;
        }
        return false;
    }

    bool IsNow(int Date, long STime, long ETime)
    {
        int year = Date / 10000;
        int month = (Date % 10000) / 100;
        int day = (Date % 10000) % 100;
        DateTime theDate = new DateTime(year, month, day, 0, 0, 0);
        theDate = theDate.AddSeconds(STime);
        DateTime theDate2 = new DateTime(year, month, day, 0, 0, 0);
        theDate2 = theDate2.AddSeconds(STime + ETime);
        // Both bounds are inclusive, so at exactly start plus duration this is still true while
        // IsEnd is false.
        if (theDate <= NetWork.Instance.SystemTime && theDate2 >= NetWork.Instance.SystemTime)
            return true;

        return false;
    }

    bool IsEnd(int Date, long STime, long ETime)
    {
        int year = Date / 10000;
        int month = (Date % 10000) / 100;
        int day = (Date % 10000) % 100;
        DateTime theDate = new DateTime(year, month, day, 0, 0, 0);
        theDate = theDate.AddSeconds(STime + ETime);

        //计算是否过期
        if (theDate < NetWork.Instance.SystemTime)
            return true;
        return false;
    }

    public long GetMissionTimeRemaining()
    {
        int year = StartDay / 10000;
        int month = (StartDay % 10000) / 100;
        int day = (StartDay % 10000) % 100;
        DateTime theDate = new DateTime(year, month, day, 0, 0, 0);
        theDate = theDate.AddSeconds(StartTime + ContinuedTime);
        TimeSpan times = theDate - NetWork.Instance.SystemTime;
        // Milliseconds until the end, turning negative once the event is over; an end one minute
        // ahead gives 60000.
        return (long)times.TotalMilliseconds;
    }

    public bool LastMonthWeekly()
    {
        int year = StartDay / 10000;
        int month = (StartDay % 10000) / 100;
        int day = (StartDay % 10000) % 100;
        DateTime theDate = new DateTime(year, month, day, 0, 0, 0);
        // 30 * 24 * 3600 is 2,592,000 seconds, thirty days after the start moment. The method
        // returns true while the system time has not passed that point, including before the
        // start.
        theDate = theDate.AddSeconds(StartTime + 30 * 24 * 3600);

        return DateTime.Compare(theDate, NetWork.Instance.SystemTime) >= 0;
    }
}
