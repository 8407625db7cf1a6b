/*
 * Caches plot text lines by integer id, read from the id and text columns that follow the skipped
 * first column.
 */
using System;
using System.Collections.Generic;

public class TextPlot : MetaDataBase
{
		public int TextID;
		public string TextContent;
		
		private static Dictionary<int, TextPlot> s_dict;

		public static void Reload(string path)
		{
				s_dict = LoadTextTable<TextPlot>(path);
		}

		public static TextPlot Get(int id)
		{
				TextPlot ret = null;

				if (s_dict != null) {
						s_dict.TryGetValue (id, out ret);
				}

				return ret;
		}

		public static IEnumerable<TextPlot> GetAll()
		{
				return s_dict.Values;
		}

		public override int LoadText(string line)
		{
				string[] columns = line.Split('\t');

				int i = 1;
				TextID = int.Parse(columns [i++]);
				// Stored as read, so any backslash-n sequences stay literal; because the line is
				// split on tabs, the text itself cannot contain a tab.
				TextContent = columns [i++];
			
				return TextID;
		}
}
