/*
 * Loads a tab-separated table of three integer columns, keyed by PrizeID, into a static dictionary
 * that Reload replaces and Get and GetAll read.
 */
using XLua;
using System;
using System.Collections.Generic;

public class PassRankMeta : MetaDataBase
{
	public int PrizeID;
	public int By;
	public int IsShow;

	static Dictionary<int, PassRankMeta> s_dict;

	///装载数据
	public static void Reload(string path)
	{
		s_dict = LoadTextTable<PassRankMeta>(path);
	}

	///获得Config
	public static PassRankMeta Get(int id)
	{
		PassRankMeta t = null;
		if (s_dict != null)
			s_dict.TryGetValue(id, out t);
		return t;
	}

	//获得全部数据
	public static IEnumerable<PassRankMeta> GetAll()
	{
		// Throws NullReferenceException if called before Reload, unlike Get, which returns null.
		return s_dict.Values;
	}

	public override int LoadText(string line)
	{
		var fields = line.Split('\t');
		var fieldIndex = 1;
		PrizeID = int.Parse(fields[fieldIndex++]);
		By = int.Parse(fields[fieldIndex++]);
		IsShow = int.Parse(fields[fieldIndex++]);
		return PrizeID;
	}
}
