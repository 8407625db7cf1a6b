/*
 * Parses rows of four integers from tab-separated text, skipping column 0, and keeps them in a
 * static dictionary. Get returns null for unknown ids or before Reload, while GetAll needs Reload
 * to have run.
 */
using System.Collections.Generic;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class DailyTaskActivityMeta : MetaDataBase
{
    public int ActivityId;

    public int Activity;
    public int Prize;

    public int By;

    private static Dictionary<int, DailyTaskActivityMeta> s_dict;

    public static void Reload(string path){s_dict = LoadTextTable<DailyTaskActivityMeta>(path);}

    public static DailyTaskActivityMeta Get(int id){DailyTaskActivityMeta d = null;if(s_dict != null)s_dict.TryGetValue(id, out d);return d;}

    public static IEnumerable<DailyTaskActivityMeta> GetAll()
    {
        return s_dict.Values;
    }

    public override int LoadText(string line)
    {
        var segs = line.Split('\t');
        // Column 0 is skipped, and every remaining column must parse as an int or LoadText throws
        // FormatException.
        int index = 1;
        ActivityId = int.Parse(segs[index++]);
        Activity = int.Parse(segs[index++]);
        Prize = int.Parse(segs[index++]);
        By = int.Parse(segs[index++]);
        return ActivityId;
    }
}
