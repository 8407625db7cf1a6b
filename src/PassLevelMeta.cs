/*
 * Loads a tab-separated level table keyed by LevelID and maps a point total to a level number,
 * capped at the limitLevel taken from ActivityPassMeta.
 */
using XLua;
using System;
using System.Linq;
using System.Collections.Generic;

public class PassLevelMeta : MetaDataBase
{
	public int LevelID;
	public int Point;
	public int FreePassPrize;
	public int FAni;
	public int HighPassPrize;
	public int[] PAni;
	public int IfPreview;

	static Dictionary<int, PassLevelMeta> s_dict;

	///装载数据
	public static void Reload(string path)
	{
		s_dict = LoadTextTable<PassLevelMeta>(path);
	}

	///获得Config
	public static PassLevelMeta Get(int id)
	{
		PassLevelMeta t = null;
		if (s_dict != null)
			s_dict.TryGetValue(id, out t);
		return t;
	}

	//获得全部数据
	public static IEnumerable<PassLevelMeta> GetAll()
	{
		return s_dict.Values;
	}

	public static int GetLv(int Point)
	{
		int A = 1;
		// LevelIDs put a leading 1 before a three-digit level: limitLevel 50 becomes "1050", so s
		// is the id of the capped level and s % 1000 recovers 50. If that key is absent, s_dict[s]
		// throws KeyNotFoundException.
		int s = int.Parse($"1" + ActivityPassMeta.Get(1).limitLevel.ToString().PadLeft(3,'0'));
		if (Point >= s_dict[s].Point)
			return s_dict[s].LevelID % 1000;
		else
		{
			// The first entry in dictionary enumeration order whose Point exceeds the given total
			// decides the result. If that entry is 1003 needing 200 points, a total of 150 gives
			// (1003-1) % 1000 = 2. If no entry exceeds the total, 1 is returned.
			foreach(var i in s_dict.Values)
			{
				if (Point < i.Point)
					return (i.LevelID-1) % 1000;
			}
		}
		return A;
		
	}

	public override int LoadText(string line)
	{
		var fields = line.Split('\t');
		var fieldIndex = 1;
		LevelID = int.Parse(fields[fieldIndex++]);
		Point = int.Parse(fields[fieldIndex++]);
		FreePassPrize = int.Parse(fields[fieldIndex++]);
		FAni = int.Parse(fields[fieldIndex++]);
		HighPassPrize = int.Parse(fields[fieldIndex++]);
		PAni = fields[fieldIndex++].Split('|').Select(x => int.Parse(x)).ToArray();
		IfPreview = int.Parse(fields[fieldIndex++]);
		return LevelID;
	}
}
