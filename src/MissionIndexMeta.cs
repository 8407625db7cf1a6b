using System.Collections.Generic;
using System.Linq;
using XLua;

/// <summary>
/// The missions of one day, keyed by the date as a yyyyMMdd number.
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class MissionIndexMeta : MetaDataBase
{
    public int Date;
    public int[] Design;

    static Dictionary<int, MissionIndexMeta> s_dict;

    public static void Reload(string path){s_dict = LoadTextTable<MissionIndexMeta>(path);}

    public static MissionIndexMeta Get(int id){MissionIndexMeta d = null;if(s_dict != null)s_dict.TryGetValue(id, out d);return d;}

    public static IEnumerable<MissionIndexMeta> GetAll()
    {
        return s_dict.Values;
    }

    public override int LoadText(string line)
    {
        var segs = line.Split('\t');
        // Column 0 is skipped.
        int index = 1;
        Date = int.Parse(segs[index++]);
        // Mission ids are '|' separated.
        Design = segs[index++].Split('|').Select(int.Parse).ToArray();
        return Date;
    }
}
