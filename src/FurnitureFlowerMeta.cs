/*
 * Loads the flower furniture table: the furniture columns, then five star values, a GoTo value and
 * a Brief value per row. Reload swaps in a fresh static dictionary that Get and GetAll read.
 * IsFurnitureShelf and GetFurnitureTimeRemaining parse ActivateDate each time and measure it
 * against the server clock from NetWork.Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XLua;

[Serializable]
[Hotfix(HotfixFlag.Stateless), ReflectionUse]
public class FurnitureFlowerMeta : MetaDataBase
{
    public int FurnitureId;
    /// <summary>
    /// Unlike FurnitureMeta, the name here is stored as text instead of a name id.
    /// </summary>
    public string FurnitureName;
    public string FurnitureFileName;
    public Vector3 FurnitureSize;
    public int FurnitureBrandId;
    public int FurnitureTypeId;
    public int[] FurnitureColorId;
    public int[] FurnitureMaterialId;
    public int[] FurniturePatternId;
    public int[] FurnitureStyleId;
    public int[] FitSex;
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
    public int[] Stars;
    public int GoTo;
    public int Brief;
    static Dictionary<int, FurnitureFlowerMeta> s_dict = null;
    [DoNotGen]
    public static void Reload(string path)
    {
        s_dict = LoadTextTable<FurnitureFlowerMeta>(path);
    }
    
    public static FurnitureFlowerMeta Get(int id)
    {
        FurnitureFlowerMeta result = null;
        if (s_dict != null)
            s_dict.TryGetValue(id, out result);
        return result;
    }
    /// <summary>
    /// Throws NullReferenceException if Reload has not run yet, whereas Get returns null in that
    /// case.
    /// </summary>
    public static IEnumerable<FurnitureFlowerMeta> GetAll()
    {

        return s_dict.Values;
    }
    /// <summary>
    /// Reads columns 1 to 28: id through OrderBy in columns 1–21, stars in 22–26, then GoTo and
    /// Brief. A row therefore needs at least 29 tab-separated fields, otherwise
    /// IndexOutOfRangeException is thrown.
    /// </summary>
    public override int LoadText(string line)
    {
        string[] fields = line.Split('\t');
        int index = 1;
        FurnitureId = int.Parse(fields[index++]);
        FurnitureName = fields[index++];
        FurnitureFileName = fields[index++];
        string[] size = fields[index++].Split('|');
        FurnitureSize = new Vector3(float.Parse(size[0]), float.Parse(size[1]), float.Parse(size[2]));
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
        ActivateDate = fields[index++];
        string[] inside = fields[index++].Split('|');
        FurnitureInside = new Vector3(float.Parse(inside[0]), float.Parse(inside[1]), float.Parse(inside[2]));
        OrderBy = int.Parse(fields[index++]);
        // The loop starts at 1, so the five star columns land in Stars[1]..Stars[5] and Stars[0]
        // stays 0.
        Stars = new int[6];
        for (int i = 1; i < Stars.Length; i++)
        {
            Stars[i] = int.Parse(fields[index++]);
        }
        GoTo = int.Parse(fields[index++]);
        Brief = int.Parse(fields[index++]);
        return FurnitureId;
    }
    public bool IsFurnitureShelf()
    {
        return IsStart(ActivateDate);
    }
    private bool IsStart(string startDate)
    {
       
        // The date text needs six integers (year, month, day, hour, minute, second). The
        // comparison is strict, so the result is false until the server time passes the start.
        int[] dateVector = startDate.Split('-').Select(x => int.Parse(x)).ToArray();
        DateTime startTime = new DateTime(dateVector[0], dateVector[1], dateVector[2], dateVector[3], dateVector[4], dateVector[5]);
        return DateTime.Compare(NetWork.Instance.SystemTime, startTime) > 0;
    }
    public long GetFurnitureTimeRemaining()
    {
        // A start two minutes ahead of server time gives 120000. Once the start is past, the
        // result is negative.
        int[] dateVector = ActivateDate.Split('-').Select(x => int.Parse(x)).ToArray();
        DateTime startTime = new DateTime(dateVector[0], dateVector[1], dateVector[2], dateVector[3], dateVector[4], dateVector[5]);
        TimeSpan time = startTime - NetWork.Instance.SystemTime;
        return (long)time.TotalMilliseconds;
    }
}
