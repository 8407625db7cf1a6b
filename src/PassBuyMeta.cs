/*
 * Loads a tab-separated purchase table into a static dictionary keyed by BuyID. Get returns null
 * before Reload or for an unknown id, while GetAll needs Reload first.
 */
using XLua;
using System;
using System.Linq;
using System.Collections.Generic;

public class PassBuyMeta : MetaDataBase
{
	public int BuyID;
	public int Type;
	public string[] AppStoreID;
	public string[] GoogleID;
	public int Point;

	static Dictionary<int, PassBuyMeta> s_dict;

	///装载数据
	public static void Reload(string path)
	{
		s_dict = LoadTextTable<PassBuyMeta>(path);
	}

	///获得Config
	public static PassBuyMeta Get(int id)
	{
		PassBuyMeta t = null;
		if (s_dict != null)
			s_dict.TryGetValue(id, out t);
		return t;
	}

	//获得全部数据
	public static IEnumerable<PassBuyMeta> GetAll()
	{
		return s_dict.Values;
	}

	public override int LoadText(string line)
	{
		var fields = line.Split('\t');
		var fieldIndex = 1;
		BuyID = int.Parse(fields[fieldIndex++]);
		Type = int.Parse(fields[fieldIndex++]);
		// Store ids stay as strings, so an empty cell yields a one-element array holding an empty
		// string instead of throwing. Select(x => x) only copies the split result.
		AppStoreID = fields[fieldIndex++].Split('|').Select(x => x).ToArray();
		GoogleID = fields[fieldIndex++].Split('|').Select(x => x).ToArray();
		Point = int.Parse(fields[fieldIndex++]);
		return BuyID;
	}
}
