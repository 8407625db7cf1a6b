/*
 * Loads the furniture guide table, where each row holds only a furniture id read from column 1,
 * which LoadText also returns. Get returns null before Reload, while GetAll throws.
 */
using System;
using System.Collections.Generic;

// 家具指引
public class FurnitureGuide : MetaDataBase
{
    public int FurnitureId;

    static Dictionary<int, FurnitureGuide> s_dict = null;

    public static void Reload(string path)
    {
        s_dict = LoadTextTable<FurnitureGuide>(path);
    }

    public static FurnitureGuide Get(int id)
    {
        FurnitureGuide result = null;
        if (s_dict != null)
            s_dict.TryGetValue(id, out result);
        return result;
    }

    public static IEnumerable<FurnitureGuide> GetAll()
    {

        return s_dict.Values;
    }

    public override int LoadText(string line)
    {
        string[] fields = line.Split('\t');
        int index = 1;
        FurnitureId = int.Parse(fields[index++]);
        return FurnitureId;
    }
}
