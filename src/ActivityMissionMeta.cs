/*
 * Parses mission-activity rows from a tab-separated table into a static dictionary keyed by
 * ActivityID, and checks them against NetWork.Instance.SystemTime. The start is StartDate plus
 * StartTime seconds. The end check and the countdown use EndDate plus EndTime instead of a
 * duration. Dates are packed as year*10000 + month*100 + day.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 活动任务MetaData
/// </summary>
public class ActivityMissionMeta : MetaDataBase
{
    public int ActivityID; //活动ID
    public int StartDate; //开始日期
    public int StartTime; //开始时间
    public int ContinueTime; // 持续时间
    public string Pic; //活动图片顺序
    public int EndDate; // 结束日期
    public int EndTime; //结束时间
    public string LoginBg; // 登录页面随机背景图
    public string EnterPic; // 大厅进入图
    public int[] MissionId; // 任务

    private static Dictionary<int, ActivityMissionMeta> s_dict = null;

    public static void Reload(string path)
    {
        s_dict = LoadTextTable<ActivityMissionMeta>(path);
    }

    public static ActivityMissionMeta Get(int id)
    {
        ActivityMissionMeta v = null;
        if (s_dict != null)
            s_dict.TryGetValue(id, out v);
        return v;
    }

    public static IEnumerable<ActivityMissionMeta> GetAll()
    {
        return s_dict.Values;
    }

    public override int LoadText(string line)
    {
        string[] fields = line.Split("\t"[0]);
        // Column 0 is skipped. ActivityID comes from column 1 and is also the value LoadText
        // returns.
        int i = 1;
        ActivityID = int.Parse(fields[i++]);
        StartDate = int.Parse(fields[i++]);
        StartTime = int.Parse(fields[i++]);
        ContinueTime = int.Parse(fields[i++]);
        Pic = fields[i++];
        EndDate = int.Parse(fields[i++]);
        EndTime = int.Parse(fields[i++]);
        LoginBg = fields[i++];
        EnterPic = fields[i++];
        // MissionId holds '|'-separated integers, and any empty or non-numeric piece makes
        // int.Parse throw.
        MissionId = fields[i++].Split("|"[0]).Select(x => { return int.Parse(x); }).ToArray();
        return ActivityID;
    }

    public bool IsMissionStart()
    {
        return IsStart(StartDate, StartTime);
    }

    public bool IsMissionEnd()
    {
        return IsEnd(EndDate, EndTime);
    }

    bool IsStart(int SDate, int STime)
    {
        int year = SDate / 10000;
        int month = (SDate % 10000) / 100;
        int day = (SDate % 10000) % 100;
        DateTime dTime = new DateTime(year, month, day, 0, 0, 0);
        dTime = dTime.AddSeconds(STime);

        // Counts as started once the start moment is at or before SystemTime.
        if (dTime <= NetWork.Instance.SystemTime)
        {
            return true;
        }
        return false;
    }

    bool IsEnd(int EDate, int ETime)
    {
        int year = EDate / 10000;
        int month = (EDate % 10000) / 100;
        int day = (EDate % 10000) % 100;
        DateTime dTime = new DateTime(year, month, day, 0, 0, 0);
        dTime = dTime.AddSeconds(ETime);
        // The comparison is strict, so at exactly the end moment the mission does not yet count as
        // ended.
        if (dTime < NetWork.Instance.SystemTime)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 得到大厅显示的活动结束时间
    /// </summary>
    /// <returns></returns>
    public long GetMissionTimeRemaining()
    {
        int year = EndDate / 10000;
        int month = (EndDate % 10000) / 100;
        int day = (EndDate % 10000) % 100;
        DateTime dTime = new DateTime(year, month, day, 0, 0, 0);
        dTime = dTime.AddSeconds(EndTime);
        // Milliseconds until the EndDate/EndTime moment. The value turns negative once that moment
        // has passed.
        return (long)(dTime - NetWork.Instance.SystemTime).TotalMilliseconds;
    }

}
