/*
 * Holds one row of a tab-separated chapter table and keeps every loaded row in a static
 * dictionary; Reload fills it, and Get and GetAll read it.
 */
using System;
using System.Collections.Generic;

public class PlotChapterMeta : MetaDataBase
{
		public int ChapterId;
		public int Brief;
		public int Prize;

		private static Dictionary<int, PlotChapterMeta> s_dict;

		public static void Reload(string path)
		{
				s_dict = LoadTextTable<PlotChapterMeta>(path);
		}

		public static PlotChapterMeta Get(int id)
		{
				PlotChapterMeta ret = null;

				if (s_dict != null) {
						s_dict.TryGetValue (id, out ret);
				}

				return ret;
		}

		public static IEnumerable<PlotChapterMeta> GetAll()
		{
				return s_dict.Values;
		}

		public override int LoadText(string line)
		{
				string[] columns = line.Split('\t');

				// Column 0 is skipped and parsing starts at column 1, so the three integers sit in
				// columns 1 to 3.
				int i = 1;
				ChapterId = int.Parse(columns[i++]);
				Brief = int.Parse(columns[i++]);
				Prize = int.Parse(columns[i++]);

				return ChapterId;
		}
}
