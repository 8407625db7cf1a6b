using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the meta tables: each row is one line of tab-separated text, parsed by the subclass.
/// </summary>
public abstract class MetaDataBase
{
    /// <summary>
    /// Parses one row into this object and returns the row's key.
    /// </summary>
    public virtual int LoadText(string line)
    {
        return 0;
    }

    /// <summary>
    /// Reads path (e.g. "Meta/Config.txt") through GlobalTools.GetLocalAsset, so a copy under
    /// persistentDataPath/UpdateAssets wins. Blank lines are skipped; a later row with the same key
    /// replaces the earlier one. A missing file gives an empty table.
    /// </summary>
    protected static Dictionary<int, T> LoadTextTable<T>(string path) where T : MetaDataBase, new()
    {
        var dict = new Dictionary<int, T>();
        WWW www = GlobalTools.GetLocalAsset(path);
        while (!www.isDone) { }
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("LoadTextTable " + path + ": " + www.error);
            return dict;
        }
        string text = www.text.TrimStart('\uFEFF');
        www.Dispose();
        foreach (string raw in text.Split('\n'))
        {
            string line = raw.TrimEnd('\r');
            if (line.Trim().Length == 0)
            {
                continue;
            }
            T row = new T();
            dict[row.LoadText(line)] = row;
        }
        return dict;
    }
}
