/*
 * Loads the main furniture table and keeps its rows in a static id-keyed dictionary. Reload
 * replaces the dictionary, and AddLine merges rows from another file into it. LoadText parses one
 * tab-separated line in a fixed column order. The activation helpers parse ActivateDate on each
 * call and compare it with NetWork.Instance.SystemTime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XLua;
[Serializable]
[Hotfix(HotfixFlag.Stateless), ReflectionUse]
public class FurnitureMeta : MetaDataBase
{
    public int FurnitureId;
    public int FurnitureNameId;
    public string FurnitureFileName;
    public Vector3 FurnitureSize;
    public int FurnitureBrandId;
    public int FurnitureTypeId;
    public int[] FurnitureColorId;
    public int[] FurnitureMaterialId;
    public int[] FurniturePatternId;
    public int[] FurnitureStyleId;
    /// <summary>
    /// LoadText replaces this default with however many "|"-separated values the row holds.
    /// </summary>
    public int[] FitSex=new int[3];
    public int PriceDollar;
    public int PriceDiamond;
    public float Discount;
    public int PriceDollar1;
    public int PriceDiamond1;
    public int LimitedIndex;
    public int IsActivate;
    public string ActivateDate;
    public Vector3 FurnitureInside;
    public int OrderBy;
    static Dictionary<int, FurnitureMeta> s_dict = null;
    [DoNotGen]
    public static void Reload(string path)
    {
        s_dict = LoadTextTable<FurnitureMeta>(path);
    }

    [DoNotGen]
    public static void AddLine(string path)
    {
        var dic = LoadTextTable<FurnitureMeta>(path);
        foreach (var item in dic)
        {
            if (!s_dict.ContainsKey(item.Key))
                s_dict.Add(item.Key, item.Value);
        }
    }
    /// <summary>
    /// Returns null before Reload and for an unknown id.
    /// </summary>
    public static FurnitureMeta Get(int id)
    {
        FurnitureMeta result = null;
        if (s_dict != null)
            s_dict.TryGetValue(id, out result);
        return result;
    }
    public static IEnumerable<FurnitureMeta> GetAll()
    {
    
        return s_dict.Values;
    }
    /// <summary>
    /// Reads columns 1 to 21 in order, so a row needs at least 22 tab-separated fields. Empty
    /// numeric columns throw FormatException, and a size or inside value with fewer than three "|"
    /// parts throws IndexOutOfRangeException.
    /// </summary>
    public override int LoadText(string line)
    {
        string[] fields = line.Split('\t');
        int index = 1;
        FurnitureId = int.Parse(fields[index++]);
        FurnitureNameId = int.Parse(fields[index++]);
        FurnitureFileName = fields[index++];
        string[] size =fields[index++].Split('|');
        FurnitureSize = new Vector3(float.Parse(size[0]),float.Parse(size[1]),float.Parse(size[2]));
        FurnitureBrandId = int.Parse(fields[index++]);
        FurnitureTypeId = int.Parse(fields[index++]);
        FurnitureColorId = fields[index++].Split('|').Select(int.Parse).ToArray();
        FurnitureMaterialId = fields[index++].Split('|').Select(int.Parse).ToArray();
        FurniturePatternId = fields[index++].Split('|').Select(int.Parse).ToArray();
        FurnitureStyleId = fields[index++].Split('|').Select(int.Parse).ToArray();
        FitSex = fields[index++].Split('|').Select(int.Parse).ToArray();
        PriceDollar = int.Parse(fields[index++]);
        PriceDiamond = int.Parse(fields[index++]);
        Discount = float.Parse(fields[index++]);
        PriceDollar1 = int.Parse(fields[index++]);
        PriceDiamond1 = int.Parse(fields[index++]);
        LimitedIndex = int.Parse(fields[index++]);
        IsActivate = int.Parse(fields[index++]);
        ActivateDate = fields[index ++];
        string[] inside = fields[index++].Split('|');
        FurnitureInside = new Vector3(float.Parse(inside[0]), float.Parse(inside[1]), float.Parse(inside[2]));
        OrderBy = int.Parse(fields[index++]);
        return FurnitureId;
    }
    /// <summary>
    /// True once the server time is strictly past ActivateDate.
    /// </summary>
    public bool IsFurnitureShelf()
    {
       return IsStart(ActivateDate);
    }
    private bool IsStart(string startDate)
    {
        // The date text needs six "-"-separated integers (year, month, day, hour, minute, second).
        // Fewer parts throw.
        int[] dateVector = startDate.Split('-').Select(x => int.Parse(x)).ToArray();
        DateTime startTime = new DateTime(dateVector[0], dateVector[1], dateVector[2], dateVector[3], dateVector[4], dateVector[5]);
        return DateTime.Compare(NetWork.Instance.SystemTime, startTime) > 0;
    }
    /// <summary>
    /// A start 30 seconds after server time returns 30000, and the result goes negative after the
    /// start.
    /// </summary>
    public long GetFurnitureTimeRemaining()
    {
        int[] dateVector = ActivateDate.Split('-').Select(x => int.Parse(x)).ToArray();
        DateTime startTime = new DateTime(dateVector[0], dateVector[1], dateVector[2], dateVector[3], dateVector[4], dateVector[5]);
        TimeSpan time = startTime - NetWork.Instance.SystemTime;
        return (long)time.TotalMilliseconds;
    }
}
