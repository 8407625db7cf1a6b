/*
 * Holds one page index and six bean slots, which may stay null.
 */
using UnityEngine;
using XLua;

[Hotfix]
[ReflectionUse]
public class GameLevelData
{
    public int num;
    public Feed1Bean[] beans;
    public GameLevelData()
    {
        beans = new Feed1Bean[6];
    }
}
