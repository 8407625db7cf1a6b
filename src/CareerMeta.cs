/*
 * Parses one tab-separated career row into scalar fields and five '|'-separated integer arrays,
 * and keeps the rows in a static dictionary that Get and GetAll read after Reload.
 */
using System.Collections.Generic;
using System.Linq;

public class CareerMeta : MetaDataBase
{

    public int CareerID;

    public int CareerName;

    public string CareerNamePic;
    public string CareerBrief;

    public int[] Furniture;
    public int[] Condition;
    public int[] Num;
    public int[] Goto;
    public int[] UnlockOrder;

    static Dictionary<int, CareerMeta> s_dict;

    public static void Reload(string path){s_dict = LoadTextTable<CareerMeta>(path);}

    public static CareerMeta Get(int id){CareerMeta d = null;if(s_dict != null)s_dict.TryGetValue(id, out d);return d;}

    public static IEnumerable<CareerMeta> GetAll()
    {
        return s_dict.Values;
    }

    public override int LoadText(string line)
    {
        var segs = line.Split('\t');
        // Column 0 is skipped and fields are read in fixed column order from column 1.
        int index = 1;
        CareerID = int.Parse(segs[index++]);
        CareerName = int.Parse(segs[index++]); 
        CareerNamePic = segs[index++];
        CareerBrief = segs[index++];
        // Each array cell must hold integers separated by '|', and an empty cell makes int.Parse
        // throw; the arrays are parsed separately, so nothing here checks that they have equal
        // lengths.
        Furniture = segs[index++].Split('|').Select(x => int.Parse(x)).ToArray();
        Condition = segs[index++].Split('|').Select(x => int.Parse(x)).ToArray();
        Num = segs[index++].Split('|').Select(x => int.Parse(x)).ToArray();
        Goto = segs[index++].Split('|').Select(x => int.Parse(x)).ToArray();
        UnlockOrder = segs[index++].Split('|').Select(x => int.Parse(x)).ToArray();

        return CareerID;
    }

}
