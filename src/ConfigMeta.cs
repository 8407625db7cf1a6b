/*
 * Loads a table of global game settings, one row per ID, from tab-separated text and keeps the
 * rows in a static dictionary for Get and GetAll. Each row has 56 columns, mapped one to one onto
 * the public fields in the order LoadText reads them. The column order of the table and the order
 * of the assignments must therefore stay in step.
 */
using System.Collections.Generic;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class ConfigMeta : MetaDataBase
{
    public int ID;

    public int InitCoin;

    public int InitDiamond;

    public int InitPower;

    public int LevelLimit;

    public int PowerLimit;

    public int FriendLimit;

    /// <summary>
    /// Read with long.Parse, as are Time1, Time2 and ExitCommCool, so these columns may exceed the
    /// int range.
    /// </summary>
    public long NewTime;

    public float Radio;

    public float Index;

    public int Para;

    public float Radio1;

    public float Radio2;

    public int Times;

    public int Price;

    public int Price1;

    public int Keys;

    public int Keys1;

    public int Prize2;

    public int Prize3;

    public int Load;

    public int Load3;

    public int Load1;

    public int Load8;

    public int Load2;

    public int Load4;

    public int Load5;

    public int Load6;

    public int Load7;

    public int Cache;

    public int Cache4;

    public int Cache1;

    public int Cache2;

    public int Cache3;

    public int Num;

    public long Time1;

    public long Time2;

    public int Scores;

    public int Scores1;

    public int Scores2;

    public int Scores3;

    public int ChapterMaxCount;

    public float Radio3;

    public float Index1;

    public float Para1;

    public float Radio4;

    public float Radio5;

    public int ArticleUnlock;

    public int CareerUnlock;

    public int TotalLogin;

    public int CommunityLevel;

    public int CommunityDia;

    public int CommunityNum;

    public int FlowerUnlock;

    public int CommSpeakCool;

    public long ExitCommCool;

    private static Dictionary<int, ConfigMeta> s_dict;

    public static void Reload(string path){s_dict = LoadTextTable<ConfigMeta>(path);}

    public static ConfigMeta Get(int id){ConfigMeta d = null;if(s_dict != null)s_dict.TryGetValue(id, out d);return d;}

    public static IEnumerable<ConfigMeta> GetAll()
    {
        return s_dict.Values;
    }

    public override int LoadText(string line)
    {
        var segs = line.Split('\t');
        // Unlike the other tables here, reading starts at column 0, so the first column is the ID
        // itself.
        int index = 0;
        ID = int.Parse(segs[index++]);
        InitCoin = int.Parse(segs[index++]);
        InitDiamond = int.Parse(segs[index++]);
        InitPower = int.Parse(segs[index++]);
        LevelLimit = int.Parse(segs[index++]);
        PowerLimit = int.Parse(segs[index++]);
        FriendLimit = int.Parse(segs[index++]);
        NewTime = long.Parse(segs[index++]);
        // float.Parse uses the current culture, so the decimal separator in the float columns must
        // match that culture.
        Radio = float.Parse(segs[index++]);
        Index = float.Parse(segs[index++]);
        Para = int.Parse(segs[index++]);
        Radio1 = float.Parse(segs[index++]);
        Radio2 = float.Parse(segs[index++]);
        Times = int.Parse(segs[index++]);
        Price = int.Parse(segs[index++]);
        Price1 = int.Parse(segs[index++]);
        Keys = int.Parse(segs[index++]);
        Keys1 = int.Parse(segs[index++]);
        Prize2 = int.Parse(segs[index++]);
        Prize3 = int.Parse(segs[index++]);
        // The Load fields are assigned in column order (Load, Load3, Load1, Load8, Load2, Load4…),
        // not in the numeric order of their suffixes.
        Load = int.Parse(segs[index++]);
        Load3 = int.Parse(segs[index++]);
        Load1 = int.Parse(segs[index++]);
        Load8 = int.Parse(segs[index++]);
        Load2 = int.Parse(segs[index++]);
        Load4 = int.Parse(segs[index++]);
        Load5 = int.Parse(segs[index++]);
        Load6 = int.Parse(segs[index++]);
        Load7 = int.Parse(segs[index++]);
        // The Cache fields are also read in column order: Cache, Cache4, Cache1, Cache2, Cache3.
        Cache = int.Parse(segs[index++]);
        Cache4 = int.Parse(segs[index++]);
        Cache1 = int.Parse(segs[index++]);
        Cache2 = int.Parse(segs[index++]);
        Cache3 = int.Parse(segs[index++]);
        Num = int.Parse(segs[index++]);
        Time1 = long.Parse(segs[index++]);
        Time2 = long.Parse(segs[index++]);
        Scores = int.Parse(segs[index++]);
        Scores1 = int.Parse(segs[index++]);
        Scores2 = int.Parse(segs[index++]);
        Scores3 = int.Parse(segs[index++]);
        ChapterMaxCount = int.Parse(segs[index++]);
        Radio3 = float.Parse(segs[index++]);
        Index1 = float.Parse(segs[index++]);
        Para1 = float.Parse(segs[index++]);
        Radio4 = float.Parse(segs[index++]);
        Radio5 = float.Parse(segs[index++]);
        ArticleUnlock = int.Parse(segs[index++]);
        CareerUnlock = int.Parse(segs[index++]);
        TotalLogin = int.Parse(segs[index++]);
        CommunityLevel = int.Parse(segs[index++]);
        CommunityDia = int.Parse(segs[index++]);
        CommunityNum = int.Parse(segs[index++]);
        FlowerUnlock = int.Parse(segs[index++]);
        CommSpeakCool = int.Parse(segs[index++]);
        ExitCommCool = long.Parse(segs[index++]);
        // Columns after the 56th are ignored, and a shorter row throws IndexOutOfRangeException.
        return ID;
    }

}
