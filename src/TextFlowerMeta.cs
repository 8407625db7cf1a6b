/*
 * Parses a row of an integer id followed by three text columns and caches the rows in a static
 * dictionary for Get and GetAll.
 */
using System;
using System.Collections.Generic;


public class TextFlowerMeta : MetaDataBase
{
		public int TextID;
		public string Message;
		public string Brief;
		public string Goto;
		
		private static Dictionary<int, TextFlowerMeta> s_dict;

		public static void Reload(string path)
		{
				s_dict = LoadTextTable<TextFlowerMeta>(path);
		}

		public static TextFlowerMeta Get(int id)
		{
				TextFlowerMeta ret = null;

				if (s_dict != null) {
						s_dict.TryGetValue (id, out ret);
				}

				return ret;
		}

		public static IEnumerable<TextFlowerMeta> GetAll()
		{
				return s_dict.Values;
		}

		public override int LoadText(string line)
		{
				string[] columns = line.Split('\t');

				int i = 1;
				TextID = int.Parse (columns [i++]);
				// The three text columns are stored as read, with no trimming or escape handling.
				Message = columns [i++];
				Brief = columns [i++];
				Goto = columns [i++];

				return TextID;
		}
}
