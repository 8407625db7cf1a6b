/*
 * Holds the unlock conditions of limited furniture as a static table keyed by ID, filled by Reload
 * from one tab-separated text row per condition; Get returns null before loading or for an unknown
 * ID.
 */
using System.Collections.Generic;
using XLua;

/// <summary>
/// An unlock condition of limited furniture: the kind of count (LimitedType 1-6) and the number
/// it must reach.
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class LimitedConditionMeta : MetaDataBase
{
    public int ID;
    public int LimitedType;
    public int LimitedNum;
    public int NameID;

    static Dictionary<int, LimitedConditionMeta> s_dict;

    public static void Reload(string path){s_dict = LoadTextTable<LimitedConditionMeta>(path);}

    public static LimitedConditionMeta Get(int id){LimitedConditionMeta d = null;if(s_dict != null)s_dict.TryGetValue(id, out d);return d;}

    /// <summary>
    /// Only valid after Reload, as it reads s_dict directly.
    /// </summary>
    public static IEnumerable<LimitedConditionMeta> GetAll()
    {
        return s_dict.Values;
    }

    public override int LoadText(string line)
    {
        var segs = line.Split('\t');
        // The first column is skipped, so the ID comes from the second.
        int index = 1;
        ID = int.Parse(segs[index++]);
        LimitedType = int.Parse(segs[index++]);
        LimitedNum = int.Parse(segs[index++]);
        NameID = int.Parse(segs[index++]);
        // A later row with the same ID replaces the earlier one.
        return ID;
    }
}
