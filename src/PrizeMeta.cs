/*
 * Parses a prize row of twelve columns: five single integers, then five '|'-separated integer
 * lists, then two more integers. The rows are cached in a static dictionary read by Get and
 * GetAll.
 */
using System;
using System.Linq;
using System.Collections.Generic;

[XLua.ReflectionUse]
[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
public class PrizeMeta : MetaDataBase
{
		public int PrizeId;
		public int Diamond;
		public int Coin;
		public int Power;
		public int Medal;
		public int[] Furniture;
		public int[] FurNums;
		public int[] FrameID;
		public int[] FlowerID;
		public int[] FlowerNums;
		public int Point;
		public int Clover;
				
		private static Dictionary<int, PrizeMeta> s_dict;

		public static void Reload(string path)
		{
				s_dict = LoadTextTable<PrizeMeta>(path);
		}

		public static PrizeMeta Get(int id)
		{
				PrizeMeta ret = null;

				if (s_dict != null) {
						s_dict.TryGetValue (id, out ret);
				}

				return ret;
		}

		public static IEnumerable<PrizeMeta> GetAll()
		{
				return s_dict.Values;
		}

		public override int LoadText(string line)
		{
				string[] columns = line.Split('\t');

				int i = 1;
				PrizeId = int.Parse (columns[i++]);
				Diamond = int.Parse(columns [i++]);
				Coin = int.Parse (columns[i++]);
				Power = int.Parse (columns[i++]);
				Medal = int.Parse(columns[i++]);
				// Each list column parses on its own, for example "5|9" gives {5, 9}; an empty
				// column throws a FormatException, so a row with no items still needs a number
				// there.
				Furniture = columns [i++].Split ('|').Select(x=>int.Parse(x)).ToArray ();
				FurNums = columns [i++].Split ('|').Select(x=>int.Parse(x)).ToArray ();
				FrameID = columns [i++].Split ('|').Select(x=>int.Parse(x)).ToArray ();
				FlowerID = columns [i++].Split ('|').Select(x=>int.Parse(x)).ToArray ();
				FlowerNums = columns [i++].Split ('|').Select(x=>int.Parse(x)).ToArray ();
				// Point and Clover follow the five list columns, at columns 11 and 12.
				Point = int.Parse(columns [i++]);
				Clover = int.Parse (columns [i++]);
			
				return PrizeId;
		}
}
