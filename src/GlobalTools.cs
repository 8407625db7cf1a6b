using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public static class GlobalTools
{  
    public static bool IsRecharge = true;//首充标识

    /// <summary>
    /// Filled lazily by IsInStreaming and then kept for the rest of the process, so the manifest is
    /// read only once.
    /// </summary>
    private static ProjectManifest proJson;//streamingAssets下项目文件清单

    /// <summary>
    /// 获取本地资源
    /// </summary>
    /// <param name="Path"></param>
    /// <returns></returns>
    public static WWW GetLocalAsset(string Path, bool IsUsePersistentPath = true)
    {
        string tmpPath = Application.persistentDataPath + "/UpdateAssets/" + Path;
        if (File.Exists(tmpPath) && IsUsePersistentPath)
        {
            return new WWW("file://" + tmpPath);
        }

        return new WWW(Application.streamingAssetsPath + "/" + Path);
    }
    /// <summary>
    /// 加载图片
    /// </summary>
    public static Texture2D LoadImg(string imgName, string format = ".png")
    {
        string imgPath = imgName + format;
        WWW web = GlobalTools.GetLocalAsset(imgPath);
        // Spins on the calling thread until the request completes, so the texture is already
        // loaded when it is returned.
        while (!web.isDone) { }
        return web.texture;
    }

    /// <summary>
    /// 调试打印
    /// </summary>
    public static void DebugLog(object Message, int Type = 1)
    {
        if (Type == 1)
        {
            
        }
        else if (Type == 2)
        {
            
        }
        else if (Type == 3)
        {
            
        }
    }

    /// <summary>
    /// 缓存下载
    /// </summary>
    /// <returns></returns>
    public static WWW LoadFromCacheOrDownload(string url, string localPath, bool isStreaming = false)
    {
        // Lookup order is the persistent root, then its AssetsPack folder, then streaming assets
        // if the manifest lists the file, then the remote url, and finally none.png. For example,
        // if "a/b.png" exists nowhere locally and url is set, the file is downloaded from url.
        string localUrl = Application.persistentDataPath + "/" + localPath;
        string assetspackPath = Application.persistentDataPath + "/AssetsPack/" + localPath;
        string streamingFile = Application.streamingAssetsPath + "/" + localPath;
        if (File.Exists(localUrl))
        {
            return new WWW("file://" + localUrl);
        }
        else if (File.Exists(assetspackPath))
        {
            return new WWW("file://" + assetspackPath);
        }
        else if (IsInStreaming(localPath))
        {
            return new WWW(streamingFile);
        }
        else if (!string.IsNullOrEmpty(url))
        {
            return new WWW(url);
        }
        else
        {
            return GetLocalAsset("none.png");
        }    
    }

    /// <summary>
    /// Uses the same local lookup order as LoadFromCacheOrDownload but never consults a url. It
    /// returns true as soon as any local source has the file.
    /// </summary>
    public static bool LoadFromCacheOrDownload2(string localPath)
    {
        string localUrl = Application.persistentDataPath + "/" + localPath;
        string assetspackPath = Application.persistentDataPath + "/AssetsPack/" + localPath;
        string streamingFile = Application.streamingAssetsPath + "/" + localPath;
        if (File.Exists(localUrl))
        {
            return true;
        }
        else if (File.Exists(assetspackPath))
        {
            return true;
        }
        else if (IsInStreaming(localPath))
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    //是否在streaming中
    public static bool IsInStreaming(string filePath)
    {
        // The first call loads the manifest synchronously through GetLocalAsset, so an
        // UpdateAssets copy of Project.manifest takes precedence over the streamed one.
        if (proJson == null)
        {
            WWW proWww = GetLocalAsset("Project.manifest");
            while (!proWww.isDone) { }//WWW同步了

            proJson = JsonUtility.FromJson<ProjectManifest>(proWww.text);
            proWww.Dispose();
        }

        bool isIn = false;
        // The match is an exact, case-sensitive string comparison, so filePath must be written
        // exactly as the manifest's FileName entries are.
        foreach (ManifestAsset item in proJson.Assets)
        {
            if (item.FileName == filePath)
            {
                isIn = true;
                break;
            }
        }

        return isIn;
    }

    /// <summary>
    /// 本地持久化资源
    /// </summary>
    /// <param name="localPath"></param>
    /// <param name="bytes"></param>
    public static void SaveCache(string localPath, byte[] bytes)
    {
        // Null bytes are ignored. Missing parent folders are created first. An existing file is
        // never overwritten, so the first saved copy stays.
        if (bytes != null)
        {
            string localUrl = Application.persistentDataPath + "/" + localPath;
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(localUrl));
            if (!File.Exists(localUrl))
            {
                File.WriteAllBytes(localUrl, bytes);
            }
        }
    }
    public static void SaveCache(string localPath, WWW www)
    {
        // Only a finished request is written, and as with the byte overload an existing file is
        // left untouched.
        if(www.isDone)
        {
            string localUrl = Application.persistentDataPath + "/" + localPath;
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(localUrl));
            if (!File.Exists(localUrl))
            {
                File.WriteAllBytes(localUrl, www.bytes);
            }
        }
    }
        
    /// <summary>
    /// Picks the largest whole unit and truncates with integer division. For example, 200000000 ms
    /// gives 2 plus text 11086, and 90000000 ms gives "1" plus text 11085. Anything under 120000
    /// ms, including zero or negative values, gives "1" plus text 11081.
    /// </summary>
    public static string CountDown(long timestamp)
    {
        string str = null;
        if (timestamp >= 172800000)
        {
            str = string.Format("{0}{1}", timestamp / 86400000, TextContentMeta.GetText(11086));
        }
        else if (timestamp >= 86400000 && timestamp < 172800000)
        {
            str = string.Format(@"1{0}", TextContentMeta.GetText(11085));
        }
        else if (timestamp >= 7200000 && timestamp < 86400000)
        {
            str = string.Format(@"{0}{1}", timestamp / 3600000, TextContentMeta.GetText(11084));
        }
        else if (timestamp >= 3600000 && timestamp < 7200000)
        {
            str = string.Format(@"1{0}", TextContentMeta.GetText(11083));
        }
        else if (timestamp >= 120000 && timestamp < 3600000)
        {
            str = string.Format(@"{0}{1}", timestamp / 60000, TextContentMeta.GetText(11082));
        }
        else
        {
            str = string.Format(@"1{0}", TextContentMeta.GetText(11081));
        }
        return str;
    }
    
    
    
    
    //战力倒计时改为天、小时
    public static string InitTime(long timestamp)
    {
        // Same truncation with fixed suffixes. For example, 5400000 ms gives "1h" and 172799999 ms
        // gives "1d"; anything under one minute gives "<1m".
        string str = null;
        if (timestamp >= 86400000)
        {
            str = string.Format(@"{0}d", (long)(timestamp / 86400000));
        }
        else if (timestamp >= 3600000 && timestamp < 86400000)
        {
            str = string.Format(@"{0}h", (long)(timestamp / 3600000));
        }
        else if (timestamp >= 60000 && timestamp < 3600000)
        {
            str = string.Format(@"{0}m", (long)(timestamp / 60000));
        }
        else
        {
            str = "<1m";
        }
        return str;
    }
    
    /// <summary>
    /// Under a day it shows a count like CountDown but with different bounds, so 150000 ms gives 2
    /// plus text 11082. From one day upward it instead formats workTime as UTC milliseconds since
    /// 1970.
    /// </summary>
    public static string InitTime2(long workTime, long timestamp)
    {
        string str = null;
        if (timestamp <= 60000)
        {
            str = string.Format(@"1{0}", TextContentMeta.GetText(11081));
        }
        else if (timestamp < 3600000)
        {
            str = string.Format(@"{0}{1}", (long)(timestamp / 60000), TextContentMeta.GetText(11082));
        }
        else if (timestamp < 7200000)
        {
            str = string.Format(@"1{0}", TextContentMeta.GetText(11083));
        }
        else if (timestamp < 86400000)
        {
            str = string.Format(@"{0}{1}", (long)(timestamp / 3600000), TextContentMeta.GetText(11084));
        }
        else
        {
            DateTime dateTimeFormat = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // For example, workTime 0 gives "Jan 01 at 00:00". The month abbreviation follows the
            // current culture.
            string hour = dateTimeFormat.AddMilliseconds(workTime).ToString("HH:mm");
            string day = dateTimeFormat.AddMilliseconds(workTime).ToString("MMM dd");
            str = string.Format("{0} at {1}", day, hour);

        }
        return str;
    }
    //深拷贝
    public static T DeepCopy<T>(T obj)
    {
        // Round-trips the object through BinaryFormatter, so obj and everything it references must
        // be marked Serializable or Serialize throws.
        object retval;
        using (MemoryStream ms = new MemoryStream())
        {
            //序列化成流
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            bf.Serialize(ms, obj);
            // The stream must be rewound after writing, or Deserialize would start reading at the
            // end.
            ms.Seek(0, SeekOrigin.Begin);
            //反序列化成对象
            retval = bf.Deserialize(ms);
            ms.Close();
        }
        return (T)retval;
    }

    public static string FilterEmoji(string str)
    {
        // \p{Cs} matches UTF-16 surrogate halves, so this strips every character outside the Basic
        // Multilingual Plane. That covers most emoji, while emoji encoded inside that plane stay.
        string value = Regex.Replace(str, @"\p{Cs}", string.Empty);
        return value;
    }

    public static bool IsBanned()
    {
        // Both times are milliseconds. For example, 90061000 ms left breaks down to 1 day, 1 hour,
        // 1 minute and 1 second. The popup is shown before returning true.
        if (PlayerData.Instance.BanEndTime > NetWork.Instance.Timestamp)
        {
            long leftTime = PlayerData.Instance.BanEndTime - NetWork.Instance.Timestamp;
            long day = leftTime / (1000 * 3600 * 24);
            long hour = (leftTime % (1000 * 3600 * 24)) / (1000 * 3600);
            long minute = (leftTime % (1000 * 3600)) / (1000 * 60);
            long second = (leftTime % (1000 * 60)) / 1000;
            CommonPopupMgr.Instance.ShowPopup(TextContentMeta.GetText(13154), string.Format(TextContentMeta.GetText(13155), day, hour, minute, second), TextContentMeta.GetText(12001), null, null);
            return true;
        }
        return false;
    }

    public static string GetLocalPrize(string rechargeItem)
    {
        // The stored JSON holds two parallel lists, key and price, where the price for key[i] is
        // price[i]. A missing record or an empty key list returns null.
        string localPriceInfo = PlayerPrefs.GetString("LocalPrizeInfo_", string.Empty);
        LocalPrizeClass localPrizeClass = JsonUtility.FromJson<LocalPrizeClass>(localPriceInfo);
        if (localPrizeClass == null || localPrizeClass.key.Count == 0)
        {
            return null;
        }

        int index = -1;
        // A linear search where the first matching key wins. Its index is used directly in price,
        // which relies on the two lists staying the same length.
        for (int i = 0; i < localPrizeClass.key.Count; i++)
        {
            if (localPrizeClass.key[i].Equals(rechargeItem))
            {
                index = i;
                break;
            }
        }
        if (index != -1)
        {
            return localPrizeClass.price[index];
        }
        else
        {
            return null;
        }
    }

    public static void SetLocalPrize(string rechargeItem,string localPrize)
    {
        string localPriceInfo = PlayerPrefs.GetString("LocalPrizeInfo_", string.Empty);
        LocalPrizeClass localPrizeClass = JsonUtility.FromJson<LocalPrizeClass>(localPriceInfo);
        // With no stored record, a fresh one with empty lists is created, so the first call always
        // appends.
        if(localPrizeClass == null)
        {
            localPrizeClass = new LocalPrizeClass();
            localPrizeClass.key = new List<string>();
            localPrizeClass.price = new List<string>();
        }
        bool isContains = false;
        // An existing key has its price replaced in place. A new key is appended to both lists
        // together, which keeps the indexes aligned.
        for(int i=0;i< localPrizeClass.key.Count; i++)
        {
            if (localPrizeClass.key[i].Equals(rechargeItem))
            {
                localPrizeClass.price[i] = localPrize;
                isContains = true;
                break;
            }
        }

        if (!isContains)
        {
            localPrizeClass.key.Add(rechargeItem);
            localPrizeClass.price.Add(localPrize);
        }
        // The whole record is re-serialized and written back under the same PlayerPrefs key on
        // every call.
        localPriceInfo=JsonUtility.ToJson(localPrizeClass);
        PlayerPrefs.SetString("LocalPrizeInfo_", localPriceInfo);
    }
}
