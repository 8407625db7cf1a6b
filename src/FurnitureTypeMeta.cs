/*
 * Holds the furniture type rows of a tab-separated table in a shared dictionary. Reload fills it
 * through LoadText, which returns each row's TypeId. Get returns null for an unknown id or before
 * any Reload, while GetAll needs Reload to have run.
 */
using System.Collections.Generic;
using XLua;

/// <summary>
/// A furniture type: its name text, bubble scale, filter group (Select) and sort order.
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class FurnitureTypeMeta : MetaDataBase
{
    public int TypeId;
    public int NameId;
    public float Size;
    public int Select;
    public int OrderBy;

    static Dictionary<int, FurnitureTypeMeta> s_dict;

    public static void Reload(string path){s_dict = LoadTextTable<FurnitureTypeMeta>(path);}

    public static FurnitureTypeMeta Get(int id){FurnitureTypeMeta d = null;if(s_dict != null)s_dict.TryGetValue(id, out d);return d;}

    public static IEnumerable<FurnitureTypeMeta> GetAll()
    {
        return s_dict.Values;
    }

    public override int LoadText(string line)
    {
        var segs = line.Split('\t');
        // Reading starts at column 1, so column 0 is ignored; the fields follow in declaration
        // order, and a missing or non-numeric field throws.
        int index = 1;
        TypeId = int.Parse(segs[index++]);
        NameId = int.Parse(segs[index++]);
        Size = float.Parse(segs[index++]);
        Select = int.Parse(segs[index++]);
        OrderBy = int.Parse(segs[index++]);
        return TypeId;
    }
}
