/*
 * Holds a single xLua LuaEnv on a singleton component. Only the first instance to wake creates the
 * environment. A later instance stays alive with a null LuaEnv, and destroying it leaves the
 * registered Instance unchanged.
 */
using UnityEngine;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class LuaGlobal : MonoBehaviour
{
    private static LuaGlobal instance;
    public static LuaGlobal Instance
    {
        get
        {
            return instance;
        }

        private set
        {
            instance = value;
        }
    }
    private LuaEnv luaEnv;
    public LuaEnv LuaEnv
    {
        get
        {
            return luaEnv;
        }

        private set
        {
            luaEnv = value;
        }
    }
    void Awake()
    {
        // Without this check each new instance would replace Instance and create another LuaEnv.
        if (Instance == null)
        {
            Instance = this;
            LuaEnv = new LuaEnv();
        }
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
