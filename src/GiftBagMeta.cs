/*
 * Holds gift pack rows from a tab-separated table in a shared dictionary filled by Reload through
 * LoadText. Get returns null for an unknown id or before Reload, while GetAll needs Reload to have
 * run.
 */
using System.Collections.Generic;
using XLua;

/// <summary>
/// A gift pack on sale (file ActivityBuyItem), keyed by its place in the sequence of packs.
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class GiftBagMeta : MetaDataBase
{
    public int ID;
    public int PriceID;
    public float Price;
    public string GoogleplayId;
    public string Pic;

    static Dictionary<int, GiftBagMeta> s_dict;

    public static void Reload(string path){s_dict = LoadTextTable<GiftBagMeta>(path);}

    public static GiftBagMeta Get(int id){GiftBagMeta d = null;if(s_dict != null)s_dict.TryGetValue(id, out d);return d;}

    public static IEnumerable<GiftBagMeta> GetAll()
    {
        return s_dict.Values;
    }

    public override int LoadText(string line)
    {
        var segs = line.Split('\t');
        // Column 0 is skipped; the numeric fields throw when they are missing or not numbers.
        int index = 1;
        ID = int.Parse(segs[index++]);
        PriceID = int.Parse(segs[index++]);
        Price = float.Parse(segs[index++]);
        // GoogleplayId and Pic are kept as raw text, so an empty column gives an empty string
        // rather than an error.
        GoogleplayId = segs[index++];
        Pic = segs[index++];
        return ID;
    }
}
