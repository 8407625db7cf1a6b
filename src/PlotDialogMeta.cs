/*
 * Parses a dialog row whose first two columns are '|'-separated integer lists, caches the rows
 * statically, and exposes the class to xLua through its attributes.
 */
using System;
using System.Linq;
using System.Collections.Generic;

[XLua.ReflectionUse]
[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
public class PlotDialogMeta : MetaDataBase
{
		public int[] DialogIndex;
		public int[] PreDialogIndex;
		public int SpeakerIndex;
		public int Team;
		public string BackGround;

		private static Dictionary<int, PlotDialogMeta> s_dict;

		public static void Reload(string path)
		{
				s_dict = LoadTextTable<PlotDialogMeta>(path);
		}

		public static PlotDialogMeta Get(int id)
		{
				PlotDialogMeta ret = null;

				if (s_dict != null) {
						s_dict.TryGetValue (id, out ret);
				}

				return ret;
		}

		public static IEnumerable<PlotDialogMeta> GetAll()
		{
				return s_dict.Values;
		}

		public override int LoadText(string line)
		{
				string[] columns = line.Split('\t');

				int i = 1;
				// Each list splits on '|' and parses every piece, so "101|102" gives {101, 102};
				// an empty piece makes int.Parse throw a FormatException.
				DialogIndex = columns[i++].Split('|').Select(int.Parse).ToArray();
				PreDialogIndex = columns[i++].Split('|').Select(int.Parse).ToArray();
				SpeakerIndex = int.Parse(columns[i++]);
				Team = int.Parse(columns[i++]);
				BackGround = columns[i++];

				// The row reports the first dialog index as its id, so "101|102" yields 101.
				return DialogIndex[0];
		}
}
