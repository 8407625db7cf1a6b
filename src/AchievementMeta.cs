/*
 * Loads achievement rows from a tab-separated text table into a static dictionary and finds a row
 * by id or by score. Reload must run first: until then Get returns null, while GetAll and GetScore
 * read the null dictionary and throw.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 成就MetaData
/// </summary>
public class AchievementMeta:MetaDataBase
{
    public int AchievementId;
    public int Low;
    public int Up;
    public int Pic;
    public int Text;

    private static Dictionary<int, AchievementMeta> s_dict = null;

    public static void Reload(string path)
    {
        s_dict = LoadTextTable<AchievementMeta>(path);
    }

    public static AchievementMeta Get(int id)
    {
        AchievementMeta v = null;
        if(s_dict != null)
            s_dict.TryGetValue(id, out v);
        return v;
    }

    public static IEnumerable<AchievementMeta> GetAll()
    {
        return s_dict.Values;
    }

    /// <summary>
    /// 根据分数获得数据表
    /// </summary>
    /// <returns></returns>
    public static AchievementMeta GetScore(int score)
    {
        // Row 10001 is the fallback when no band matches, and a missing row throws
        // KeyNotFoundException. Bands are half-open [Low, Up), and when several bands match, the
        // last one enumerated wins.
        AchievementMeta achievement = s_dict[10001];
        foreach (var temp in s_dict.Values)
        {
            // Example: Low 80 and Up 100 cover 80 to 99. A score of 100 fails this test, but the
            // branch below catches it, which makes the top band inclusive.
            if (score >= temp.Low && score < temp.Up)
            {
                achievement = temp;
            }
            else if (temp.Up == 100 && score == 100)
            {
                achievement = temp;
            }
        }
        return achievement;
    }

    public override int LoadText(string line)
    {
        string[] fields = line.Split("\t"[0]);
        // Column 0 is skipped, and the AchievementId from column 1 is the value LoadText returns.
        int i = 1;
        AchievementId = int.Parse(fields[i++]);
        Low = int.Parse(fields[i++]);
        Up = int.Parse(fields[i++]);
        Pic = int.Parse(fields[i++]);
        Text = int.Parse(fields[i++]);
        return AchievementId;
    }
}
