/*
 * Parses a shop conversion row of five integer columns and caches the rows in a static dictionary
 * for lookup by integer id.
 */
using System;
using System.Collections.Generic;

[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
[XLua.ReflectionUse]
public class ShopConvertMeta : MetaDataBase
{
		public int GoodsId;
		public int Type;
		public int Num;
		public int Diamonds;
		public int By;

		private static Dictionary<int, ShopConvertMeta> s_dict;

		public static void Reload(string path)
		{
				s_dict = LoadTextTable<ShopConvertMeta>(path);
		}

		public static ShopConvertMeta Get(int id)
		{
				ShopConvertMeta ret = null;

				if (s_dict != null) {
						s_dict.TryGetValue (id, out ret);
				}

				return ret;
		}

		public static IEnumerable<ShopConvertMeta> GetAll()
		{
				return s_dict.Values;
		}

		/// <summary>
		/// Reads columns 1 to 5 in order; a missing column throws an IndexOutOfRangeException and a
		/// non-numeric one throws a FormatException.
		/// </summary>
		public override int LoadText(string line)
		{
				string[] columns = line.Split('\t');

				int i = 1;
				GoodsId = int.Parse (columns[i++]);
				Type = int.Parse (columns[i++]);
				Num = int.Parse (columns[i++]);
				Diamonds = int.Parse (columns[i++]);
				By = int.Parse (columns [i++]);

				return GoodsId;
		}
}
