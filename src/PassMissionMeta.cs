/*
 * Loads a tab-separated pass mission table keyed by MissionID into a static dictionary; apart from
 * MissionID and MaxPoint, every column holds a '|'-separated list.
 */
using XLua;
using System;
using System.Linq;
using System.Collections.Generic;



public class PassMissionMeta : MetaDataBase
{
	public int MissionID;
	public int MaxPoint;
	public int[] Mission;
	public int[] MissionTitleID;
	public int[] MissionNameID;
	public string[] Index;
	public string[] Para1;
	public string[] Para2;
	public int[] Num;
	public int[] Times;
	public int[] Point;
	public string[] GoTo;
	public int[] CompleteNum;
	static Dictionary<int, PassMissionMeta> s_dict;

	///装载数据
	public static void Reload(string path)
	{
		s_dict = LoadTextTable<PassMissionMeta>(path);
	}

	///获得Config
	public static PassMissionMeta Get(int id)
	{
		PassMissionMeta t = null;
		if (s_dict != null)
			s_dict.TryGetValue(id, out t);
		return t;
	}

	//获得全部数据
	public static IEnumerable<PassMissionMeta> GetAll()
	{
		return s_dict.Values;
	}

	public override int LoadText(string line)
	{
		var fields = line.Split('\t');
		var fieldIndex = 1;
		MissionID = int.Parse(fields[fieldIndex++]);
		MaxPoint = int.Parse(fields[fieldIndex++]);
		// Each list column is split on its own with no check that the lengths agree, so code that
		// indexes these arrays side by side cannot assume equal sizes.
		Mission = fields[fieldIndex++].Split('|').Select(x => int.Parse(x)).ToArray();
		MissionTitleID = fields[fieldIndex++].Split('|').Select(x => int.Parse(x)).ToArray();
		MissionNameID = fields[fieldIndex++].Split('|').Select(x => int.Parse(x)).ToArray();
		// Index, Para1, Para2 and GoTo stay as strings, so an empty cell gives [""]. The integer
		// columns throw FormatException on an empty cell.
		Index = fields[fieldIndex++].Split('|').Select(x => x).ToArray();
		Para1 = fields[fieldIndex++].Split('|').Select(x => x).ToArray();
		Para2 = fields[fieldIndex++].Split('|').Select(x => x).ToArray();
		Num = fields[fieldIndex++].Split('|').Select(x => int.Parse(x)).ToArray();
		Times = fields[fieldIndex++].Split('|').Select(x => int.Parse(x)).ToArray();
		Point = fields[fieldIndex++].Split('|').Select(x => int.Parse(x)).ToArray();
		GoTo = fields[fieldIndex++].Split('|').Select(x => x).ToArray();
		CompleteNum = fields[fieldIndex++].Split('|').Select(x => int.Parse(x)).ToArray();

		return MissionID;
	}
}
