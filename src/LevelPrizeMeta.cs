using System;
using System.Collections.Generic;
using System.Linq;
using XLua;

/// <summary>
/// One player level: Exp is the total experience at which the level is reached, and the row lists
/// the furniture and picture unlocked there.
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class LevelPrizeMeta : MetaDataBase
{
    public int LevelId;
    public int Levels;
    public int Exp;
    public int[] FurnitureId;
    public string Pic;
    public int Emails;

    static Dictionary<int, LevelPrizeMeta> s_dict;

    public static void Reload(string path){s_dict = LoadTextTable<LevelPrizeMeta>(path);}

    public static LevelPrizeMeta Get(int id){LevelPrizeMeta d = null;if(s_dict != null)s_dict.TryGetValue(id, out d);return d;}

    public static IEnumerable<LevelPrizeMeta> GetAll()
    {
        return s_dict.Values;
    }

    /// <summary>
    /// The row of level lv, or null.
    /// </summary>
    public static LevelPrizeMeta GetMeta(int lv)
    {
        return s_dict == null ? null : s_dict.Values.FirstOrDefault(x => x.Levels == lv);
    }

    /// <summary>
    /// The highest level whose Exp is at most exp; level 1 needs nothing.
    /// </summary>
    public static int GetLv(int exp)
    {
        int lv = 1;
        if (s_dict != null)
        {
            foreach (var meta in s_dict.Values)
            {
                if (meta.Exp <= exp && meta.Levels > lv)
                    lv = meta.Levels;
            }
        }
        return lv;
    }

    public override int LoadText(string line)
    {
        var segs = line.Split('\t');
        // Column 0 is skipped.
        int index = 1;
        LevelId = int.Parse(segs[index++]);
        Levels = int.Parse(segs[index++]);
        Exp = int.Parse(segs[index++]);
        // Furniture ids are '|' separated; an empty cell gives none.
        FurnitureId = segs[index++].Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
        Pic = segs[index++];
        Emails = int.Parse(segs[index++]);
        return LevelId;
    }
}
