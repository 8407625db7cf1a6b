/*
 * Parses rows of a tab-separated mission table into instances and keeps them in a static
 * dictionary. Reload replaces that dictionary, and Get and GetAll read it. LoadText, the
 * MetaDataBase override, turns one line into the fields below, including '|'-separated lists and
 * ':'-separated groups. Each instance also answers timing questions for two windows, the mission
 * and the vote. For each, it builds a UTC DateTime from a packed date plus second offsets and
 * compares it with NetWork.Instance.SystemTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XLua;

[Hotfix (HotfixFlag.Stateless)]
[ReflectionUse]
public class MissionMeta : MetaDataBase
{
	public int MissionId;
	public int[] Scene;
	public int Type;
	public int[] Limit;
	public string Back;
	public int info;
	public int Place;

	public int MissionStartDate;//任务开启日期
	public int MissionStartTime;//任务开启时间
	public int MissionEndTime;//任务结束时间

	public int VoteStartDate;//投票开启日期
	public int VoteStartTime;//投票开启时间
	public int VoteEndTime;//投票结束时间

	public int Power;
	public int Prize;
	public int Prize1;
	public int[] Prize2;
	public int[] Num6;

	public int Prize3;
	public int[] Prize4;
	public int[] Num7;

	public int ConditionNum1;
	public int[] ConditionId1;
	public int[] ItemTextId1;
	public int[][] TypeIconId1;

	public int ConditionNum2;
	public int[] ConditionId2;
	public int[] ItemTextId2;
	public int[][] TypeIconId2;

	public int ConditionNum3;
	public int[] ConditionId3;
	public int[] ItemTextId3;
	public int[][] TypeIconId3;

	/// <summary>
	/// Every DateTime built from the table uses UTC. DateTime comparison ignores Kind, so the
	/// checks below assume NetWork.Instance.SystemTime is on the same UTC clock.
	/// </summary>
	DateTimeKind zone = DateTimeKind.Utc;

	public int By;

	/// <summary>
	/// Shared by all instances; it is null until Reload runs, and each Reload swaps in a whole new
	/// dictionary.
	/// </summary>
	static Dictionary<int, MissionMeta> s_dict;

	///装载数据
	public static void Reload(string path)
	{
		s_dict = LoadTextTable<MissionMeta>(path);
	}

	///获得Config
	public static MissionMeta Get(int id)
	{//使用时先Reload
		MissionMeta t = null;
		// Before Reload, or for an unknown id, t stays null, so the caller gets null rather than
		// an exception.
		if (s_dict != null)
			s_dict.TryGetValue(id, out t);
		return t;
	}
	
	///获取全部数据
	public static IEnumerable<MissionMeta> GetAll()
	{
		// Unlike Get, this dereferences s_dict directly, so calling it before Reload throws
		// NullReferenceException.
		return s_dict.Values;
	}

	///表数据解析
	public override int LoadText(string line)
	{
		var fields = line.Split('\t');
		// Column 0 is skipped and parsing starts at column 1. Columns are consumed strictly in the
		// order below, so a new column needs its read inserted at the matching position.
		var fieldIndex = 1;
		//如果是主键，这里必须是整形且返回
		MissionId = int.Parse(fields[fieldIndex++]);
		// A '|'-separated integer list; an empty cell splits into one empty string, which
		// int.Parse rejects with FormatException.
		Scene = fields[fieldIndex++].Split('|').Select(int.Parse).ToArray();
		Type = int.Parse(fields[fieldIndex++]);
		Limit = fields[fieldIndex++].Split ('|').Select (int.Parse).ToArray();
		Back = fields [fieldIndex++];
		info = int.Parse (fields [fieldIndex++]);
		Place = int.Parse (fields [fieldIndex++]);
		MissionStartDate = int.Parse (fields [fieldIndex++]);
		MissionStartTime = int.Parse (fields [fieldIndex++]);
		MissionEndTime = int.Parse (fields [fieldIndex++]);

		VoteStartDate = int.Parse (fields [fieldIndex++]);
		VoteStartTime = int.Parse (fields [fieldIndex++]);
		VoteEndTime = int.Parse (fields [fieldIndex++]);

		Power = int.Parse (fields [fieldIndex++]);
		Prize = int.Parse (fields [fieldIndex++]);
		Prize1 = int.Parse (fields [fieldIndex++]);
		Prize2 = fields[fieldIndex++].Split('|').Select(int.Parse).ToArray();
		Num6 = fields[fieldIndex++].Split('|').Select(int.Parse).ToArray();
		Prize3 = int.Parse (fields [fieldIndex++]);
		Prize4 = fields[fieldIndex++].Split('|').Select(int.Parse).ToArray();
		Num7 = fields[fieldIndex++].Split('|').Select(int.Parse).ToArray();

        ConditionNum1 = int.Parse(fields[fieldIndex++]);
        ConditionId1 = fields[fieldIndex++].Split('|').Select(int.Parse).ToArray();
        ItemTextId1 = fields[fieldIndex++].Split('|').Select(int.Parse).ToArray();
        // Groups are separated by '|' and numbers within a group by ':', so "1:2|3" becomes
        // [[1,2],[3]]. The second and third condition blocks below are parsed the same way.
        var arrr1 = fields[fieldIndex++].Split('|');
        TypeIconId1 = new int[arrr1.Length][];
        for (var i = 0; i < arrr1.Length; ++i)
        {
            TypeIconId1[i] = arrr1[i].Split(':').Select(int.Parse).ToArray();
        }

        ConditionNum2 = int.Parse(fields[fieldIndex++]);
        ConditionId2 = fields[fieldIndex++].Split('|').Select(int.Parse).ToArray();
        ItemTextId2 = fields[fieldIndex++].Split('|').Select(int.Parse).ToArray();
        var arrr2 = fields[fieldIndex++].Split('|');
        TypeIconId2 = new int[arrr2.Length][];
        for (var i = 0; i < arrr2.Length; ++i)
        {
            TypeIconId2[i] = arrr2[i].Split(':').Select(int.Parse).ToArray();
        }

        ConditionNum3 = int.Parse(fields[fieldIndex++]);
        ConditionId3 = fields[fieldIndex++].Split('|').Select(int.Parse).ToArray();
        ItemTextId3 = fields[fieldIndex++].Split('|').Select(int.Parse).ToArray();
        var arrr3 = fields[fieldIndex++].Split('|');
        TypeIconId3 = new int[arrr3.Length][];
        for (var i = 0; i < arrr3.Length; ++i)
        {
            TypeIconId3[i] = arrr3[i].Split(':').Select(int.Parse).ToArray();
        }

        By = int.Parse(fields[fieldIndex++]);

		return MissionId;
	}

    /// <summary>
    /// 判定任务开启
    /// </summary>
    public bool IsMissionStart()
	{
		return IsStart (MissionStartDate, MissionStartTime);
	}
	/// <summary>
	/// 判定任务正在
	/// </summary>
	public bool IsMissionNow()
	{
		return IsNow (MissionStartDate, MissionStartTime, MissionEndTime);
	}
	/// <summary>
	/// 判定任务结束
	/// </summary>
	public bool IsMissionEnd()
	{
		return IsEnd (MissionStartDate, MissionStartTime, MissionEndTime);
	}


	/// <summary>
	/// 判定投票开启
	/// </summary>
	public bool IsVoteStart()
	{
		return IsStart (VoteStartDate, VoteStartTime);
	}
	/// <summary>
	/// 判定投票正在
	/// </summary>
	public bool IsVoteNow()
	{
		return IsNow (VoteStartDate, VoteStartTime, VoteEndTime);
	}
	/// <summary>
	/// 判定投票结束
	/// </summary>
	public bool IsVoteEnd()
	{
		return IsEnd (VoteStartDate, VoteStartTime, VoteEndTime);
	}

	//判断任务开始
	bool IsStart(int Date , int STime)
	{
		// Date is packed as year*10000 + month*100 + day, and these divisions pull the three parts
		// back out. A zero Date, or an out-of-range month or day, makes the DateTime constructor
		// throw ArgumentOutOfRangeException.
		int year = Date / 10000;
		int month = (Date % 10000) / 100;
		int day = Date % 100;
		DateTime starttime = new DateTime (year, month, day, 0, 0, 0, zone);
		// STime is a count of seconds after midnight UTC on that day; values past 86400 roll into
		// later days.
		starttime = starttime.AddSeconds (STime);
		if (starttime <= NetWork.Instance.SystemTime) {
			return true;
		} else {
			return false;
		}

	}

	//判断任务正在
	bool IsNow(int Date , int STime , int ETime)
	{
		int year = Date / 10000;
		int month = (Date % 10000) / 100;
		int day =Date % 100;
		DateTime starttime = new DateTime (year, month, day, 0, 0, 0, zone);
		starttime = starttime.AddSeconds (STime);
		DateTime endtime = new DateTime (year, month, day, 0, 0, 0, zone);
		// ETime is a duration added on top of STime, not a clock time: STime 3600 and ETime 7200
		// give a window from 01:00 to 03:00 UTC.
		endtime = endtime.AddSeconds (STime + ETime);
		// Both ends are inclusive, so at the exact end instant IsNow is true while IsEnd is still
		// false.
		if (starttime <= NetWork.Instance.SystemTime && endtime >= NetWork.Instance.SystemTime) {
			return true;
		} else {
			return false;
		}

	}
	//任务结束
	bool IsEnd(int Date , int STime , int ETime)
	{
		int year = Date / 10000;
		int month = (Date % 10000) / 100;
		int day =Date % 100;
		DateTime endtime = new DateTime (year, month, day, 0, 0, 0, zone);
		endtime = endtime.AddSeconds (STime + ETime);
		// This comparison is strict, so IsEnd turns true only once the inclusive window of IsNow
		// has passed.
		if (endtime < NetWork.Instance.SystemTime) {
			return true;
		} else {
			return false;
		}
	}

	public long GetStartTimeRemaining()
	{
		int Year = MissionStartDate / 10000;
		int Month = (MissionStartDate % 10000) / 100;
		int Day = MissionStartDate % 100;
		DateTime MissionTime = new DateTime (Year, Month, Day, 0,0,0, zone);
		MissionTime = MissionTime.AddSeconds (MissionStartTime);
		// The result is in milliseconds: positive before the mission starts and negative once it
		// has. A start 90 seconds ahead gives 90000.
		TimeSpan t = MissionTime - NetWork.Instance.SystemTime;
		return (long)t.TotalMilliseconds;
	}

	public long GetMissionTimeRemaining()
	{
		int Year = MissionStartDate / 10000;
		int Month = (MissionStartDate % 10000) / 100;
		int Day = MissionStartDate % 100;
		DateTime MissionTime = new DateTime (Year, Month, Day, 0,0,0, zone);
		// Measures to the end of the mission window (start plus duration), so the value goes
		// negative after the mission ends.
		MissionTime = MissionTime.AddSeconds (MissionStartTime + MissionEndTime);
		TimeSpan t = MissionTime - NetWork.Instance.SystemTime;
		return (long)t.TotalMilliseconds;
	}

	public long GetVoteTimeRemaining()
	{
		// After voting ends this returns 0 instead of a negative count. Before voting starts it
		// still counts down to the end of the window, not to its start.
		if (IsVoteEnd () == false) {
			int Year = VoteStartDate / 10000;
			int Month = (VoteStartDate % 10000) / 100;
			int Day = VoteStartDate % 100;
			DateTime MissionTime = new DateTime (Year, Month, Day, 0, 0, 0, zone);
			MissionTime = MissionTime.AddSeconds (VoteStartTime + VoteEndTime);
			TimeSpan t = MissionTime - NetWork.Instance.SystemTime;
			return (long)t.TotalMilliseconds;
		} else {
			return 0;
		}
	}
}
