/*
 * Loads a tab-separated mission series table into a static dictionary keyed by series id; Reload,
 * Get and GetAll work as in the other meta tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XLua;

[ReflectionUse]
[Hotfix (HotfixFlag.Stateless)]
public class MissionSeriesMeta : MetaDataBase
{
	public int SeriesId;

	public int Prize;
	public int[] Prize1;
	public int[] MissionIds;

	static Dictionary<int, MissionSeriesMeta> s_dict;

	///装载数据
	public static void Reload (string path)
	{
		s_dict = LoadTextTable<MissionSeriesMeta> (path);
	}
	
	///获得Config
	public static MissionSeriesMeta Get (int id)
	{//使用时先Reload
		MissionSeriesMeta t = null;
		if (s_dict != null)
			s_dict.TryGetValue (id, out t);
		return t;
	}

	///获取全部数据
	public static IEnumerable<MissionSeriesMeta> GetAll ()
	{
		return s_dict.Values;
	}

	///表数据解析
	public override int LoadText (string line)
	{
		var fields = line.Split ('\t');
		var fieldIndex = 1;
		//如果是主键，这里必须是整形且返回
		SeriesId = int.Parse (fields [fieldIndex++]);
		Prize = int.Parse(fields[fieldIndex++]);
		Prize1 = fields[fieldIndex++].Split('|').Select(int.Parse).ToArray();
		// Prize1 and MissionIds are '|'-separated integer lists, and an empty cell throws
		// FormatException. Column 0 is skipped because fieldIndex starts at 1.
		MissionIds = fields[fieldIndex++].Split('|').Select(int.Parse).ToArray();
		return SeriesId;
	}
}
