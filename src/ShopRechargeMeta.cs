/*
 * Parses a recharge offer row with a float price, integer amounts, text columns and several store
 * product id strings, and caches the rows statically for lookup by id.
 */
using System;
using System.Collections.Generic;

[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
[XLua.ReflectionUse]
public class ShopRechargeMeta : MetaDataBase
{
		public int GoodsId;
		public float Price;
		public int Diamonds;
		public int Give;
		public string Ratio;
		public int Tag;
		public string GoogleplayId;
		public string AppStoreId;
		public string UnityId;
		public int By;

		private static Dictionary<int, ShopRechargeMeta> s_dict;

		public static void Reload(string path)
		{
				s_dict = LoadTextTable<ShopRechargeMeta>(path);
		}

		public static ShopRechargeMeta Get(int id)
		{
				ShopRechargeMeta ret = null;

				if (s_dict != null) {
						s_dict.TryGetValue (id, out ret);
				}

				return ret;
		}

		public static IEnumerable<ShopRechargeMeta> GetAll()
		{
				return s_dict.Values;
		}

		public override int LoadText(string line)
		{
				string[] columns = line.Split('\t');

				int i = 1;
				GoodsId = int.Parse (columns[i++]);
				// float.Parse here follows the current thread culture's number format, so the
				// decimal separator in this column must match that culture.
				Price = float.Parse (columns[i++]);
				Diamonds = int.Parse (columns[i++]);
				Give = int.Parse (columns[i++]);
				// Ratio is kept as text and is not parsed as a number.
				Ratio = columns[i++];
				Tag = int.Parse (columns[i++]);
				GoogleplayId = columns[i++];
				AppStoreId = columns [i++];
				UnityId = columns [i++];
				By = int.Parse (columns [i++]);

				return GoodsId;
		}
}
