/*
 * Maps an integer index id to a list of scene strings read from a tab-separated table; the rows
 * are cached statically and exposed to xLua.
 */
using System;
using System.Collections.Generic;

[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
[XLua.ReflectionUse]
public class SceneIndexMeta : MetaDataBase
{
		public int IndexId;
		public string[] Scene;

		private static Dictionary<int, SceneIndexMeta> s_dict;

		public static void Reload(string path)
		{
				s_dict = LoadTextTable<SceneIndexMeta>(path);
		}

		public static SceneIndexMeta Get(int id)
		{
				SceneIndexMeta ret = null;

				if (s_dict != null) {
						s_dict.TryGetValue (id, out ret);
				}

				return ret;
		}

		public static IEnumerable<SceneIndexMeta> GetAll()
		{
				return s_dict.Values;
		}

		public override int LoadText(string line)
		{
				string[] columns = line.Split('\t');

				int i = 1;
				IndexId = int.Parse(columns [i++]);
				// Kept as strings: "a|b" gives {"a", "b"}, and an empty column gives one empty
				// string rather than an empty array.
				Scene = columns [i++].Split ('|');

				return IndexId;
		}
}
