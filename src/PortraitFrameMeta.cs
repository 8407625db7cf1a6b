/*
 * Parses a portrait frame row (an integer id, a picture string and two integers) and caches the
 * rows statically for lookup by id.
 */
using System;
using System.Collections.Generic;

public class PortraitFrameMeta: MetaDataBase
{
		public int FrameID;
		public string FramePic;
		public int By;
		public int NameID;

		private static Dictionary<int, PortraitFrameMeta> s_dict;

		public static void Reload(string path)
		{
				s_dict = LoadTextTable<PortraitFrameMeta>(path);
		}

		public static PortraitFrameMeta Get(int id)
		{
				PortraitFrameMeta ret = null;

				if (s_dict != null) {
						s_dict.TryGetValue (id, out ret);
				}

				return ret;
		}

		public static IEnumerable<PortraitFrameMeta> GetAll()
		{
				return s_dict.Values;
		}

		public override int LoadText(string line)
		{
				string[] columns = line.Split('\t');

				int i = 1;
				FrameID = int.Parse (columns[i++]);
				// The picture column is kept as raw text, so it is not parsed and may be empty
				// without throwing.
				FramePic = columns [i++];
				By = int.Parse (columns[i++]);
				NameID = int.Parse (columns [i++]);

				return FrameID;
		}
}
