/*
 * Holds one whitespace-separated table row per mission in a static dictionary filled by Reload,
 * and parses each row's repeating slot groups into a dictionary keyed by TypeIconId. Get and
 * GetFirstScene return null before Reload, while GetAll needs Reload to have run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class TypeIconMeta : MetaDataBase
{
    public int MissionId;
    public string MissionScene;
    public int Level;
    public int Low;
    public Dictionary<int, TypeIconSlot> Slot;

    private static Dictionary<int, TypeIconMeta> s_dict;

    public class TypeIconSlot
    {
        public int TypeIconId;
        public int PremiseIconId;
        public int[] TypesId;
        public int LinkId;
    }


    public static void Reload(string path)
    {
        s_dict = LoadTextTable<TypeIconMeta>(path);
    }

    public static TypeIconMeta GetFirstScene(string scene)
    {
        // Returns the first row, in dictionary enumeration order, whose MissionScene equals scene,
        // or null if none does.
        TypeIconMeta item = null;

        if (s_dict != null)
        {
            foreach (var kv in s_dict)
            {
                if (kv.Value.MissionScene == scene)
                {
                    item = kv.Value;
                    break;
                }
            }
        }
        return item;
    }

    public static TypeIconMeta Get(int id)
    {
        TypeIconMeta item = null;

        if (s_dict != null)
        {
            s_dict.TryGetValue(id, out item);
        }

        return item;
    }

    public static IEnumerable<TypeIconMeta> GetAll()
    {
        return s_dict.Values;
    }

    public override int LoadText(string line)
    {
        // A null separator array splits on any whitespace, and RemoveEmptyEntries collapses runs
        // of spaces or tabs. Parsing starts at index 1, so the first field is skipped.
        var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        int i = 1;

        MissionId = int.Parse(parts[i++]);
        MissionScene = parts[i++];
        Level = int.Parse(parts[i++]);
        Low = int.Parse(parts[i++]);

        Slot = new Dictionary<int, TypeIconSlot>();

        // After the four fixed fields, each slot takes four fields: icon id, premise id, a
        // '|'-separated type list and link id. A trailing partial group throws
        // IndexOutOfRangeException.
        while (i < parts.Length)
        {
            TypeIconSlot tmp = new TypeIconSlot();
            tmp.TypeIconId = int.Parse(parts[i++]);
            tmp.PremiseIconId = int.Parse(parts[i++]);
            tmp.TypesId = parts[i++].Split('|').Select(int.Parse).ToArray();

            // Slots with a TypeIconId of 0 or below are parsed but not stored, and a repeated id
            // makes Add throw.
            if (tmp.TypeIconId > 0)
            {
                Slot.Add(tmp.TypeIconId, tmp);
            }
            tmp.LinkId = int.Parse(parts[i++]);
        }
        return MissionId;
    }

    public TypeIconSlot GetSlot(int id)
    {
        TypeIconSlot item = null;
        Slot.TryGetValue(id, out item);
        return item;
    }

    public static bool IsSlotOptional(int id)
    {
        // Ids from 200 upward count as optional, so 200 is optional and 199 is not.
        return id >= 200;
    }
}
