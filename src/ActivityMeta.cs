/*
 * Holds activity rows parsed from a tab-separated table into a static dictionary filled from
 * LoadText's returned ID. It tells whether an activity has started, is running or has ended,
 * measured against NetWork.Instance.SystemTime. Each check rebuilds the start moment from
 * StartDate, packed as year*10000 + month*100 + day, plus StartTime seconds after that midnight.
 * The end moment adds ContinueTime seconds more. A packed value that is not a real calendar day
 * makes the DateTime constructor throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// 活动MetaData
/// </summary>
public class ActivityMeta : MetaDataBase
{
    public int ID;
    public int ActivityID; //活动序号
    public int Type; //活动类型
    public string[] Para; //活动参数
    public int[] Prize; //活动奖励
    public int StartDate; //开始日期
    public int StartTime; //开始时间
    public int ContinueTime; //持续时间
    public string[] Pic; //图片

    private static Dictionary<int, ActivityMeta> s_dict = null;

    public static void Reload(string path)
    {
        s_dict = LoadTextTable<ActivityMeta>(path);
    }

    public static ActivityMeta Get(int id)
    {
        ActivityMeta v = null;
        if (s_dict != null)
            s_dict.TryGetValue(id, out v);
        return v;
    }

    public static IEnumerable<ActivityMeta> GetAll()
    {
        // Throws NullReferenceException if Reload has not run yet.
        return s_dict.Values;
    }

    public override int LoadText(string line)
    {
        string[] fields = line.Split("\t"[0]);
        // Parsing starts at column 0 here, so ID is the first column, while the other tables in
        // this set skip column 0.
        int i = 0;
        ID = int.Parse(fields[i++]);
        ActivityID = int.Parse(fields[i++]);
        Type = int.Parse(fields[i++]);
        // Para and Pic are '|'-separated strings copied as they are. Prize runs int.Parse on each
        // piece, so an empty cell, which splits into one empty piece, throws FormatException.
        Para = fields[i++].Split("|"[0])
            .Select(x => { return x; })
            .ToArray();
        Prize = fields[i++].Split("|"[0])
            .Select(int.Parse)
            .ToArray();
        StartDate = int.Parse(fields[i++]);
        StartTime = int.Parse(fields[i++]);
        ContinueTime = int.Parse(fields[i++]);
        Pic = fields[i++].Split("|"[0])
            .Select(x => { return x; })
            .ToArray();
        return ID;
    }

    public bool IsActivityStart()
    {
        return IsStart(StartDate, StartTime);
    }

    public bool IsActivityNow()
    {
        return IsNow(StartDate, StartTime, ContinueTime);
    }

    public bool IsActivityEnd()
    {
        return IsEnd(StartDate, StartTime, ContinueTime);
    }

    bool IsStart(int Date, int STime)
    {
        int year = Date / 10000;
        int month = (Date % 10000) / 100;
        int day = (Date % 10000) % 100;
        DateTime dTime = new DateTime(year, month, day, 0, 0, 0);
        // Example: a StartTime of 3600 puts the start at 01:00 on StartDate. The start counts as
        // reached when it equals SystemTime.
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

        // Both bounds are inclusive. At exactly start + ContinueTime, IsNow is still true and
        // IsEnd, which uses a strict comparison, is still false.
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
    /// <summary>
    /// 得到大厅显示的活动开始时间
    /// </summary>
    /// <returns></returns>
    public long GetStartTimeRemaining()
    {
        int year = StartDate / 10000;
        int month = (StartDate % 10000) / 100;
        int day = (StartDate % 10000) % 100;
        DateTime dTime = new DateTime(year, month, day, 0, 0, 0);
        dTime = dTime.AddSeconds(StartTime);
        // Positive while the start lies ahead and negative once it has passed. For example, a
        // start 90 seconds away gives 90000.
        return (long)(dTime - NetWork.Instance.SystemTime).TotalMilliseconds;
    }

    /// <summary>
    /// 得到大厅显示的活动结束时间
    /// </summary>
    /// <returns></returns>
    public long GetMissionTimeRemaining()
    {
        int year = StartDate / 10000;
        int month = (StartDate % 10000) / 100;
        int day = (StartDate % 10000) % 100;

        DateTime dTime = new DateTime(year, month, day, 0, 0, 0);
        // Counts down to start + ContinueTime, the same moment IsEnd and IsNow test.
        dTime = dTime.AddSeconds(StartTime + ContinueTime);
        return (long)(dTime - NetWork.Instance.SystemTime).TotalMilliseconds;
    }

}
