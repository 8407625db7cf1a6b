/*
 * Places furniture models into the slots of a shop view. SelectModel checks that a piece fits and
 * updates purchase flags, then gets a prefab one of three ways: it instantiates one from an
 * in-memory cache, loads a disk-cached bundle in its own coroutine, or queues a download that one
 * serial coroutine works through in order. Finished loads pass through ModelWWWCheck or
 * ModelWWWCheck2, which turn the asset bundle into a prefab, cache it, and then either create the
 * scene object or cancel the slot. The modelCount placement counts are subtracted from the
 * player's stock to decide which pieces still need purchase. Init must run before any other call,
 * since every path reads the view it stores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using XLua;

/// <summary>
/// XLua attributes register the class for reflection use and let its methods be patched from Lua at
/// runtime.
/// </summary>
[ReflectionUse]
[Hotfix(HotfixFlag.Stateless)]
public class ShopViewModel : MonoBehaviour
{
    /// <summary>
    /// Set by Init. Every other method reads slots, mission and UI through it, so Init must come
    /// first.
    /// </summary>
    private ShopViewCore view;

    /// <summary>
    /// Slot index of the download run by the serial LoadModelCo queue. LoadNextModel and Init reset
    /// it to 0 when idle, and the cancel methods compare against it to tell whether a slot's load
    /// is the one in flight.
    /// </summary>
    private int currentLoadingSlot;
    /// <summary>
    /// The one download owned by the serial queue. LoadModelCo, ModelWWWCheck, LoadNextModel and
    /// the cancel paths all read or dispose this shared reference.
    /// </summary>
    private WWW modelWWW;
    /// <summary>
    /// Non-null while the serial queue is busy. While it is set, SelectModel appends a task instead
    /// of starting a coroutine, and IsLoading reports true. Cache loads by LoadModelCo2 never set
    /// it.
    /// </summary>
    private Coroutine modelCoroutine;
    /// <summary>
    /// One-second pause reused for every once-a-second poll in LoadModelCo.
    /// </summary>
    private WaitForSeconds waitTime;
    /// <summary>
    /// FIFO of downloads waiting for the serial queue. Entries for a slot are removed whenever that
    /// slot is reselected or cancelled.
    /// </summary>
    private List<LoadingTask> loadingTaskList;

    /// <summary>
    /// Furniture ids in the order their prefabs were cached, so eviction can drop the oldest first.
    /// </summary>
    private List<int> modelPrefabCacheIdList;
    private Dictionary<int, GameObject> modelPrefabCache;

    /// <summary>
    /// Slots holding a piece the player still has to buy. CheckUnpurchased trims it back to two
    /// entries whenever a third is added.
    /// </summary>
    private List<Slot> unpurchasedList;

    /// <summary>
    /// Maps furniture id to the number of slots showing that piece. It is rebuilt by
    /// RefreshModelCount and subtracted from stock in GetModelCount.
    /// </summary>
    public Dictionary<int, int> modelCount;

    /// <summary>
    /// Collections are built here so they exist before Init, which only clears them.
    /// </summary>
    public ShopViewModel()
    {
        waitTime = new WaitForSeconds(1.0f);
        loadingTaskList = new List<LoadingTask>();
        modelPrefabCacheIdList = new List<int>();
        modelPrefabCache = new Dictionary<int, GameObject>();
        unpurchasedList = new List<Slot>();

        modelCount = new Dictionary<int, int>();
    }

    /// <summary>
    /// Rebinds to a view and drops the serial load state so the component can be reused. The serial
    /// download is disposed and its coroutine stopped, then the queue, unpurchased list, prefab
    /// cache and counts are emptied.
    /// </summary>
    public void Init(ShopViewCore view)
    {
        this.view = view;
        currentLoadingSlot = 0;
        if (modelWWW != null)
        {
            modelWWW.Dispose();
        }
        if (modelCoroutine != null)
        {
            StopCoroutine(modelCoroutine);
            modelCoroutine = null;
        }
        loadingTaskList.Clear();
        unpurchasedList.Clear();
        modelPrefabCacheIdList.Clear();
        modelPrefabCache.Clear();

        modelCount.Clear();
    }

    /// <summary>
    /// Puts furniture modelId into slot index, or empties the slot when the lookup yields no meta.
    /// Mission 19998 reads a separate meta table and keeps each piece in one slot at a time. The
    /// old object is destroyed and pending loads for the slot are cancelled before the new meta is
    /// stored.
    /// </summary>
    public void SelectModel(int index, int modelId)
    {
        FurnitureMeta meta = null;
        if (view.missionMeta.MissionId == 19998)
            meta = FurnitureCareerMeta.Get(modelId);
        else
            meta = FurnitureMeta.Get(modelId);

        // A piece too large for the slot leaves the slot unchanged. A null meta skips this check,
        // and the slot is emptied below.
        if (meta != null && !CanModelPlaceIn(index, meta))
            return;
        Slot slot = null;
        if (view.slotDic.TryGetValue(index, out slot))
        {
            if (view.missionMeta.MissionId == 19998)
            {
                // inRoomStock rows hold the furniture id in column 0 and its slot index, or -1, in
                // column 2. If the piece sits in another slot, that slot is first reselected with
                // id 0. Example: row {42, 0, 5} with index 7 reselects slot 5 before slot 7 is
                // filled.
                int curPos = -1;
                for (int i = 0; i < CollectionMgr.inRoomStock.Length; i++)
                {
                    if (CollectionMgr.inRoomStock[i][0] == modelId)
                    {
                        curPos = CollectionMgr.inRoomStock[i][2];
                        break;
                    }
                }
                if (curPos != slot.slot.m_index && curPos != -1)
                {
                    SelectModel(curPos, 0);
                }
            }

            //取出前一件购买家具ID
            int lastId = slot.furnitureMeta != null ? slot.furnitureMeta.FurnitureId : 0;

            // An owned piece leaving this slot frees one unit of stock. So the first other slot
            // showing the same piece as needing purchase has its flag cleared, one unit per
            // removal.
            if (slot.furnitureMeta != null && !slot.needPurchase)
            {
                foreach (Slot s in view.slotDic.Values)
                {
                    if (s.furnitureMeta != null && s.furnitureMeta.FurnitureId == slot.furnitureMeta.FurnitureId && s.needPurchase)
                    {
                        s.needPurchase = false;
                        break;
                    }

                }
            }

            // GetModelCount is stock minus pieces already placed. Example: stock 2 with 2 placed
            // gives 0, so the new copy needs purchase; with 1 placed it gives 1 and does not. Id 0
            // leaves the flag as it was.
            if (modelId > 0)
            {
                slot.needPurchase = GetModelCount(modelId) <= 0;
            }

            // Removes queued loads for this slot, aborts its in-flight download and moves the
            // queue on, and destroys the slot's current object.
            CancelLoadModelTask(index);
            slot.furnitureMeta = meta;
            if (meta != null)
            {
                CheckUnpurchased(slot);

                slot.bubble.gameObject.SetActive(true);

                // Three load routes, cheapest first. A prefab already in memory is instantiated at
                // once. A bundle in the disk cache loads in a parallel coroutine. Otherwise the
                // download joins the serial queue, started now if idle or appended to
                // loadingTaskList.
                GameObject prefabCache = null;
                if (modelPrefabCache.TryGetValue(meta.FurnitureId, out prefabCache))
                {
                    CreateModelObject(slot, meta, prefabCache);
                }
                else if (isCachedModel(meta))
                {
                    StartCoroutine(LoadModelCo2(index, meta));
                }
                else
                {
                    if (modelCoroutine == null)
                    {
                        modelCoroutine = StartCoroutine(LoadModelCo(index, meta));
                        view.UpdateProgress();
                    }
                    else
                    {
                        LoadingTask task = new LoadingTask();
                        task.slot = index;
                        task.meta = meta;
                        loadingTaskList.Add(task);
                    }
                }

            }
            else
            {
                // An emptied slot refreshes placement, bubbles, view and counts here, because
                // CreateModelObject, which does this for filled slots, is not reached.
                view.shopViewPlace.UpdateModelPlace();
                view.UpdateBuddleImage();
                StartCoroutine(view.UpView());
                RefreshModelCount();

            }


        }
    }

    /// <summary>
    /// Builds the cache name from the first two dash-separated parts of FurnitureFileName, e.g.
    /// "chair-07-red" gives "chair-3d-07". A name without a dash throws on index 1. Every load
    /// method uses this same naming.
    /// </summary>
    private bool isCachedModel(FurnitureMeta meta)
    {
        string name = string.Format("{0}-3d-{1}", meta.FurnitureFileName.Split('-')[0], meta.FurnitureFileName.Split('-')[1]);
        return GlobalTools.LoadFromCacheOrDownload2("ModelCache/" + name);
    }

    /// <summary>
    /// Recounts only two ids instead of every slot. It counts slots whose meta matches lastId or
    /// modelId, skipping slots with LinkId above 0, and writes only ids above 0. The local
    /// modelCount shadows the field, hence this.modelCount.
    /// </summary>
    private void RefreshModelCount(int modelId, int lastId)
    {
        if (modelId > 0 || lastId > 0)
        {
            int lastCount = 0;
            int modelCount = 0;
            foreach (Slot slot in view.slotDic.Values)
            {
                if (slot.furnitureMeta != null && slot.slotMeta.LinkId <= 0)
                {
                    if (slot.furnitureMeta.FurnitureId == lastId)
                        lastCount++;
                    if (slot.furnitureMeta.FurnitureId == modelId)
                        modelCount++;
                }
            }

            if (lastId > 0)
            {
                this.modelCount[lastId] = lastCount;
            }
            if (modelId > 0)
            {
                this.modelCount[modelId] = modelCount;
            }
        }
    }

    /// <summary>
    /// Full recount from placed objects, skipping slots with LinkId above 0. For mission 19998 it
    /// also rewrites inRoomStock. First every row's column 1 is set to 1 as a not-seen mark. Each
    /// placed piece then clears its mark and stores its slot index in column 2, and rows still
    /// marked get -1 there. Example: piece 42 in slot 3 and piece 57 unplaced end as {42,0,3} and
    /// {57,1,-1}.
    /// </summary>
    private void RefreshModelCount()
    {
        modelCount.Clear();
        if (view.missionMeta.MissionId == 19998)
        {
            for (int i = 0; i < CollectionMgr.inRoomStock.Length; i++)
            {
                CollectionMgr.inRoomStock[i][1] = 1;
            }
        }
        foreach (Slot slot in view.slotDic.Values)
        {
            // Only existing, active objects count, so a slot whose meta is set but whose model is
            // still loading adds nothing yet.
            if (slot.furnitureGo != null && slot.furnitureGo.activeSelf && slot.slotMeta.LinkId <= 0)
            {
                if (modelCount.ContainsKey(slot.furnitureMeta.FurnitureId))
                    modelCount[slot.furnitureMeta.FurnitureId]++;
                else
                    modelCount[slot.furnitureMeta.FurnitureId] = 1;
                if (view.missionMeta.MissionId == 19998)
                {
                    for (int i = 0; i < CollectionMgr.inRoomStock.Length; i++)
                    {
                        if (CollectionMgr.inRoomStock[i][0] == slot.furnitureMeta.FurnitureId)
                        {
                            CollectionMgr.inRoomStock[i][1] = 0;
                            CollectionMgr.inRoomStock[i][2] = slot.slot.m_index;
                            break;
                        }
                    }
                }
            }
        }
        if (view.missionMeta.MissionId == 19998)
        {
            for (int j = 0; j < CollectionMgr.inRoomStock.Length; j++)
            {
                if (CollectionMgr.inRoomStock[j][1] == 1)
                {
                    CollectionMgr.inRoomStock[j][2] = -1;
                }
            }
        }
    }

    /// <summary>
    /// Caps unpurchased pieces at two while GetWorksCount is above 0; mission 19998 is exempt. On a
    /// third entry the oldest slot is reselected with id 0 and dropped. Example: unpurchased pieces
    /// in slots 2 and 4, then slot 6 added: slot 2 is reselected and the list becomes 4, 6.
    /// </summary>
    private void CheckUnpurchased(Slot slot)
    {
        if (view.missionMeta.MissionId == 19998)
            return;
        if (slot.needPurchase && PlayerData.Instance.GetWorksCount() > 0)
        {
            // Removing this slot's own index before adding it keeps one entry per slot when the
            // same slot is filled again.
            unpurchasedList.RemoveAll(x => !x.needPurchase || x.slot.m_index == slot.slot.m_index || x.furnitureMeta == null);
            unpurchasedList.Add(slot);
            if (unpurchasedList.Count > 2)
            {
                // The hint popup shows once, because designHint is switched off right after.
                if (PlayerData.Instance.designHint)
                {
                    CommonPopupMgr.Instance.ShowPopup(13085, 13086, 12001);
                    PlayerData.Instance.designHint = false;
                }

                SelectModel(unpurchasedList[0].slot.m_index, 0);
                unpurchasedList.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Loads a bundle already in the disk cache, in parallel with the serial queue. It is not
    /// tracked by modelCoroutine or IsLoading, so a stale result is instead dropped by the slot
    /// check below.
    /// </summary>
    private IEnumerator LoadModelCo2(int slotIndex, FurnitureMeta meta)
    {
        string name = string.Format("{0}-3d-{1}", meta.FurnitureFileName.Split('-')[0], meta.FurnitureFileName.Split('-')[1]);

        WWW loadWWW = GlobalTools.LoadFromCacheOrDownload(ResourceURL.Instance.FurnitureUrl + name, "ModelCache/" + name, view.missionMeta.MissionId == 10001);


        while (!loadWWW.isDone)
        {
            yield return null;
        }
        // A load whose slot has since been given another piece, cleared or filled is dropped.
        Slot target = null;
        if (!view.slotDic.TryGetValue(slotIndex, out target) || target.furnitureMeta != meta || target.furnitureGo != null)
        {
            loadWWW.Dispose();
            yield break;
        }
        // A failed load still goes on to ModelWWWCheck2, whose failure branch cancels the slot.
        if (loadWWW == null || !string.IsNullOrEmpty(loadWWW.error) || loadWWW.bytesDownloaded <= 0 || loadWWW.assetBundle == null)
        {//加载失败
            GuideMgr.Instance.LightHint(13028);
        }
        ModelWWWCheck2(slotIndex, meta, loadWWW);
    }

    /// <summary>
    /// Runs one download for the serial queue and polls it. After each 5-second window without
    /// completion, it waits up to 12 more windows if some progress was made. With no progress it
    /// restarts the request, up to 2 times. Giving up leaves modelWWW null, which ModelWWWCheck
    /// treats as failure.
    /// </summary>
    private IEnumerator LoadModelCo(int slotIndex, FurnitureMeta meta)
    {
        // Set before the first yield, so the cancel methods can match this slot while the download
        // runs.
        currentLoadingSlot = slotIndex;
        float start = Time.time;
        float lastTime = Time.time;
        int waitSum = 0;
        int disposeSum = 0;

        string name = string.Format("{0}-3d-{1}", meta.FurnitureFileName.Split('-')[0], meta.FurnitureFileName.Split('-')[1]);

        modelWWW = GlobalTools.LoadFromCacheOrDownload(ResourceURL.Instance.FurnitureUrl + name, "ModelCache/" + name, view.missionMeta.MissionId == 10001);


        // Example with steady progress: windows end near 5, 10 and so on up to 60 seconds,
        // counting waitSum to 12, and the check after about 65 seconds gives up. With no progress,
        // the request restarts near 5 and 10 seconds and is dropped near 15.
        while (!modelWWW.isDone)
        {
            if (Time.time > lastTime + 5.0f)
            {
                float progress = modelWWW.progress;
                if (progress > 0)
                {
                    if (waitSum < 12)
                    {
                        // Resetting lastTime starts a new 5-second window. Until it ends, the else
                        // branch below polls once a second.
                        lastTime = Time.time;
                        waitSum++;
                        yield return waitTime;
                        continue;
                    }
                    else
                    {
                        modelWWW.Dispose();
                        modelWWW = null;
                        break;
                    }
                }
                else
                {
                    if (disposeSum < 2)
                    {
                        modelWWW.Dispose();
                        // The retry is a direct request to FurnitureUrl and does not go through
                        // LoadFromCacheOrDownload.
                        modelWWW = new WWW(ResourceURL.Instance.FurnitureUrl + name);
                        lastTime = Time.time;
                        disposeSum++;
                        continue;
                    }
                    else
                    {
                        modelWWW.Dispose();
                        modelWWW = null;
                        break;
                    }
                }
            }
            else
            {
                // Polling is per frame only until the first wait or retry; after that it is once a
                // second.
                if (waitSum == 0 && disposeSum == 0)
                {
                    yield return null;
                    continue;
                }
                else
                {
                    yield return waitTime;
                    continue;
                }
            }
        }
        if (modelWWW == null || !string.IsNullOrEmpty(modelWWW.error) || modelWWW.bytesDownloaded <= 0 || modelWWW.assetBundle == null)
        {//加载失败
            // Only failures within 8 seconds show the hint. Every give-up path above takes at
            // least about 15 seconds, so timeouts end without it.
            if (Time.time - start < 8)
                GuideMgr.Instance.LightHint(13028);
        }
        ModelWWWCheck(meta);
    }

    private void ModelWWWCheck2(int curSlot, FurnitureMeta meta, WWW loadWWW)
    {
        Slot slot = null;
        bool isLimit = false;
        view.slotDic.TryGetValue(curSlot, out slot);
        if (loadWWW != null && string.IsNullOrEmpty(loadWWW.error) && loadWWW.isDone && loadWWW.bytesDownloaded > 0 && loadWWW.assetBundle != null)
        {
            // Recomputes the purchase flag from current counts, since other slots may have changed
            // while the load ran. A count of 0 or less marks the slot for purchase and applies the
            // two-piece cap.
            if (slot.furnitureMeta != null && slot.furnitureMeta.FurnitureId > 0 && GetModelCount(slot.furnitureMeta.FurnitureId) <= 0)
            {
                slot.needPurchase = true;
                CheckUnpurchased(slot);
            }
            string modelName = string.Format("{0}-3d-{1}", meta.FurnitureFileName.Split('-')[0], meta.FurnitureFileName.Split('-')[1]);
            GameObject modelPrefab = null;
            modelPrefab = loadWWW.assetBundle.LoadAsset<GameObject>(modelName);
            if (modelPrefab != null)
            {
                if (view.missionMeta.MissionId != 19998)
                    CreateModelObject(slot, meta, modelPrefab);
                else
                {
                    // The piece is created only if its stock row places it in this slot or nowhere
                    // (-1). If no row has the id, -2 stays and the piece is also refused. A
                    // refusal sets isLimit, and the slot is cancelled after caching.
                    int curPos = -2;
                    for (int i = 0; i < CollectionMgr.inRoomStock.Length; i++)
                    {
                        if (CollectionMgr.inRoomStock[i][0] == meta.FurnitureId)
                        {
                            curPos = CollectionMgr.inRoomStock[i][2];
                            break;
                        }
                    }
                    if (curPos == slot.slot.m_index || curPos == -1)
                        CreateModelObject(slot, meta, modelPrefab);
                    else
                        isLimit = true;
                }
            }

            // Unload(false) frees the bundle but keeps the loaded prefab, so it can still be
            // cached and instantiated.
            loadWWW.assetBundle.Unload(false);
            // When isLow is set, reaching four cached prefabs empties the cache wholesale along
            // with RemoteTextureManager's cache, leaving one after the add. Otherwise, above 15
            // entries the four oldest are evicted and unused assets unloaded. Example: 16 ids drop
            // to 12, then 13 after the add.
            if (RemoteTextureManager.Instance.isLow)
            {//隐藏低机压缩高显存 model资源
                if (modelPrefabCacheIdList.Count >= 4)
                {
                    modelPrefabCache.Clear();
                    modelPrefabCacheIdList.Clear();
                    RemoteTextureManager.Instance.CleanCache();
                }
                modelPrefabCache[meta.FurnitureId] = modelPrefab;
                modelPrefabCacheIdList.Add(meta.FurnitureId);
            }
            else
            {
                if (modelPrefabCacheIdList.Count > 15)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        int removeId = modelPrefabCacheIdList[0];
                        modelPrefabCacheIdList.Remove(removeId);
                        modelPrefabCache.Remove(removeId);
                    }
                    Resources.UnloadUnusedAssets();
                }
                modelPrefabCache[meta.FurnitureId] = modelPrefab;
                modelPrefabCacheIdList.Add(meta.FurnitureId);
            }

            // Runs after caching, so a refused prefab is still kept for a later placement.
            if (view.missionMeta.MissionId == 19998 && isLimit)
                CancelLoadModel2(curSlot, slot.slot.m_index, loadWWW);
        }
        else
        {
            CancelLoadModel2(curSlot, curSlot, loadWWW);
        }

    }

    /// <summary>
    /// Finishes the serial download for currentLoadingSlot using modelWWW, with the same steps as
    /// ModelWWWCheck2. It also saves the download to the disk cache once a prefab is found, and
    /// starts the next queued task. The failure branch leaves moving the queue on to
    /// CancelLoadModel.
    /// </summary>
    private void ModelWWWCheck(FurnitureMeta meta)
    {
        Slot slot = null;
        bool isLimit = false;
        view.slotDic.TryGetValue(currentLoadingSlot, out slot);
        if (modelWWW != null && string.IsNullOrEmpty(modelWWW.error) && modelWWW.isDone && modelWWW.bytesDownloaded > 0 && modelWWW.assetBundle != null)
        {
            if (slot.furnitureMeta != null && slot.furnitureMeta.FurnitureId > 0 && GetModelCount(slot.furnitureMeta.FurnitureId) <= 0)
            {
                slot.needPurchase = true;
                CheckUnpurchased(slot);
            }
            string modelName = string.Format("{0}-3d-{1}", meta.FurnitureFileName.Split('-')[0], meta.FurnitureFileName.Split('-')[1]);
            GameObject modelPrefab = null;



            modelPrefab = modelWWW.assetBundle.LoadAsset<GameObject>(modelName);


            if (modelPrefab != null)
            {
                // Saved only when the bundle yields the named prefab, so a bundle without it is
                // never written to the cache.
                GlobalTools.SaveCache("ModelCache/" + modelName, modelWWW);

                if (view.missionMeta.MissionId != 19998)
                    CreateModelObject(slot, meta, modelPrefab);
                else
                {
                    int curPos = -2;
                    for (int i = 0; i < CollectionMgr.inRoomStock.Length; i++)
                    {
                        if (CollectionMgr.inRoomStock[i][0] == meta.FurnitureId)
                        {
                            curPos = CollectionMgr.inRoomStock[i][2];
                            break;
                        }
                    }
                    if (curPos == slot.slot.m_index || curPos == -1)
                        CreateModelObject(slot, meta, modelPrefab);
                    else
                        isLimit = true;
                }
            }

            modelWWW.assetBundle.Unload(false);
            if (RemoteTextureManager.Instance.isLow)
            {//隐藏低机压缩高显存 model资源
                if (modelPrefabCacheIdList.Count >= 4)
                {
                    modelPrefabCache.Clear();
                    modelPrefabCacheIdList.Clear();
                    RemoteTextureManager.Instance.CleanCache();
                }
                modelPrefabCache[meta.FurnitureId] = modelPrefab;
                modelPrefabCacheIdList.Add(meta.FurnitureId);
            }
            else
            {
                if (modelPrefabCacheIdList.Count > 15)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        int removeId = modelPrefabCacheIdList[0];
                        modelPrefabCacheIdList.Remove(removeId);
                        modelPrefabCache.Remove(removeId);
                    }
                    Resources.UnloadUnusedAssets();
                }
                modelPrefabCache[meta.FurnitureId] = modelPrefab;
                modelPrefabCacheIdList.Add(meta.FurnitureId);
            }

            // LoadNextModel runs before the refused slot is cancelled. It disposes modelWWW and
            // resets currentLoadingSlot to 0, or to the next task's slot, since the new coroutine
            // runs its first step at once. So the cancel below does not take this slot for the one
            // downloading.
            LoadNextModel();
            if (view.missionMeta.MissionId == 19998 && isLimit)
                CancelLoadModel(slot.slot.m_index);
        }
        else
        {
            CancelLoadModel(currentLoadingSlot);
        }

    }

    /// <summary>
    /// Frees the finished download and starts the oldest queued task, or marks the queue idle by
    /// nulling modelCoroutine.
    /// </summary>
    private void LoadNextModel()
    {
        if (modelWWW != null)
        {
            modelWWW.Dispose();
            modelWWW = null;
        }
        currentLoadingSlot = 0;
        if (loadingTaskList.Count > 0)
        {
            modelCoroutine = StartCoroutine(LoadModelCo(loadingTaskList[0].slot, loadingTaskList[0].meta));
            loadingTaskList.RemoveAt(0);
        }
        else
        {
            modelCoroutine = null;
        }
    }

    /// <summary>
    /// Cancels a cache load's slot. If the view has that slot selected, it is reselected with id 0
    /// and the model list refreshed with 0. If the load's own slot is the target, its queued tasks
    /// are dropped, the WWW disposed and the slot emptied. Otherwise the slot is only emptied, with
    /// the queue and WWW untouched.
    /// </summary>
    public void CancelLoadModel2(int curSlot, int slotIndex, WWW loadWWW)
    {//正在加载的模型可能并未是選中的模型，可能又选了新的模型
        if (view.CurrentSlot == slotIndex)
        {
            SelectModel(view.CurrentSlot, 0);
            view.modelList.RefreshModel(0);
        }
        else if (curSlot == slotIndex)
        {
            Slot slot = null;
            if (view.slotDic.TryGetValue(slotIndex, out slot))
            {
                int removeId = slot.furnitureMeta.FurnitureId;
                loadingTaskList.RemoveAll(x => x.slot == slotIndex);
                if (loadWWW != null)
                {
                    loadWWW.Dispose();
                    loadWWW = null;
                }
                if (slot.furnitureGo != null)
                {
                    slot.furnitureGo.SetActive(false);
                    Destroy(slot.furnitureGo);
                    slot.furnitureGo = null;
                }
                slot.furnitureMeta = null;
                view.UpdateBuddleImage();

            }
        }
        else
        {
            Slot slot = null;
            if (view.slotDic.TryGetValue(slotIndex, out slot))
            {
                int removeId = slot.furnitureMeta.FurnitureId;
                if (slot.furnitureGo != null)
                {
                    slot.furnitureGo.SetActive(false);
                    Destroy(slot.furnitureGo);
                    slot.furnitureGo = null;
                }
                slot.furnitureMeta = null;
                view.UpdateBuddleImage();

            }
        }
    }


    /// <summary>
    /// Serial-queue counterpart of CancelLoadModel2. When the target is the downloading slot, it
    /// also stops the coroutine and starts the next queued task directly. If none is queued,
    /// modelCoroutine stays null and the queue is idle.
    /// </summary>
    public void CancelLoadModel(int slotIndex)
    {//正在加载的模型可能并未是選中的模型，可能又选了新的模型
        if (view.CurrentSlot == slotIndex)
        {
            SelectModel(view.CurrentSlot, 0);
            view.modelList.RefreshModel(0);
        }
        else if (currentLoadingSlot == slotIndex)
        {
            Slot slot = null;
            if (view.slotDic.TryGetValue(slotIndex, out slot))
            {
                int removeId = slot.furnitureMeta.FurnitureId;
                loadingTaskList.RemoveAll(x => x.slot == slotIndex);
                if (modelWWW != null)
                {
                    modelWWW.Dispose();
                    modelWWW = null;
                }
                if (modelCoroutine != null)
                {
                    StopCoroutine(modelCoroutine);
                    modelCoroutine = null;
                }
                if (slot.furnitureGo != null)
                {
                    slot.furnitureGo.SetActive(false);
                    Destroy(slot.furnitureGo);
                    slot.furnitureGo = null;
                }
                slot.furnitureMeta = null;
                view.UpdateBuddleImage();
                if (loadingTaskList.Count > 0)
                {
                    modelCoroutine = StartCoroutine(LoadModelCo(loadingTaskList[0].slot, loadingTaskList[0].meta));
                    loadingTaskList.RemoveAt(0);
                }
            }
        }
        else
        {
            // For any other slot, its queue entries are dropped first, then the slot's object and
            // meta are cleared.
            loadingTaskList.RemoveAll(x => x.slot == slotIndex);
            Slot slot = null;
            if (view.slotDic.TryGetValue(slotIndex, out slot))
            {
                int removeId = slot.furnitureMeta.FurnitureId;
                if (slot.furnitureGo != null)
                {
                    slot.furnitureGo.SetActive(false);
                    Destroy(slot.furnitureGo);
                    slot.furnitureGo = null;
                }
                slot.furnitureMeta = null;
                view.UpdateBuddleImage();
            }
        }
    }

    /// <summary>
    /// Clears a slot's load state before a new piece is assigned, leaving furnitureMeta to the
    /// caller. If this slot's download is the one running, it is aborted and LoadNextModel starts
    /// the next task.
    /// </summary>
    private void CancelLoadModelTask(int slotIndex)
    {//正在加载的模型可能并未是選中的模型，可能又选了新的模型
        Slot slot = null;
        if (view.slotDic.TryGetValue(slotIndex, out slot))
        {
            loadingTaskList.RemoveAll(x => x.slot == slotIndex);
            if (currentLoadingSlot == slotIndex)
            {
                if (modelWWW != null)
                {
                    modelWWW.Dispose();
                    modelWWW = null;
                }
                if (modelCoroutine != null)
                {
                    StopCoroutine(modelCoroutine);
                    modelCoroutine = null;
                }
                LoadNextModel();
            }
            if (slot.furnitureGo != null)
            {
                // SetActive(false) hides the object at once, since Destroy only takes effect at
                // the end of the frame.
                slot.furnitureGo.SetActive(false);
                Destroy(slot.furnitureGo);
                slot.furnitureGo = null;
            }
        }
    }

    /// <summary>
    /// Instantiates the prefab into the slot, then refreshes placement, view, bubbles, counts and
    /// the model list. RefreshModelCount runs after furnitureGo is set, so the new object is
    /// counted.
    /// </summary>
    private void CreateModelObject(Slot slot, FurnitureMeta meta, GameObject prefab)
    {
        GameObject go = Instantiate(prefab);
        slot.furnitureGo = go;
        go.AddComponent<ModelObject>().Init(slot.slot.m_index, meta.FurnitureId, view.missionMeta.MissionId == 19998 ? true : false);
        if (slot.isFlip)
        {
            // Negative z scale mirrors the model for flipped slots.
            go.transform.localScale = new Vector3(1, 1, -1);
        }
        Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            // Every renderer is moved to layer 0, the Default layer, whatever layer the prefab
            // used.
            renderers[i].gameObject.layer = 0;
        }

        if (slot.noShadow)
        {
            ShadowOff(go);
        }
        // One-time guide outside mission 10001. When a piece needing purchase is placed and
        // character 10 of the guide string is not '2', it is set to '2', saved to PlayerPrefs
        // under "Guide" plus the user id, and the label hint is shown at the slot. After that the
        // branch no longer runs.
        if (view.missionMeta.MissionId != 10001 && PlayerData.Instance.guideDate1[10] != '2' && slot.needPurchase)
        {
            string strGuideDate = PlayerData.Instance.guideDate1.Remove(10, 1);
            strGuideDate = strGuideDate.Insert(10, "2");
            PlayerData.Instance.guideDate = PlayerData.Instance.ConnetGuideData(strGuideDate, 1);
            PlayerPrefs.SetString("Guide" + PlayerData.Instance.UserId, PlayerData.Instance.guideDate.ToString());
            GuideMgr.Instance.LabelModel(slot.label.transform.position, true);
        }

        view.shopViewPlace.UpdateModelPlace();
        StartCoroutine(view.UpView());
        view.UpdateBuddleImage();
        RefreshModelCount();
        view.modelList.RefreshModel(meta.FurnitureId);
    }

    /// <summary>
    /// Turns off shadow casting on the root MeshRenderer and its direct children only; deeper
    /// descendants keep their setting.
    /// </summary>
    private void ShadowOff(GameObject item)
    {
        MeshRenderer itemMeshRenderer = item.GetComponent<MeshRenderer>();
        if (itemMeshRenderer != null)
        {
            itemMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        for (int i = 0; i < item.transform.childCount; i++)
        {
            Transform tempFra = item.transform.GetChild(i);
            MeshRenderer tempRender = tempFra.GetComponent<MeshRenderer>();
            if (tempRender != null)
            {
                tempRender.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }
    }

    /// <summary>
    /// Checks that the piece fits the slot's width (x), length (z) and height (y). If the slot
    /// named by PremiseIconId holds furniture of type 638 with an inside height above 0, the
    /// piece's height must also fit that. Example: slot height 100, inside height 60, piece height
    /// 80 is refused. A missing slot returns false.
    /// </summary>
    public bool CanModelPlaceIn(int slotIndex, FurnitureMeta meta)
    {
        Slot slot = null;
        if (!view.slotDic.TryGetValue(slotIndex, out slot))
            return false;
        bool result = false;
        Slot slotInfo = null;
        view.slotDic.TryGetValue(slot.slotMeta.PremiseIconId, out slotInfo);

        if (slotInfo != null && slotInfo.furnitureMeta != null && slotInfo.furnitureMeta.FurnitureTypeId == 638 && slotInfo.furnitureMeta.FurnitureInside.y > 0)
        {
            result = meta.FurnitureSize.x <= slot.slot.m_width && meta.FurnitureSize.z <= slot.slot.m_length && meta.FurnitureSize.y <= slot.slot.m_height && meta.FurnitureSize.y <= slotInfo.furnitureMeta.FurnitureInside.y;
        }
        else
            result = meta.FurnitureSize.x <= slot.slot.m_width && meta.FurnitureSize.z <= slot.slot.m_length && meta.FurnitureSize.y <= slot.slot.m_height;

        return result;
    }

    /// <summary>
    /// Units still free to place: stock count minus pieces placed. A missing stock entry counts as
    /// 0, so one placed piece without stock gives -1.
    /// </summary>
    public int GetModelCount(int id)
    {
        StockBean bean = PlayerData.Instance.GetStock(id);
        int count = bean != null ? bean.count : 0;

        int curCount;
        if (modelCount.TryGetValue(id, out curCount))
        {
            count -= curCount;
        }
        return count;
    }

    /// <summary>
    /// Reports only the serial download queue; cache loads from LoadModelCo2 are not included.
    /// </summary>
    public bool IsLoading()
    {
        return modelCoroutine != null;
    }

    /// <summary>
    /// Drops only the in-memory prefab cache; slots, queue and counts are kept.
    /// </summary>
    public void Clean()
    {
        modelPrefabCacheIdList.Clear();
        modelPrefabCache.Clear();
    }

    /// <summary>
    /// A queued download: the target slot index and the meta to load into it.
    /// </summary>
    private class LoadingTask
    {
        public int slot;
        public FurnitureMeta meta;
    }
}
