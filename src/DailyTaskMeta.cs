/*
 * Parses daily task rows from tab-separated text, each an id, a picture string and six integer
 * columns, and stores them in a static dictionary that Get and GetAll read after Reload.
 */
using System.Collections.Generic;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class DailyTaskMeta : MetaDataBase
{
    public int TaskId;

    public string Pic;

    public int Brief;

    public int Type;

    public int Num;
    public int Activity;
    public int Reward;

    public int By;

    private static Dictionary<int, DailyTaskMeta> s_dict;

    public static void Reload(string path){s_dict = LoadTextTable<DailyTaskMeta>(path);}

    public static DailyTaskMeta Get(int id){DailyTaskMeta d = null;if(s_dict != null)s_dict.TryGetValue(id, out d);return d;}

    public static IEnumerable<DailyTaskMeta> GetAll()
    {
        return s_dict.Values;
    }

    public override int LoadText(string line)
    {
        var segs = line.Split('\t');
        // Column 0 is skipped; Pic is the only text column, and every other column must parse as
        // an int or LoadText throws FormatException.
        int index = 1;
        TaskId = int.Parse(segs[index++]);
        Pic = segs[index++];
        Brief = int.Parse(segs[index++]);
        Type = int.Parse(segs[index++]);
        Num = int.Parse(segs[index++]);
        Activity = int.Parse(segs[index++]);
        Reward = int.Parse(segs[index++]);
        By = int.Parse(segs[index++]);
        return TaskId;
    }
}
