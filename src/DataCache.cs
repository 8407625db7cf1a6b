/*
 * Keeps client-side caches behind one lazily created instance: works by id, per-user paged works
 * lists, a global feed split into time-ordered segments, recently used furniture ids, account
 * records and message read states. Each feed request goes to "info_feed" with a NormalInfoSend
 * whose msg is a colon-joined triple. Each reply handler parses a FeedListBack, stores its
 * accounts, wraps and caches the feeds through AddWorks, updates paging state and then calls the
 * callback saved by the request. Recent models and read states are also saved to PlayerPrefs under
 * keys suffixed with the user id, and are reloaded lazily after CleanCache drops them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
[XLua.ReflectionUse]
public class DataCache
{
    /// <summary>
    /// Created on the first read of Instance.
    /// </summary>
    private static DataCache instance;
    private Dictionary<long, Feed1Bean> allWorksDic; //全局缓存的作品信息(缓存上线)
    /// <summary>
    /// Shared by LoadWorkList and NextWorkList, so whichever was called last receives the next
    /// reply.
    /// </summary>
    private System.Action<IEnumerable<Feed1Bean>> callbackWorkList; //作品回调
    /// <summary>
    /// Paging state per user id; created lazily and set to null by CleanPersonWorks.
    /// </summary>
    private Dictionary<long, PersonWorks> worksDic;
    /// <summary>
    /// User id of the latest LoadWorkList or NextWorkList request; the reply handlers write into
    /// worksDic under this key when the reply arrives.
    /// </summary>
    private long worksKey;
    /// <summary>
    /// worksType sent by the last LoadWorkList request; it starts at 1, the default worksType. A
    /// cached list is returned only while the requested type equals it.
    /// </summary>
    private int sendValue;
    /// <summary>
    /// When set by LoadWorkList, the cache is bypassed and an empty reply clears the user's feeds.
    /// </summary>
    private bool isUserCenter;

    /// <summary>
    /// Cursor for one user's works: index and minTime (time of the last item of the latest
    /// non-empty page) go back to the server in NextWorkList, and feeds holds the items loaded so
    /// far.
    /// </summary>
    private class PersonWorks
    {
        public int index;
        public long minTime;
        public List<Feed1Bean> feeds;
    }

    /// <summary>
    /// One contiguous segment of the global feed: maxTime is its first item's time, minTime its
    /// last item's, and index is the server cursor for fetching older items.
    /// </summary>
    private class WorkList
    {
        public int index;
        public long maxTime;
        public long minTime;
        public List<Feed1Bean> feeds;
    }

    public DataCache()
    {
        // The other caches are created lazily.
        allWorksDic = new Dictionary<long, Feed1Bean>();
        sendValue = 1;

        playerInfoPool = new Dictionary<long, AccountBean>();
    }

    public static DataCache Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new DataCache();
            }
            return instance;
        }
    }

    /// <summary>
    /// 添加作品信息
    /// </summary>
    public void AddWorks(Feed1Bean bean)
    {
        // meta is used only for missions other than 10000. For mission 10000 the remainder is
        // works.time + 93,600,000 - NetWork.Instance.Timestamp; e.g. time 1,000,000 and timestamp
        // 95,000,000 give -400,000, so isClearing is true.
        MissionMeta meta = MissionMeta.Get(bean.works.missionId);
        long time;
        if(bean.works.missionId == 10000)
        {
            time = bean.works.time + 26 * 60 * 60 * 1000 - NetWork.Instance.Timestamp;
        }
        else
        {
            time = meta.GetVoteTimeRemaining();
        }
        bean.isClearing = time <= 0;

        // An existing entry is replaced, so the latest bean for an id wins with a freshly computed
        // isClearing.
        if (allWorksDic.ContainsKey(bean.worksId))
        {
            allWorksDic[bean.worksId] = bean;
        }
        else
        {
            allWorksDic.Add(bean.worksId, bean);
        }
    }

    public void AddWorks(IEnumerable<Feed1Bean> beans)
    {
        // A duplicate id later in the sequence overwrites the earlier bean.
        foreach (Feed1Bean bean in beans)
        {
            AddWorks(bean);
        }
    }

    /// <summary>
    /// 获取作品信息
    /// </summary>
    public Feed1Bean GetWorks(long id)
    {
        // Null when the id was never cached.
        Feed1Bean retVal = null;
        if (allWorksDic.ContainsKey(id))
        {
            retVal = allWorksDic[id];
        }
        return retVal;
    }

    /// <summary>
    /// 加载关注作品信息
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="callback"></param>
    /// <param name="isUserCenter">是否为个人中心</param>
    public void LoadWorkList(long userId, System.Action<IEnumerable<Feed1Bean>> callback, int worksType = 1, bool isUserCenter = false)
    {
        // Stored on the instance because LoadWorkListBack reads them when the reply arrives.
        callbackWorkList = callback;
        worksKey = userId;
        this.isUserCenter = isUserCenter;
        if (worksDic == null)
        {
            worksDic = new Dictionary<long, PersonWorks>();
        }

        // A user seen for the first time always goes to the server. A known user is served from
        // the cache only outside the user centre and when worksType equals the last requested
        // type; otherwise the request is sent again.
        if (!worksDic.ContainsKey(userId))
        {
            worksDic.Add(userId, new PersonWorks());
        }
        else if (!isUserCenter && sendValue == worksType)
        {
            List<Feed1Bean> beans = new List<Feed1Bean>();
            // feeds is null until a reply brings items, and then the callback gets an empty list.
            // Each item is swapped for the bean in allWorksDic when one exists, so values
            // refreshed by later AddWorks calls are returned.
            for (int i = 0; worksDic[worksKey].feeds != null && i < worksDic[worksKey].feeds.Count; i++)
            {
                Feed1Bean feed = worksDic[worksKey].feeds[i];
                beans.Add(GetWorks(feed.worksId) != null ? GetWorks(feed.worksId) : feed);
            }
            callbackWorkList(beans);
            return;
        }
        

        // Recorded before sending so the next call can compare against it; zero time and zero
        // index in the triple ask for the first page.
        sendValue = worksType;
        NormalInfoSend normalInfo = new NormalInfoSend()
        {
            value = sendValue,
            msg = string.Format("{0}:{1}:{2}", userId, 0, 0)
        };

        string json = JsonUtility.ToJson(normalInfo);
        NetWork.Instance.NetWortRequest("info_feed", json, LoadWorkListBack);
    }

    /// <summary>
    /// 加载关注作品信息回调
    /// </summary>
    /// <param name="back"></param>
    private void LoadWorkListBack(BackBean back)
    {
        FeedListBack feedList = JsonUtility.FromJson<FeedListBack>(back.back);
        SetPlayerList(feedList.accounts.ToList());

        List<Feed1Bean> beans = new List<Feed1Bean>();
        foreach (FeedBean bean in feedList.feeds)
        {
            beans.Add(new Feed1Bean(bean));
        }
        AddWorks(beans);

        // The server cursor is stored even when the page is empty.
        worksDic[worksKey].index = feedList.index;
        // A non-empty reply replaces the user's feeds with this first page, and minTime takes its
        // last item's time to anchor NextWorkList. An empty reply keeps the old feeds unless it
        // came from the user centre.
        if (beans.Count > 0)
        {
            worksDic[worksKey].minTime = beans[beans.Count - 1].works.time;
            worksDic[worksKey].feeds = beans;
        }
        else if(beans.Count <= 0 && isUserCenter)
        {
            worksDic[worksKey].feeds = null;
        }
        callbackWorkList(beans);
    }

    /// <summary>
    /// 加载关注作品信息
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="callback"></param>
    public void NextWorkList(long userId, System.Action<IEnumerable<Feed1Bean>> callback,int worksType = 1)
    {
        // Expects worksDic to hold userId from an earlier LoadWorkList or AddSelfWorks; e.g. user
        // 42 with minTime 1700 and index 3 sends "42:1700:3".
        callbackWorkList = callback;
        worksKey = userId;

        NormalInfoSend normalInfo = new NormalInfoSend()
        {
            value = worksType,
            msg = string.Format("{0}:{1}:{2}", userId, worksDic[userId].minTime, worksDic[userId].index)
        };

        string json = JsonUtility.ToJson(normalInfo);
        NetWork.Instance.NetWortRequest("info_feed", json, NextWorkListBack);
    }

    /// <summary>
    /// 加载关注作品信息回调
    /// </summary>
    /// <param name="back"></param>
    private void NextWorkListBack(BackBean back)
    {
        FeedListBack feedList = JsonUtility.FromJson<FeedListBack>(back.back);
       
        SetPlayerList(feedList.accounts.ToList());

        List<Feed1Bean> beans = new List<Feed1Bean>();
        foreach (FeedBean bean in feedList.feeds)
        {
            beans.Add(new Feed1Bean(bean));
        }
        AddWorks(beans);

        // index updates even on an empty page, but minTime advances only when items arrive.
        worksDic[worksKey].index = feedList.index;
        if(beans.Count > 0)
        {
            worksDic[worksKey].minTime = beans[beans.Count - 1].works.time;
            // feeds is null here when no earlier load returned items, so an empty list is used.
            if (worksDic[worksKey].feeds == null)
            {
                worksDic[worksKey].feeds = new List<Feed1Bean>();
            }
            // Items whose worksId is already cached are dropped before appending, so feeds gets no
            // duplicates from overlapping pages and the callback receives only new items.
            beans.RemoveAll((x) =>
            {
                return worksDic[worksKey].feeds.Exists((y) =>
                {
                    return y.worksId == x.worksId;
                });
            });
            worksDic[worksKey].feeds.AddRange(beans);
        }
        
        callbackWorkList(beans);
    }

    /// <summary>
    /// 添加自身作品信息
    /// </summary>
    public void AddSelfWorks(Feed1Bean bean)
    {
        // The new work goes in front of any cached feeds; a user without an entry gets a list
        // holding just this work.
        List<Feed1Bean> beans = new List<Feed1Bean>();
        beans.Add(bean);
        if (worksDic == null)
        {
            worksDic = new Dictionary<long, PersonWorks>();
        }

        if (!worksDic.ContainsKey(PlayerData.Instance.UserId))
        {
            worksDic.Add(PlayerData.Instance.UserId, new PersonWorks());
        }
        else if (worksDic[PlayerData.Instance.UserId].feeds != null)
        {
            beans.AddRange(worksDic[PlayerData.Instance.UserId].feeds);
        }
        worksDic[PlayerData.Instance.UserId].feeds = beans;

        // Also cached by id so GetWorks returns the same bean.
        AddWorks(bean);
    }

    /// <summary>
    /// 清除个人作品信息
    /// </summary>
    private void CleanPersonWorks()
    {
        // The next LoadWorkList for any user therefore queries the server.
        worksDic = null;
        worksKey = 0;
    }

    /// <summary>
    /// 刷新所有作品信息
    /// </summary>
    /// <param name="callback"></param>
    public void RefresAllWorkList(System.Action<IEnumerable<Feed1Bean>> callback)
    {
        callbackAllWorkList = callback;

        // The triple carries the current segment's maxTime, or 0 before any segment exists; e.g.
        // maxTime 5000 gives "0:5000:0".
        NormalInfoSend normalInfo = new NormalInfoSend()
        {
            value = 0,
            msg = string.Format("0:{0}:0", allWorkList == null ? 0 : allWorkList[allWorkListIndex].maxTime)
        };

        string json = JsonUtility.ToJson(normalInfo);
        NetWork.Instance.NetWortRequest("info_feed", json, RefresAllWorkListBack);
    }

    /// <summary>
    /// 刷新所有作品信息回调
    /// </summary>
    /// <param name="back"></param>
    private void RefresAllWorkListBack(BackBean back)
    {
        FeedListBack feedList = JsonUtility.FromJson<FeedListBack>(back.back);

        SetPlayerList(feedList.accounts.ToList());

        List<Feed1Bean> beans = new List<Feed1Bean>();
        foreach (FeedBean bean in feedList.feeds)
        {
            beans.Add(new Feed1Bean(bean));
        }
        AddWorks(beans);

        // Recommended items are flagged isSystem and are not added to allWorksDic.
        List<Feed1Bean> recs = new List<Feed1Bean>();
        foreach (FeedBean bean in feedList.recs)
        {
            Feed1Bean tem = new Feed1Bean(bean);
            tem.isSystem = true;
            recs.Add(tem);
        }

        // With no segments yet, a non-empty reply becomes the first segment; an empty one leaves
        // allWorkList null, so the next refresh sends time 0 again.
        if (allWorkList == null)
        {
            if (beans.Count > 0)
            {
                WorkList workList = new WorkList();
                workList.index = feedList.index;
                workList.maxTime = beans[0].works.time;
                workList.minTime = beans[beans.Count - 1].works.time;
                workList.feeds = beans;

                allWorkList = new List<WorkList>();
                allWorkList.Add(workList);
            }
            AddSystemFeeds(beans, recs);
        }
        else if(beans.Count <= 0)
        {
            // An empty refresh shows the current segment unchanged, with the recommended items.
            AddSystemFeeds(allWorkList[allWorkListIndex].feeds, recs);
        }
        else if (beans.Count >= 21 && allWorkList[allWorkListIndex].maxTime < beans[20].works.time)
        {
            WorkList workList = new WorkList();
            workList.index = feedList.index;
            workList.maxTime = beans[0].works.time;
            workList.minTime = beans[beans.Count - 1].works.time;
            workList.feeds = beans;

            allWorkList.Add(workList);
            allWorkListIndex++;
            AddSystemFeeds(beans, recs);
        }
        else
        {
            // Otherwise cached items at the front with time at or above the reply's oldest time
            // are removed and the rest are appended behind the reply; maxTime and index take the
            // reply's values, minTime is kept. E.g. cached 90,80,70 and reply 100,85 give
            // 100,85,80,70.
            WorkList workList = allWorkList[allWorkListIndex];
            while (workList.feeds.Count > 0 && workList.feeds[0].works.time >= beans[beans.Count - 1].works.time)
            {
                workList.feeds.RemoveAt(0);
            }
            workList.index = feedList.index;
            workList.maxTime = beans[0].works.time;
            beans.AddRange(workList.feeds);
            workList.feeds = beans;
            AddSystemFeeds(beans, recs);
        }
    }

    /// <summary>
    /// Up to two recommended items go first, then the feeds. From the third on, the extras are
    /// merged into a copy of the feeds sorted newest first; e.g. recs r1,r2,r3 with r3 at 75 and
    /// feeds 80,70 give r1,r2,80,75,70. systemFeeds itself is modified and passed on.
    /// </summary>
    private void AddSystemFeeds(List<Feed1Bean> feeds, List<Feed1Bean> systemFeeds)
    {
        if (systemFeeds.Count <= 0)
        {
            callbackAllWorkList(feeds);
        }
        else if (systemFeeds.Count <= 2)
        {
            systemFeeds.AddRange(feeds);
            callbackAllWorkList(systemFeeds);
        }
        else
        {
            // A copy keeps recommended items out of the segment's own list.
            List<Feed1Bean> oList = new List<Feed1Bean>(feeds);
            while (systemFeeds.Count > 2)
            {
                oList.Add(systemFeeds[2]);
                systemFeeds.RemoveAt(2);
            }
            // Ordering by negated time gives newest first; OrderBy is stable, so equal times keep
            // their order.
            oList = oList.OrderBy(x => -x.works.time).ToList();
            systemFeeds.AddRange(oList);
            callbackAllWorkList(systemFeeds);
        }
    }

    //所有作品信息回调
    private System.Action<IEnumerable<Feed1Bean>> callbackAllWorkList;
    /// <summary>
    /// Null until a refresh returns items; allWorkListIndex points at the segment being shown.
    /// </summary>
    private List<WorkList> allWorkList;
    private int allWorkListIndex;

    /// <summary>
    /// 拉取所有作品信息
    /// </summary>
    /// <param name="callback"></param>
    public void LoadAllWorkList(System.Action<IEnumerable<Feed1Bean>> callback)
    {
        // Requests the page older than the current segment as "1:minTime:index", so a refresh must
        // already have created allWorkList.
        callbackAllWorkList = callback;

        NormalInfoSend normalInfo = new NormalInfoSend()
        {
            value = 0,
            msg = string.Format("1:{0}:{1}", allWorkList[allWorkListIndex].minTime, allWorkList[allWorkListIndex].index)
        };

        string json = JsonUtility.ToJson(normalInfo);
        NetWork.Instance.NetWortRequest("info_feed", json, LoadAllWorkListBack);
    }

    /// <summary>
    /// 拉取所有作品信息回调
    /// </summary>
    /// <param name="back"></param>
    private void LoadAllWorkListBack(BackBean back)
    {
        FeedListBack feedList = JsonUtility.FromJson<FeedListBack>(back.back);

        SetPlayerList(feedList.accounts.ToList());

        List<Feed1Bean> beans = new List<Feed1Bean>();
        foreach (FeedBean bean in feedList.feeds)
        {
            beans.Add(new Feed1Bean(bean));
        }
        AddWorks(beans);

        // Older items are appended to the current segment. If the previous segment's maxTime
        // reaches the new minTime, its leading items at or above that time are removed, the rest
        // appended, minTime taken from it if anything remains, and it is removed with the index
        // moved back one.
        if (beans.Count > 0)
        {
            WorkList workList = allWorkList[allWorkListIndex];
            workList.index = feedList.index;
            workList.minTime = beans[beans.Count - 1].works.time;
            workList.feeds.AddRange(beans);

            if (allWorkListIndex > 0 && allWorkList[allWorkListIndex - 1].maxTime >= workList.minTime)
            {
                while (allWorkList[allWorkListIndex - 1].feeds.Count > 0 && allWorkList[allWorkListIndex - 1].feeds[0].works.time >= workList.minTime)
                {
                    allWorkList[allWorkListIndex - 1].feeds.RemoveAt(0);
                }
                if (allWorkList[allWorkListIndex - 1].feeds.Count > 0)
                {
                    workList.minTime = allWorkList[allWorkListIndex - 1].minTime;
                }
                workList.feeds.AddRange(allWorkList[allWorkListIndex - 1].feeds);
                allWorkList.RemoveAt(allWorkListIndex - 1);
                allWorkListIndex--;
            }
        }

        // Only the newly fetched page goes to the callback, not the merged segment.
        callbackAllWorkList(beans);
    }

    /// <summary>
    /// 清除所有作品信息
    /// </summary>
    private void CleanAllWork()
    {
        allWorkList = null;
        allWorkListIndex = 0;
    }

    //最近使用模型缓存器
    private Dictionary<int, Queue<int>> recentlyModelDic; //<家具类型 , 家具ID>
    /// <summary>
    /// Called only synchronously inside GetRecently.
    /// </summary>
    private System.Action<List<int>> callbackRecently;
    /// <summary>
    /// JSON shapes for JsonUtility, which does not serialize dictionaries: one entry per furniture
    /// type with its ids in queue order.
    /// </summary>
    [System.Serializable]
    public class UseType
    {
        public int type;
        public int[] useIds;
    }

    [System.Serializable]
    public class UseTypes
    {
        public UseType[] useTypes;
    }

    /// <summary>
    /// 添加常用模型信息
    /// </summary>
    public void AddRecently(StockBean[] beans)
    {
        // Loads saved state first so the saved ids are kept when the map is rewritten below.
        if(recentlyModelDic == null)
        {
            InitRecentlyModel();
        }

        foreach (StockBean bean in beans)
        {
            // Ids are grouped by FurnitureMeta's type; an id already in its queue is not added
            // again, so first-use order is kept.
            FurnitureMeta meta = FurnitureMeta.Get(bean.id);
            if (recentlyModelDic.ContainsKey(meta.FurnitureTypeId))
            {
                if (!recentlyModelDic[meta.FurnitureTypeId].Contains(bean.id))
                {
                    recentlyModelDic[meta.FurnitureTypeId].Enqueue(bean.id);
                }
            }
            else
            {
                recentlyModelDic.Add(meta.FurnitureTypeId, new Queue<int>(ConfigMeta.Get(1).Cache3));
                recentlyModelDic[meta.FurnitureTypeId].Enqueue(bean.id);
            }
        }

        // The whole map is written to PlayerPrefs after every call, under a key per user id.
        List<UseType> useTypes = new List<UseType>();
        foreach(KeyValuePair<int, Queue<int>> kv in recentlyModelDic)
        {
            useTypes.Add(new UseType()
            {
                type = kv.Key,
                useIds = kv.Value.ToArray()
            });
        }

        UseTypes back = new UseTypes()
        {
            useTypes = useTypes.ToArray()
        };

        string json = JsonUtility.ToJson(back);
        PlayerPrefs.SetString(string.Format("RecentlyModel_{0}", PlayerData.Instance.UserId), json);
    }

    /// <summary>
    /// 获取常用模型信息
    /// </summary>
    public void GetRecently(int type, System.Action<List<int>> callback)
    {
        // The callback runs before returning; an unknown type yields an empty list.
        if (recentlyModelDic == null)
        {
            InitRecentlyModel();
        }
        callbackRecently = callback;
        Queue<int> retVal;
        recentlyModelDic.TryGetValue(type, out retVal);
        if(retVal == null)
        {
            retVal = new Queue<int>();
        }
        callbackRecently(retVal.ToList());
    }

    /// <summary>
    /// 获取常用模型信息
    /// </summary>
    public void GetRecently(int[] types, System.Action<List<int>> callback)
    {
        if (recentlyModelDic == null)
        {
            InitRecentlyModel();
        }
        callbackRecently = callback;
        // Ids are concatenated in the order of types; unknown types add nothing.
        List<int> retVal = new List<int>();
        foreach (int ty in types)
        {
            Queue<int> recently;
            recentlyModelDic.TryGetValue(ty, out recently);
            if(recently != null)
            {
                retVal.AddRange(recently);
            }
        }
        callbackRecently(retVal);
    }

    /// <summary>
    /// 初始化最近模型信息
    /// </summary>
    private void InitRecentlyModel()
    {
        // The map is created before reading, so with nothing saved it stays empty and later calls
        // do not reload.
        recentlyModelDic = new Dictionary<int, Queue<int>>();
        string json = PlayerPrefs.GetString(string.Format("RecentlyModel_{0}", PlayerData.Instance.UserId), string.Empty);
        if (!string.IsNullOrEmpty(json))
        {
            UseTypes back = JsonUtility.FromJson<UseTypes>(json);
            foreach (UseType ty in back.useTypes)
            {
                // Each saved type gets its queue rebuilt in saved order.
                recentlyModelDic[ty.type] = new Queue<int>(ConfigMeta.Get(1).Cache3);
                foreach(int id in ty.useIds)
                {
                    recentlyModelDic[ty.type].Enqueue(id);
                }
            }
        }
    }

    //用户缓存池
    private Dictionary<long, AccountBean> playerInfoPool;

    /// <summary>
    /// 添加用户缓存信息
    /// </summary>
    /// <param name="set"></param>
    public void SetPlayerList(AccountBean set)
    {
        SetPlayerList(new List<AccountBean>() { set });
    }

    /// <summary>
    /// 添加用户缓存信息
    /// </summary>
    /// <param name="set"></param>
    public void SetPlayerList(List<AccountBean> set)
    {
        // A record replaces any cached one, so later duplicates in the list win.
        for (int i = 0; i < set.Count; i++)
        {
            if (!playerInfoPool.ContainsKey(set[i].userId))
            {
                playerInfoPool.Add(set[i].userId, set[i]);
            }
            else
            {
                playerInfoPool[set[i].userId] = set[i];
            }
        }
    }

    /// <summary>
    /// 获取用户信息
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public AccountBean GetplayerInfo(long id)
    {
        AccountBean retVal;
        // Returns null for unknown ids and also for the current user's own id, even if cached.
        if (!playerInfoPool.ContainsKey(id) || id == PlayerData.Instance.UserId)
        {
            retVal = null;
        }
        else
        {
            retVal = playerInfoPool[id];
        }

        return retVal;
    }

    //消息红点判断
    private Dictionary<string, ReadMsg> readMsg;
    /// <summary>
    /// Set by InitReadMsg when nothing was saved and the player has at least one work; while set,
    /// GetMsgRed reports false, and SetReadState clears it.
    /// </summary>
    private bool isChange;
    public bool isMessage = false; //是否正在消息界面

    [System.Serializable]
    public class ReadMsg
    {
        public string id;//ID
        public long time;//这条信息的时间
        public bool isRead;//是否阅读(true(1)/false(0))
    }

    [System.Serializable]
    public class ReadMsgs
    {
        public ReadMsg[] readMsgs;
    }

    /// <summary>
    /// 是否需要红点提示
    /// </summary>
    public bool GetMsgRed()
    {
        // The dot shows when PlayerData.MsgTime is newer than the newest saved message time, and
        // never while isMessage is set; e.g. saved 300 and 500 with MsgTime 600 give true. With no
        // saved messages the threshold is 0.
        bool retVal = false;
        if (readMsg == null)
        {
            InitReadMsg();
        }

        if (!isChange)
        {
            long time = 0;
            if(readMsg.Values.Count != 0)
            {
                time = readMsg.Values.OrderBy(x => -x.time).Select(x => x.time).First();
            }

            retVal = PlayerData.Instance.MsgTime > time;
            if (isMessage)
            {
                retVal = false;
            }
        }

        return retVal;
    }

    /// <summary>
    /// 获取该信息的已读未读状态
    /// </summary>
    public bool GetReadState(MsgNewBean msg)
    {
        if (readMsg == null)
        {
            InitReadMsg();
        }

        // The sign must already be registered by InitReadState or SetReadState, or the dictionary
        // indexer throws KeyNotFoundException.
        return readMsg[msg.sign].isRead;
    }

    /// <summary>
    /// 设置该信息为已读
    /// </summary>
    public void SetReadState(MsgNewBean msg)
    {
        if (readMsg == null)
        {
            InitReadMsg();
        }
        // Reading a message ends the first-run suppression in GetMsgRed.
        if (isChange)
        {
            isChange = false;
        }

        // The bean is marked read too; the stored time also feeds the threshold in GetMsgRed.
        msg.state = 1;
        readMsg[msg.sign] = new ReadMsg()
        {
            id = msg.sign,
            time = msg.time,
            isRead = true
        };

        ReadMsgs readMsgs = new ReadMsgs()
        {
            readMsgs = readMsg.Values.ToArray()
        };
        string json = JsonUtility.ToJson(readMsgs);
        PlayerPrefs.SetString(string.Format("readMsg_{0}", PlayerData.Instance.UserId), json);
    }

    /// <summary>
    /// 初始该信息为已读
    /// </summary>
    public void InitReadState(MsgNewBean msg)
    {
        if (readMsg == null)
        {
            InitReadMsg();
        }

        // Existing entries take the message's state and time; state 1 means read, any other value
        // unread.
        if (readMsg.ContainsKey(msg.sign))
        {
            readMsg[msg.sign].isRead = msg.state == 1;
            readMsg[msg.sign].time = msg.time;
        }
        else
        {
            readMsg[msg.sign] = new ReadMsg()
            {
                id = msg.sign,
                time = msg.time,
                isRead = msg.state == 1
            };
        }

        ReadMsgs readMsgs = new ReadMsgs()
        {
            readMsgs = readMsg.Values.ToArray()
        };
        string json = JsonUtility.ToJson(readMsgs);
        PlayerPrefs.SetString(string.Format("readMsg_{0}", PlayerData.Instance.UserId), json);
    }

    /// <summary>
    /// 初始化已读缓存器
    /// </summary>
    private void InitReadMsg()
    {
        // isChange is reset each time the cache is rebuilt, e.g. after CleanCache.
        readMsg = new Dictionary<string, ReadMsg>();
        isChange = false;
        string json = PlayerPrefs.GetString(string.Format("readMsg_{0}", PlayerData.Instance.UserId), string.Empty);
        if (!string.IsNullOrEmpty(json))
        {
            ReadMsgs back = JsonUtility.FromJson<ReadMsgs>(json);
            foreach (ReadMsg msg in back.readMsgs)
            {
                readMsg[msg.id] = msg;
            }
        }
        else
        {
            // An empty record is saved, so later loads find data and do not set isChange again.
            ReadMsgs back = new ReadMsgs();
            string str = JsonUtility.ToJson(back);
            PlayerPrefs.SetString(string.Format("readMsg_{0}", PlayerData.Instance.UserId), str);
            if(PlayerData.Instance.GetWorksCount() >= 1)
            {
                //首次记录红点状态
                isChange = true;
            }
        }
    }

    // 上次竞赛证据
    private Dictionary<int, int> sceneDic;

    [System.Serializable]
    public class ScenePool
    {
        public int missionId;
        public List<int> sceneIds;
        public List<int> useIds;
        public List<int> agoIds;
    }

    public void InitType1()
    {
        ScenePool scenes = new ScenePool();
        sceneDic = new Dictionary<int, int>();
        List<MissionMeta> missions = MissionMeta.GetAll().Where(x => x.MissionId >= scenes.missionId).ToList();
        int count = scenes.sceneIds.Count;
        for (int i = 0; i < missions.Count && i < count; i++)
        {
            if(i < 5)
            {

            }
        }
    }

    /// <summary>
    /// Drops the works lists, global segments, recent models and read states so they reload from
    /// the server or PlayerPrefs when next used; allWorksDic and playerInfoPool are kept.
    /// </summary>
    public void CleanCache()
    {
        CleanPersonWorks();
        CleanAllWork();
        recentlyModelDic = null;
        readMsg = null;
    }
}
