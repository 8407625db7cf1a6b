/*
 * Maps a MissionID to a Type from a tab-separated table kept in a static dictionary; Get returns
 * null before Reload or for an unknown id.
 */
using UnityEngine;
using System.Collections.Generic;

public class PassMissionTypeMeta : MetaDataBase
{
	public int MissionID;
	public int Type;
	static Dictionary<int, PassMissionTypeMeta> s_dict;

	///装载数据
	public static void Reload(string path)
	{
		s_dict = LoadTextTable<PassMissionTypeMeta>(path);
	}

	///获得Config
	public static PassMissionTypeMeta Get(int id)
	{
		PassMissionTypeMeta t = null;
		if (s_dict != null)
			s_dict.TryGetValue(id, out t);
		return t;
	}

	//获得全部数据
	public static IEnumerable<PassMissionTypeMeta> GetAll()
	{
		return s_dict.Values;
	}

	public override int LoadText(string line)
	{
		var fields = line.Split('\t');
		// Starts at 1, so the first column of each line is skipped and only the next two are read.
		var fieldIndex = 1;
		MissionID = int.Parse(fields[fieldIndex++]);
		Type = int.Parse(fields[fieldIndex++]);
		return MissionID;
	}
}
