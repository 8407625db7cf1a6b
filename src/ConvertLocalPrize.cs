/*
 * Fetches store prices for a fixed set of product ids once and caches them in PlayerPrefs under
 * "LocalPrizeInfo_". Init skips the query when that key already exists. Otherwise InitLocalPrize
 * subscribes to ZalreVexAndriodMgr's success and fail events and sends one query. If the first
 * reply has fewer than priceCount entries, a second query for rechargeList1 is sent and its
 * entries are appended. Each entry is split into price and key, saved as JSON, and the callback
 * stored by Init is invoked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using XLua;

[ReflectionUse]
[Hotfix]
public class ConvertLocalPrize : MonoBehaviour
{
    /// <summary>
    /// Set in Awake only when empty, and cleared in OnDestroy only by the instance that holds it.
    /// </summary>
    public static ConvertLocalPrize Instance { get; private set; }

    private List<String> rechargeList;
    /// <summary>
    /// 原有渠道数的商品name
    /// </summary>
    private List<String> rechargeList1;

    /// <summary>
    /// Entries from the price replies, each read later as "price:key"; on a second pass, new
    /// entries are appended to the first reply's.
    /// </summary>
    private List<String> prizeList;

    /// <summary>
    /// 充值商品的数量
    /// </summary>
    private int priceCount = 12;
    /// <summary>
    /// 是否安卓渠道商品数不够,需要重新走一个流程
    /// </summary>
    private bool isAndroidRepeat;

    /// <summary>
    /// Stored by Init and invoked when the flow ends: cache already present, query failed, or
    /// prices saved.
    /// </summary>
    private Action callback;

    public void Init(Action callback = null)
    {
        this.callback = callback;

        rechargeList = new List<string>()
        {
            "com.aldazo.myshoppingmall.iap.android.item1",
            "com.aldazo.myshoppingmall.iap.android.item15",
            "com.aldazo.myshoppingmall.iap.android.item2",
            "com.aldazo.myshoppingmall.iap.android.item20",
            "com.aldazo.myshoppingmall.iap.android.item3",
            "com.aldazo.myshoppingmall.iap.android.item31",
            "com.aldazo.myshoppingmall.iap.android.item32",
            "com.aldazo.myshoppingmall.iap.android.item33",
            "com.aldazo.myshoppingmall.iap.android.item34",
            "com.aldazo.myshoppingmall.iap.android.item35",
            "com.aldazo.myshoppingmall.iap.android.item36",
            "com.aldazo.myshoppingmall.iap.android.item37",
            "com.aldazo.myshoppingmall.iap.android.item38",
            "com.aldazo.myshoppingmall.iap.android.item39",
            "com.aldazo.myshoppingmall.iap.android.item4",
            "com.aldazo.myshoppingmall.iap.android.item40",
            "com.aldazo.myshoppingmall.iap.android.item41",
            "com.aldazo.myshoppingmall.iap.android.item42",
            "com.aldazo.myshoppingmall.iap.android.item5",
            "com.aldazo.myshoppingmall.iap.android.item6",
        };

        rechargeList1 = new List<String>()
        {
            "com.aldazo.myshoppingmall.iap.android.item7"
        };

        // Only the key's presence is checked, so a saved record is reused and never refreshed
        // here.
        if (!PlayerPrefs.HasKey("LocalPrizeInfo_"))
        {
            InitLocalPrize(rechargeList);
        }
        else
        {
            callback?.Invoke();
        }
    }

    /// <summary>
    /// Handlers are attached before the query is sent so the reply is caught. Ids are joined with
    /// '-', so ["a","b"] gives "a-b"; strList[0] is read with no check, so the list needs at least
    /// one id.
    /// </summary>
    private void InitLocalPrize(List<String> strList)
    {
        AddEventPrize();

        var rechargeStr = strList[0];

        for (int i = 1; i < strList.Count; i++)
        {
            rechargeStr += "-" + strList[i];
        }

        ZalreVexAndriodMgr.Instance.QuerySkuLocalPrice(rechargeStr);
    }

    private void LocalPrizeSuccess(String str)
    {
        // Detaching first means a reply is handled once, and the next InitLocalPrize does not
        // attach the handlers twice.
        DelEventPrize();

        if (isAndroidRepeat)
        {
            var tem = str.Split('-').ToList();
            prizeList.AddRange(tem);
        }
        else
        {
            prizeList = str.Split('-').ToList();
        }

        // For example, 10 entries against priceCount 12 triggers the second query. After it,
        // isAndroidRepeat is true, so the entries are saved whatever the count.
        if (priceCount > prizeList.Count && !isAndroidRepeat)
        {
            isAndroidRepeat = true;
            InitLocalPrize(rechargeList1);
        }
        else
        {
            InitPrizeInfo(prizeList);
        }
    }

    /// <summary>
    /// A failure on either query ends the flow with nothing saved, including entries from an
    /// earlier successful first query.
    /// </summary>
    private void LocalPrizeFail(String str)
    {
        DelEventPrize();

        callback?.Invoke();
    }
    
    /// <summary>
    /// 存储价格信息到本地，购买流程使用
    /// </summary>
    private void InitPrizeInfo(List<String> strList)
    {
        var tem = PlayerPrefs.GetString("LocalPrizeInfo_", string.Empty);
        var info = JsonUtility.FromJson<LocalPrizeClass>(tem);

        if (info == null)
        {
            info = new LocalPrizeClass();
            info.key = new List<String>();
            info.price = new List<String>();
        }

        // An entry "X:Y" stores key Y and price X at the same index in both lists. An entry with
        // no ':' makes ty[1] throw.
        for (int i = 0; i < strList.Count; i++)
        {
            var ty = strList[i].Split(':').ToArray();
            info.key.Add(ty[1]);
            info.price.Add(ty[0]);
        }

        tem = JsonUtility.ToJson(info);
        PlayerPrefs.SetString("LocalPrizeInfo_", tem);

        callback?.Invoke();
    }

    private void AddEventPrize()
    {
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceSucceed += LocalPrizeSuccess;
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceFail += LocalPrizeFail;
    }

    private void DelEventPrize()
    {
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceSucceed -= LocalPrizeSuccess;
        ZalreVexAndriodMgr.Instance.OnQuerySkuLocalPriceFail -= LocalPrizeFail;
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}

/// <summary>
/// Serializable so JsonUtility can write and read it; key[i] and price[i] form one pair.
/// </summary>
[Serializable]
public class LocalPrizeClass
{
    public List<String> key;
    public List<String> price;
}
