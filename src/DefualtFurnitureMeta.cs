/*
 * Parses furniture rows from tab-separated text, each a furniture id, a default furniture id, a
 * name and a size, and stores them in a static dictionary reached through Get and GetAll after
 * Reload.
 */
using System.Collections.Generic;
using UnityEngine;

public class DefualtFurnitureMeta : MetaDataBase
{

    public int FurnitureID;
    public int DefualtFurnitureID;
    public string DefualtFurnitureName;
    public Vector3 DefualtFurnitureSize;

    static Dictionary<int, DefualtFurnitureMeta> s_dict;

    public static void Reload(string path){s_dict = LoadTextTable<DefualtFurnitureMeta>(path);}

    public static DefualtFurnitureMeta Get(int id){DefualtFurnitureMeta d = null;if(s_dict != null)s_dict.TryGetValue(id, out d);return d;}

    public static IEnumerable<DefualtFurnitureMeta> GetAll()
    {
        return s_dict.Values;
    }

    public override int LoadText(string line)
    {
        var segs = line.Split('\t');
        int index = 1;
        FurnitureID = int.Parse(segs[index++]);
        DefualtFurnitureID = int.Parse(segs[index++]);
        DefualtFurnitureName = segs[index++];

        // The size is one cell of three comma-separated floats in x,y,z order, parsed with the
        // current culture; fewer than three parts throws IndexOutOfRangeException, and any extra
        // parts are ignored.
        var size = segs[index++].Split(',');
        DefualtFurnitureSize = new Vector3(float.Parse(size[0]), float.Parse(size[1]), float.Parse(size[2]));

        // Rows are looked up by DefualtFurnitureID, not by FurnitureID.
        return DefualtFurnitureID;
    }

}
