/*
 * Loads hot furniture lists by date. Each row pairs a "-"-separated date with an ordered
 * "|"-separated list of furniture ids, and LoadText returns the date packed into one number.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class FurnitureHotIndexMeta : MetaDataBase
{
    //时间 有顺序
    public int[] HotDate;
    // 家具Id(用|分隔) 有顺序
    public List<int> FurnitureID;
    //时间字符串
    public string HoteDateString;
    static Dictionary<int, FurnitureHotIndexMeta> s_dict = null;

    public static void Reload(string path)
    {
        s_dict = LoadTextTable<FurnitureHotIndexMeta>(path);
    }

    public static FurnitureHotIndexMeta Get(int id)
    {
        FurnitureHotIndexMeta result = null;
        if (s_dict != null)
            s_dict.TryGetValue(id, out result);
        return result;
    }


    public static IEnumerable<FurnitureHotIndexMeta> GetAll()
    {

        return s_dict.Values;
    }


    public override int LoadText(string line)
    {
        string[] fields = line.Split('\t');
        int index = 1;
        // Read before index advances, so this holds the raw text of the same column that HotDate
        // splits.
        HoteDateString = fields[index];
        HotDate = fields[index++].Split('-').Select(int.Parse).ToArray();
        FurnitureID = fields[index++].Split('|').Select(int.Parse).ToList();
        // Packs the first three date parts as p0*10000 + p1*100 + p2, so parts 12, 3, 7 give
        // 120307. Any further parts are ignored.
        return HotDate[0] * 10000 + HotDate[1] * 100 + HotDate[2];
    }
}
