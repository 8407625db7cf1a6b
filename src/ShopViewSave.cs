/*
 * Persists and restores which furniture model sits in each slot of a decoration scene. Records are
 * keyed by the mission id, scene name and user id joined with underscores. SaveDesignState builds
 * a SaveState from the view's slotDic, merges it into the full dictionary from
 * LoadDesignStateData, and passes the whole set to SaveDesignStateData, which writes it as JSON to
 * a local file or, for mission 19998, sends it over the network. LoadDesignState reads the same
 * dictionary and, when a record exists, runs LoadPlace to replay each saved slot through
 * view.SelectSlot and view.SelectModel before invoking the callback. Init must be called first,
 * since every method reads the stored view.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using XLua;
[ReflectionUse]
[Hotfix(HotfixFlag.Stateless)]
public class ShopViewSave : MonoBehaviour
{
    /// <summary>
    /// Supplies mission metadata, the slot dictionary and the selection methods; set only by Init.
    /// </summary>
    private ShopViewCore view;
    public void Init(ShopViewCore view)
    {
        this.view = view;
    }
    #region 保存
    /// <summary>
    /// One record per key; missionAndUserId is reused as the dictionary key on load, so two stored
    /// records with the same key make the Add in LoadDesignStateData throw and land in its catch.
    /// </summary>
    [System.Serializable]
    private class SaveState
    {
        public string missionAndUserId;

        /// <summary>
        /// 每个装修关卡下，被选择情况的存储
        /// </summary>
        public SaveSlot[] saveSlotArray;
    }
    /// <summary>
    /// Pairs a slot's m_index with the FurnitureId of its placed model; the constructor needs a
    /// non-null furnitureMeta, which the query in SaveDesignState filters for.
    /// </summary>
    [System.Serializable]
    private class SaveSlot
    {
        public int index;
        public int modelId;
        public SaveSlot(Slot s)
        {
            index = s.slot.m_index;
            modelId = s.furnitureMeta.FurnitureId;
        }
    }
    /// <summary>
    /// JsonUtility serializes objects rather than bare lists, so the list is wrapped and appears in
    /// the JSON under the field name target.
    /// </summary>
    [System.Serializable]
    private class Serialization<T>
    {
        [SerializeField]
        private List<T> target;
        public Serialization(List<T> target)
        {
            this.target = target;
        }
        public List<T> ToList()
        {
            return target;
        }
    }
    /// <summary>
    /// 有无存储数据
    /// </summary>
    public bool GetDesignState()
    {
        // True only when a record exists for the current key and holds at least one slot; a saved
        // but empty record counts as no design.
        bool design = false;
        Dictionary<string, SaveState> data = LoadDesignStateData();
        if (data != null && data.Count > 0)
        {
            SaveState save = null;
            // For mission 10001, scene sceneA and user 42 the key reads 10001_sceneA_42;
            // SaveDesignState and LoadDesignState build the same format.
            string AndUserId = string.Format("{0}_{1}_{2}",
                view.missionMeta.MissionId, view.typeIconMeta.MissionScene, PlayerData.Instance.UserId);
            if (data.TryGetValue(AndUserId, out save))
            {
                if (save.saveSlotArray.Length > 0)
                {
                    design = true;
                }
            }
        }
        return design;
    }
    /// <summary>
    /// 保存装修
    /// </summary>
    public void SaveDesignState()
    {
        // Nothing is saved until the view has mission metadata and a slot dictionary, which
        // ShopViewScene.SlotDicFromScene builds.
        if (view.missionMeta == null || view.slotDic == null)
        {
            return;
        }

        // 当前有效的saveState
        SaveState saveState = new SaveState();
        string missionAndUserId = string.Format("{0}_{1}_{2}",
            view.missionMeta.MissionId, view.typeIconMeta.MissionScene, PlayerData.Instance.UserId);
        saveState.missionAndUserId = missionAndUserId;
        // Keeps slots with an active placed model and a LinkId of 0, and skips a slot whose
        // PremiseIconId points at a slot with no furnitureMeta yet.
        saveState.saveSlotArray = (from s in view.slotDic.Values
                                   where s.furnitureMeta != null
                                   && s.furnitureGo != null
                                   && s.furnitureGo.activeSelf
                                   && s.slotMeta.LinkId == 0
                                   && (s.slotMeta.PremiseIconId == 0 || view.slotDic[s.slotMeta.PremiseIconId].furnitureMeta != null)
                                   select new SaveSlot(s)).ToArray();

        // 现有的数据
        Dictionary<string, SaveState> data = LoadDesignStateData();
        // 修改保存 完成的数据
        data.Remove(missionAndUserId);
        // Remove before Add replaces an older record for this key, since Add alone throws on a
        // duplicate; records for other keys stay and are written back unchanged.
        data.Add(missionAndUserId, saveState);

        // 存储
        SaveDesignStateData(data);
    }

    private void SaveDesignStateData(Dictionary<string, SaveState> data)
    {
        // Mission 19998 is stored remotely: only records whose key starts with 19998 are
        // serialized and sent as msg of a NormalInfoSend with value 3 to the info_honor request,
        // and CollectionRecieve does nothing with the reply.
        if(view.missionMeta.MissionId == 19998)
        {
            List<SaveState> entries = new List<SaveState>();
            foreach (var d in data.Values)
            {
                if (d.missionAndUserId.Substring(0, 5).Equals("19998"))
                {
                    entries.Add(d);
                }
            }
            Serialization<SaveState> jsonSave1 = new Serialization<SaveState>(entries);
            string stateObj1 = JsonUtility.ToJson(jsonSave1);

            NormalInfoSend normalInfoSend1 = new NormalInfoSend();
            normalInfoSend1.value = 3;
            normalInfoSend1.msg = stateObj1;

            string json1 = JsonUtility.ToJson(normalInfoSend1);
            NetWork.Instance.NetWortRequest("info_honor", json1, CollectionRecieve);
        }
        else
        {
            // Every other mission writes all records, for any mission or user, to one
            // DesignStateSave file, overwriting it each time.
            List<SaveState> entries = new List<SaveState>();
            foreach (var d in data.Values)
            {
                entries.Add(d);
            }
            Serialization<SaveState> jsonSave = new Serialization<SaveState>(entries);
            string stateObj = JsonUtility.ToJson(jsonSave);
            File.WriteAllText(Application.persistentDataPath + "/DesignStateSave", stateObj);
        }
    }

    private void CollectionRecieve(BackBean backBean)
    {
    }
    /// <summary>
    /// For mission 19998 it first parses CollectionMgr.loadRoomInfo and, if that throws, falls back
    /// to the local file. A missing file or a parse error gives an empty dictionary, so callers
    /// never receive null.
    /// </summary>
    private Dictionary<string, SaveState> LoadDesignStateData()
    {
        string jsonString = null;
        if(view.missionMeta.MissionId == 19998)
        {
            try
            {
                jsonString = CollectionMgr.loadRoomInfo;
                Serialization<SaveState> loadedData = JsonUtility.FromJson<Serialization<SaveState>>(jsonString);
                Dictionary<string, SaveState> dataTemp = new Dictionary<string, SaveState>();

                foreach (var d in loadedData.ToList())
                {
                    dataTemp.Add(d.missionAndUserId, d);
                }

                return dataTemp;
            }
            catch(System.Exception e)
            {
                GlobalTools.DebugLog(e.Message, 1);
            }
        }
        
        // Same path that SaveDesignStateData writes.
        if (File.Exists(Application.persistentDataPath + "/DesignStateSave"))
        {
            try
            {
                jsonString = File.ReadAllText(Application.persistentDataPath + "/DesignStateSave");
                Serialization<SaveState> loadedData = JsonUtility.FromJson<Serialization<SaveState>>(jsonString);
                Dictionary<string, SaveState> dataTemp = new Dictionary<string, SaveState>();

                foreach (var d in loadedData.ToList())
                {
                    dataTemp.Add(d.missionAndUserId, d);
                }

                return dataTemp;
            }
            catch (System.Exception e)
            {
                GlobalTools.DebugLog(e.Message, 1);

            }
        }

        return new Dictionary<string, SaveState>();
    }
    #endregion
    /// <summary>
    /// 加载装修
    /// </summary>
    /// <param name="callback">回调</param>
    public void LoadDesignState(System.Action callback)
    {
        // With no record for the current key, the selection is cleared with SelectSlot(-1) and the
        // callback runs at once; otherwise it runs when LoadPlace finishes, frames later.
        Dictionary<string, SaveState> data = LoadDesignStateData();
        if (data != null && data.Count > 0)
        {
            SaveState save = null;
            string AndUserId = string.Format("{0}_{1}_{2}",
                view.missionMeta.MissionId, view.typeIconMeta.MissionScene, PlayerData.Instance.UserId);

            if (data.TryGetValue(AndUserId, out save))
            {
                StartCoroutine(LoadPlace(save, callback));
            }
            else
            {
                view.SelectSlot(-1, false);
                callback.Invoke();
            }
        }
        else
        {
            view.SelectSlot(-1, false);
            callback.Invoke();
        }
    }
    private IEnumerator LoadPlace(SaveState save, System.Action callback)
    {
        // For mission 19998, each CollectionMgr.inRoomStock row whose first element equals any
        // saved modelId gets its second element set to 0.
        if (view.missionMeta.MissionId == 19998)
        {
            for(int m = 0; m < CollectionMgr.inRoomStock.Length; m++)
            {
                for (int n = 0; n < save.saveSlotArray.Length; n++)
                {
                    if(CollectionMgr.inRoomStock[m][0] == save.saveSlotArray[n].modelId)
                    {
                        CollectionMgr.inRoomStock[m][1] = 0;
                        break;
                    }
                }
            }
        }
        List<SaveSlot> saveSlotList = new List<SaveSlot>();
        // 借口换成挂件的 优化执行顺序 保证挂件被正确加载
        for (int i = 0; i < save.saveSlotArray.Length; i++)
        {
            // Indices below 1000 are queued first.
            if (save.saveSlotArray[i].index < 1000)
            {
                saveSlotList.Add(save.saveSlotArray[i]);
            }
        }
        // An index of 1000 or more is queued only if index / 10 matches an index already in the
        // list, e.g. 1234 follows 123; unmatched entries are dropped. Because the list grows as it
        // is searched, an entry can also follow an earlier such entry.
        for (int i = 0; i < save.saveSlotArray.Length; i++)
        {
            if (save.saveSlotArray[i].index >= 1000)
            {
                int attach = save.saveSlotArray[i].index / 10;
                for (int j = 0; j < saveSlotList.Count; j++)
                {
                    if (attach == saveSlotList[j].index)
                    {
                        saveSlotList.Add(save.saveSlotArray[i]);
                        break;
                    }
                }
            }
        }

        // A failed SelectModel decrements i so the same entry is retried next frame; tempIndex and
        // executeIndex count consecutive failures of one entry, and after 151 failed attempts the
        // loop moves on without it.
        int tempIndex = -1;
        int executeIndex = 0;
        for (int i = 0; i < saveSlotList.Count; i++)
        {
            view.SelectSlot(saveSlotList[i].index, false);
            if (!view.SelectModel(saveSlotList[i].modelId, false))
            {
                if (i != tempIndex)
                {
                    tempIndex = i;
                    executeIndex = 0;
                }
                else//执行的是同一个i
                {
                    executeIndex++;
                }

                if (executeIndex < 150)
                {
                    i--;
                }
            }
            // One frame passes per attempt, so a large save loads across many frames.
            yield return new WaitForEndOfFrame();
        }

        // Clears the selection left on the last slot before handing control back.
        view.SelectSlot(-1, false);
        callback.Invoke();
    }
}
