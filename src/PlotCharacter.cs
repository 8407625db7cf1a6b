/*
 * Holds a character row of four integer columns from a tab-separated table, with the same static
 * Reload, Get and GetAll cache as the other row types.
 */
using System;
using System.Collections.Generic;

public class PlotCharacter : MetaDataBase
{
		public int CharacterID;
		public int NameIndex;
		public int PicIndex;
		public int BriefIndex;

		private static Dictionary<int, PlotCharacter> s_dict;

		public static void Reload(string path)
		{
				s_dict = LoadTextTable<PlotCharacter>(path);
		}

		/// <summary>
		/// Returns null both before Reload has run and when the id is absent.
		/// </summary>
		public static PlotCharacter Get(int id)
		{
				PlotCharacter ret = null;

				if (s_dict != null) {
						s_dict.TryGetValue (id, out ret);
				}

				return ret;
		}

		public static IEnumerable<PlotCharacter> GetAll()
		{
				return s_dict.Values;
		}

		public override int LoadText(string line)
		{
				string[] columns = line.Split('\t');

				int i = 1;
				CharacterID = int.Parse(columns[i++]);
				NameIndex = int.Parse(columns[i++]);
				PicIndex = int.Parse(columns[i++]);
				BriefIndex = int.Parse(columns[i++]);

				return CharacterID;
		}
}
