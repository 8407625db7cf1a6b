/*
 * CheckInMeta parses a day number, a diamond count and a '|'-separated list of furniture ids from
 * one tab-separated row. NoticeSignMeta and NoticeSignDoubleMeta reuse that parsing and each keeps
 * its own static dictionary, so their two tables load and are looked up separately.
 */
using System.Collections.Generic;
using System.Linq;

public class CheckInMeta : MetaDataBase
{
    public int CheckInDay;

    public int Diamond;
    public int[] Furniture;

    public override int LoadText(string line)
    {
        var segs = line.Split('\t');
        int index = 1;
        CheckInDay = int.Parse(segs[index++]);
        Diamond = int.Parse(segs[index++]);
        // The int.Parse method group works like the lambdas in the other tables; an empty cell
        // throws FormatException.
        Furniture = segs[index++].Split('|').Select(int.Parse).ToArray();
        return CheckInDay;
    }
}
public class NoticeSignMeta : CheckInMeta
{
    /// <summary>
    /// Static fields belong to the declaring class, so this dictionary is separate from
    /// NoticeSignDoubleMeta's even though both derive from CheckInMeta.
    /// </summary>
    static Dictionary<int, NoticeSignMeta> s_dict;

    public static void Reload(string path){s_dict = LoadTextTable<NoticeSignMeta>(path);}

    public static IEnumerable<NoticeSignMeta> GetAll()
    {
        return s_dict.Values;
    }

    public static NoticeSignMeta Get(int id)
    {
        NoticeSignMeta d = null; if (s_dict != null) s_dict.TryGetValue(id, out d); return d;
    }
}


public class NoticeSignDoubleMeta : CheckInMeta
{
    static Dictionary<int, NoticeSignDoubleMeta> s_dict;

    public static void Reload(string path){s_dict = LoadTextTable<NoticeSignDoubleMeta>(path);}

    public static IEnumerable<NoticeSignDoubleMeta> GetAll()
    {
        return s_dict.Values;
    }

    public static NoticeSignDoubleMeta Get(int id)
    {
        NoticeSignDoubleMeta d = null; if (s_dict != null) s_dict.TryGetValue(id, out d); return d;
    }
}
