/*
 * Loads a tab-separated shop table keyed by ShopID into a static dictionary; each line's first
 * column is skipped and the next four are parsed as integers.
 */
using System.Collections.Generic;

public class PassShopMeta : MetaDataBase
{
	public int ShopID;
	public int PrizeID;
	public int Clover;
	public int Times;
	static Dictionary<int, PassShopMeta> s_dict;

	///装载数据
	public static void Reload(string path)
	{
		s_dict = LoadTextTable<PassShopMeta>(path);
	}

	///获得Config
	public static PassShopMeta Get(int id)
	{
		PassShopMeta t = null;
		if (s_dict != null)
			s_dict.TryGetValue(id, out t);
		return t;
	}
	//获得全部数据
	public static IEnumerable<PassShopMeta> GetAll()
	{
		// Requires Reload first, since s_dict is dereferenced without a null check.
		return s_dict.Values;
	}
	public override int LoadText(string line)
	{
		var fields = line.Split('\t');
		var fieldIndex = 1;
		ShopID = int.Parse(fields[fieldIndex++]);
		PrizeID = int.Parse(fields[fieldIndex++]);
		Clover = int.Parse(fields[fieldIndex++]);
		Times = int.Parse(fields[fieldIndex++]);
		return ShopID;
	}
}
