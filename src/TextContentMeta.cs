/*
 * Caches text strings by integer id from a tab-separated table; GetText is the read path that
 * turns stored escape sequences into line breaks.
 */
using System;
using System.Collections.Generic;

[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
[XLua.ReflectionUse]
public class TextContentMeta : MetaDataBase
{
		public int TextId;
		public string TextContent;

		private static Dictionary<int, TextContentMeta> s_dict;

		public static void Reload(string path)
		{
				s_dict = LoadTextTable<TextContentMeta>(path);
		}

		public static TextContentMeta Get(int id)
		{
				TextContentMeta ret = null;

				if (s_dict != null) {
						s_dict.TryGetValue (id, out ret);
				}

				return ret;
		}

		public static IEnumerable<TextContentMeta> GetAll()
		{
				return s_dict.Values;
		}

		public override int LoadText(string line)
		{
				string[] columns = line.Split('\t');

				int i = 1;
				TextId = int.Parse(columns[i++]);
				TextContent = columns[i++];

				return TextId;
		}

		/// <summary>
		/// Returns string.Empty when the id is missing or Reload has not run; otherwise it turns
		/// each two-character sequence backslash-n into a real newline, on every call.
		/// </summary>
		public static string GetText(int id)
		{
				TextContentMeta meta = Get (id);
				return meta != null ? meta.TextContent.Replace ("\\n", "\n") : string.Empty;
		}
}
