/*
 * Parses a FAQ row of an id, a second integer, a title, content and one more integer, and caches
 * the rows statically for lookup by id.
 */
using System;
using System.Collections.Generic;

[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
[XLua.ReflectionUse]
public class TextFaqMeta : MetaDataBase
{
		public int TextId;
		public int PreId;
		public string Title;
		public string Content;
		public int By;

		private static Dictionary<int, TextFaqMeta> s_dict;

		public static void Reload(string path)
		{
				s_dict = LoadTextTable<TextFaqMeta>(path);
		}

		public static TextFaqMeta Get(int id)
		{
				TextFaqMeta ret = null;

				if (s_dict != null) {
						s_dict.TryGetValue (id, out ret);
				}

				return ret;
		}

		public static IEnumerable<TextFaqMeta> GetAll()
		{
				return s_dict.Values;
		}

		public override int LoadText(string line)
		{
				string[] columns = line.Split('\t');

				int i = 1;
				TextId = int.Parse(columns[i++]);
				PreId = int.Parse(columns[i++]);
				// Title and Content stay raw; unlike TextSceneMeta, no backslash-n replacement is
				// done here.
				Title = columns[i++];
				Content = columns[i++];
				By = int.Parse (columns [i++]);

				return TextId;
		}
}
