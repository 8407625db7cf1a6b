/*
 * Parses a plot task row of ten columns, three of them '|'-separated integer lists, into fields,
 * and caches the rows in a static dictionary filled by Reload.
 */
using System;
using System.Linq;
using System.Collections.Generic;

public class PlotTaskMeta : MetaDataBase
{
		public int TaskID;
		public int ChapterID;
		public int[] LastTaskID;
		public int[] PretaskID;
		public int ConsumeBadge;
		public int RewardProValue;
		public int[] CharactorImgIndex;
		public int BriefID;
		public string Music;
		public int StoryInitTeamID;
		/// <summary>
		/// Not read from the table; LoadText leaves it at its default false.
		/// </summary>
		public bool haveDone;
		private static Dictionary<int, PlotTaskMeta> s_dict;

		public static void Reload(string path)
		{
				s_dict = LoadTextTable<PlotTaskMeta>(path);
		}

		public static PlotTaskMeta Get(int id)
		{
				PlotTaskMeta ret = null;

				if (s_dict != null) {
						s_dict.TryGetValue (id, out ret);
				}

				return ret;
		}

		/// <summary>
		/// Call this only after Reload; unlike Get, it reads s_dict with no null check.
		/// </summary>
		public static IEnumerable<PlotTaskMeta> GetAll()
		{
				return s_dict.Values;
		}

		public override int LoadText(string line)
		{
				string[] columns = line.Split('\t');

				int i = 1;
				TaskID = int.Parse (columns [i++]);
				ChapterID = int.Parse (columns [i++]);
				// "4|7" becomes {4, 7}, and a single value such as "0" gives a one-element array.
				LastTaskID = columns [i++].Split ('|').Select (x => int.Parse (x)).ToArray ();
				PretaskID = columns [i++].Split ('|').Select (x => int.Parse (x)).ToArray ();
				ConsumeBadge = int.Parse (columns [i++]);
				RewardProValue = int.Parse (columns [i++]);
				CharactorImgIndex = columns [i++].Split ('|').Select (x => int.Parse (x)).ToArray ();
				BriefID = int.Parse (columns [i++]);
				Music = columns [i++];
				StoryInitTeamID = int.Parse (columns [i++]);
		
				return TaskID;
		}
}
