/*
 * Parses scene text rows of an id, title and content into a static cache, turning escapes in the
 * content into line breaks at load time.
 */
using System;
using System.Collections.Generic;

[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
[XLua.ReflectionUse]
public class TextSceneMeta : MetaDataBase
{
		public int TextId;
		public string Title;
		public string Content;

		private static Dictionary<int, TextSceneMeta> s_dict;

		public static void Reload(string path)
		{
				s_dict = LoadTextTable<TextSceneMeta>(path);
		}

		public static TextSceneMeta Get(int id)
		{
				TextSceneMeta ret = null;

				if (s_dict != null) {
						s_dict.TryGetValue (id, out ret);
				}

				return ret;
		}

		public static IEnumerable<TextSceneMeta> GetAll()
		{
				return s_dict.Values;
		}

		public override int LoadText(string line)
		{
				string[] columns = line.Split('\t');

				int i = 1;
				TextId = int.Parse(columns[i++]);
				Title = columns[i++];
				// Only Content is unescaped: each backslash followed by n becomes a newline, while
				// Title is left as read.
				Content = columns[i++].Replace ("\\n", "\n");

				return TextId;
		}
}
