/*
 * Loads the furniture name table, which maps the name id in column 1 to the text in column 2.
 * GetName wraps Get for string lookups.
 */
using System;
using System.Collections.Generic;

using XLua;
[Hotfix(HotfixFlag.Stateless)]
public class FurnitureNameMeta : MetaDataBase
{
    public int FurnitureNameId;
    public string FurnitureName;

    static Dictionary<int, FurnitureNameMeta> s_dict = null;   
    [DoNotGen]
    public static void Reload(string path)
    {
        s_dict = LoadTextTable<FurnitureNameMeta>(path);
    }
    public static FurnitureNameMeta Get(int id)
    {
        FurnitureNameMeta result = null;
        if (s_dict != null)
            s_dict.TryGetValue(id, out result);
        return result;
    }
    /// <summary>
    /// Throws if Reload has not run, because s_dict is still null.
    /// </summary>
    public static IEnumerable<FurnitureNameMeta> GetAll()
    {

        return s_dict.Values;
    }
    public override int LoadText(string line)
    {
        string[] fields = line.Split('\t');
        int index = 1;
        FurnitureNameId = int.Parse(fields[index++]);
        FurnitureName = fields[index++];
        return FurnitureNameId;
    }
    /// <summary>
    /// Returns string.Empty instead of null when the id is missing or Reload has not run, so the
    /// result can be used directly.
    /// </summary>
    public static string GetName(int id)
    {
        FurnitureNameMeta meta = Get(id);
        return meta != null ? meta.FurnitureName : string.Empty;
    }
}
