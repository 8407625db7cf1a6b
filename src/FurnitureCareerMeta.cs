/*
 * Loads two tab-separated metadata tables, one of furniture rows (size, ids, prices, activation
 * time) and one of furniture classes that group type ids. Each class keeps a static dictionary
 * that Reload replaces wholesale, and Get and GetAll read it afterwards. LoadText parses one line
 * in a fixed column order, skipping column 0. The activation helpers parse ActivateDate on each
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
public class FurnitureCareerMeta : MetaDataBase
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
    /// This three-slot default lasts only until LoadText, which replaces it with however many
    /// "|"-separated values the row holds.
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
    /// <summary>
    /// Returns null both before Reload has run and for an unknown id, so callers must null-check.
    /// </summary>
    public static FurnitureMeta Get(int id)
    {
        FurnitureMeta result = null;
        if (s_dict != null)
            s_dict.TryGetValue(id, out result);
        return result;
    }
    /// <summary>
    /// Reload must run first, because s_dict starts null and reading Values on it throws
    /// NullReferenceException.
    /// </summary>
    public static IEnumerable<FurnitureMeta> GetAll()
    {
    
        return s_dict.Values;
    }
    /// <summary>
    /// Each index++ consumes one column, so inserting a table column shifts every later field. A
    /// malformed or empty numeric column throws FormatException.
    /// </summary>
    public override int LoadText(string line)
    {
        string[] fields = line.Split('\t');
        int index = 1;
        FurnitureId = int.Parse(fields[index++]);
        FurnitureNameId = int.Parse(fields[index++]);
        FurnitureFileName = fields[index++];
        // The size is "x|y|z", for example "1|2|0.5" gives (1, 2, 0.5); fewer than three parts
        // throws IndexOutOfRangeException.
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
    public bool IsFurnitureShelf()
    {
       return IsStart(ActivateDate);
    }
    /// <summary>
    /// Expects six "-"-separated integers in the order year, month, day, hour, minute, second.
    /// Fewer parts throw, and out-of-range values make DateTime throw. The comparison is strict, so
    /// exactly at the start time the result is false.
    /// </summary>
    private bool IsStart(string startDate)
    {
        int[] dateVector = startDate.Split('-').Select(x => int.Parse(x)).ToArray();
        DateTime startTime = new DateTime(dateVector[0], dateVector[1], dateVector[2], dateVector[3], dateVector[4], dateVector[5]);
        return DateTime.Compare(NetWork.Instance.SystemTime, startTime) > 0;
    }
    /// <summary>
    /// A start 90 seconds after server time gives 90000, and the value turns negative once the
    /// start has passed.
    /// </summary>
    public long GetFurnitureTimeRemaining()
    {
        int[] dateVector = ActivateDate.Split('-').Select(x => int.Parse(x)).ToArray();
        DateTime startTime = new DateTime(dateVector[0], dateVector[1], dateVector[2], dateVector[3], dateVector[4], dateVector[5]);
        TimeSpan time = startTime - NetWork.Instance.SystemTime;
        return (long)time.TotalMilliseconds;
    }
}
/// <summary>
/// Each class row maps a class id to an ordered list of type ids, along with a name id, a sort
/// value and a column string.
/// </summary>
public class FurnitureClassMeta : MetaDataBase
{
    public int typeID;
    public int[] typeList;
    public int name;
    public int orderBy;
    public string column;
    private static Dictionary<int, FurnitureClassMeta> s_dict = null;
    [DoNotGen]
    public static void Reload(string path)
    {
        s_dict = LoadTextTable<FurnitureClassMeta>(path);
    }
    public static FurnitureClassMeta Get(int id)
    {
        FurnitureClassMeta result = null;
        if (s_dict != null)
            s_dict.TryGetValue(id, out result);
        return result;
    }
    public static IEnumerable<FurnitureClassMeta> GetAll()
    {

        return s_dict.Values;
    }
    public override int LoadText(string line)
    {
        string[] fields = line.Split('\t');
        int index = 1;
        typeID = int.Parse(fields[index++]);
        // "3|5|8" becomes {3, 5, 8}, keeping the table's order.
        typeList=fields[index++].Split('|').Select(int.Parse).ToArray();
        name = int.Parse(fields[index++]);
        orderBy = int.Parse(fields[index++]);
        column = fields[index++];
        return typeID;
    }
}
