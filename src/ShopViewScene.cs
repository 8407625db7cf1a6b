/*
 * Loads the decoration scene prefab from an asset bundle, instantiates it, and turns its children
 * into the view's slot list and slot dictionary. LoadScene starts LoadSceneCo, which downloads the
 * bundle with WWW, or takes a local asset for mission 10001, restarts stalled downloads, and
 * finishes in SceneWWWCheck, which instantiates the prefab and passes it, or null, to
 * view.LoadSceneCallback. InitOnHouseReady expects sceneObject to be set: it builds modelSlotList
 * and slotDic from the scene and clones the scene's bubble and label markers into view.houseRt
 * before running its callback. sceneWWW, sceneObject and sceneCoroutine are shared by these steps
 * and reset by CleanSceneCache.
 */
using System.Collections;
using UnityEngine;
using XLua;
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class ShopViewScene : MonoBehaviour
{
    private ShopViewCore view;
    private Coroutine sceneCoroutine;
    private WWW sceneWWW;
    private GameObject sceneObject;
    private Transform houseUI;

    public void Init(ShopViewCore view)
    {
        this.view = view;
        if (sceneCoroutine != null)
        {
            StopCoroutine(sceneCoroutine);
        }

        if (sceneWWW != null)
        {
            sceneWWW.Dispose();
        }
    }
    public void LoadScene()
    {
        sceneCoroutine = StartCoroutine(LoadSceneCo(view.typeIconMeta.MissionScene));
    }
    private IEnumerator LoadSceneCo(string sceneName)
    {
        CleanSceneCache();
        float beginTime = Time.time;
        int checkTimes = 0;
        int loadTimes = 0;
        string url = ResourceURL.Instance.HouseUrl + sceneName;
        if (view.missionMeta.MissionId == 10001)
        {
            sceneWWW = GlobalTools.GetLocalAsset("Scene/r10-0081");
        }
        else
        {
            sceneWWW = new WWW(url);
        }

        // Every 10 seconds the download is checked: with no progress it is restarted, up to 4
        // times, then abandoned; with progress the timer is reset, up to 6 times. A download
        // showing progress at every check is thus cut off after seven 10-second windows, about 70
        // seconds, and SceneWWWCheck runs either way.
        while (!sceneWWW.isDone)
        {
            if (Time.time > beginTime + 10)
            {
                float progress = sceneWWW.progress;
                if (progress <= 0f)
                {
                    if (checkTimes < 4)
                    {
                        sceneWWW.Dispose();
                        sceneWWW = new WWW(url);
                        beginTime = Time.time;
                        checkTimes += 1;
                        yield return null;
                        continue;
                    }
                    else
                    {
                        GlobalTools.DebugLog("WWW 4 times fail and break", 3);
                        break;
                    }
                }
                else
                {
                    if (loadTimes < 6)
                    {
                        beginTime = Time.time;
                        loadTimes += 1;
                        yield return null;
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            else
            {
                yield return null;
            }
        }
        
        SceneWWWCheck();
    }
    public void CleanSceneCache()
    {
        if (sceneObject != null)
        {
            Destroy(sceneObject);
            sceneObject = null;
        }
        if (sceneWWW != null)
        {
            sceneWWW.Dispose();
            sceneWWW = null;
        }
    }
    private void SceneWWWCheck()
    {
        // The prefab is read only from a finished, non-empty bundle and must be named after
        // MissionScene; Unload(false) frees the bundle while the instantiated object keeps its
        // loaded assets.
        if (sceneWWW.isDone && sceneWWW.bytesDownloaded > 0 && sceneWWW.assetBundle != null)
        {
            GameObject sceneTemp = null;
            sceneTemp = sceneWWW.assetBundle.LoadAsset<GameObject>(view.typeIconMeta.MissionScene);
            if (sceneTemp != null)
            {
                sceneObject = Instantiate(sceneTemp, new Vector3(0, -2000, 1000), Quaternion.identity);
                sceneObject.SetActive(true);
            }
            sceneWWW.assetBundle.Unload(false);
        }
        // Runs even when loading failed, in which case sceneObject is null when the view's
        // callback fires.
        sceneWWW.Dispose();
        sceneWWW = null;
        sceneCoroutine = null;
        view.LoadSceneCallback(sceneObject);
    }
    public void InitOnHouseReady(System.Action callback)
    {
        ModelSlotListFromScene();
        SlotDicFromScene();
        // For a typeIconMeta mission id of 30000 or more, with view.isSave false and the mission
        // not 19998, the ShowNeedPopup step must finish before bubbles and labels are built.
        if(view.typeIconMeta.MissionId >= 30000 && !view.isSave && view.missionMeta.MissionId != 19998)
        {
            MainUI.Instance.ShowNeedPopup().InitAuto(view, () => {
                StartCoroutine(InitBubbleAndLabel(callback));
            });
        }
        else
        {
            StartCoroutine(InitBubbleAndLabel(callback));
        }
        // For mission 19999 the guide step runs only when thirdGuide starts with '0' and the
        // twelfth character of guideDate1 is '0'; replacing the first character of thirdGuide with
        // '2' stops it from running again.
        if(view.missionMeta.MissionId == 19999)
        {
            char element2 = PlayerData.Instance.thirdGuide[0];
            if (element2.Equals('0'))
            {
                char temp = PlayerData.Instance.guideDate1[11];
                if (temp.Equals('0'))
                {
                    GuideMgr.Instance.InitSpace(13);
                    PlayerData.Instance.thirdGuide = PlayerData.Instance.thirdGuide.Remove(0, 1).Insert(0, "2");

                    GuideMgr.Instance.SendPoint((int)EventID.CI_ROOM_DECORATE);
                }
            }
        }
    }
    /// <summary>
    /// Scans direct children of the scene root in order. While houseUI is unset, each child with a
    /// Canvas is hidden and searched for a HouseViewBubble, whose parent becomes houseUI. Any other
    /// active child with a FurnitureSlot joins modelSlotList, and inactive children are skipped.
    /// </summary>
    private void ModelSlotListFromScene()
    {
        Transform rt = sceneObject.transform;
        houseUI = null;
        view.modelSlotList = new System.Collections.Generic.List<FurnitureSlot>();
        for (int i = 0; i < rt.childCount; i++)
        {
            Transform child = rt.GetChild(i);
            if (houseUI == null && child.GetComponent<Canvas>() != null)
            {
                // 深搜找出第一个快捷购买UI
                HouseViewBubble bubble = child.GetComponentInChildren<HouseViewBubble>();
                if (bubble != null)
                {
                    houseUI = bubble.transform.parent;
                }
                child.gameObject.SetActive(false);

            }
            else if (child.gameObject.activeSelf)
            {
                FurnitureSlot furnitureSlot = child.GetComponent<FurnitureSlot>();
                if (furnitureSlot != null)
                {
                    view.modelSlotList.Add(furnitureSlot);
                }
            }
        }
    }
    /// <summary>
    /// Keys slots by m_index; on a duplicate index the first slot stays and the later one is only
    /// logged. A slot with no matching meta is still added, with slotMeta null.
    /// </summary>
    private void SlotDicFromScene()
    {
        view.slotDic = new System.Collections.Generic.Dictionary<int, Slot>();
        foreach (FurnitureSlot fs in view.modelSlotList)
        {
            Slot slot = new Slot();
            slot.slot = fs;
            slot.slotMeta = view.typeIconMeta.GetSlot(fs.m_index);
            slot.noShadow = fs.NoShadow;
            slot.isFlip = fs.isFlip;
            if (slot.slotMeta == null)
            {
                GlobalTools.DebugLog("Warning!!! Type Icon Meta is Null and index is: " + fs.m_index, 1);
            }

            if (!view.slotDic.ContainsKey(fs.m_index))
            {
                view.slotDic.Add(fs.m_index, slot);
            }
            else
            {
                Slot existSlot;
                view.slotDic.TryGetValue(fs.m_index, out existSlot);
                string temp = string.Format("Warning!!! FurnitureSlot Index 冲突 {0} {1} {2}",
                    fs.m_index, fs.gameObject.name, existSlot == null ? string.Empty : existSlot.slot.gameObject.name);
                GlobalTools.DebugLog(temp, 3);
            }
        }
    }
    // 为啥用Co 在加载过外部挂件 二次加载同样内容挂件时 因为挂件大小的问题 会直接挂在原点上 随Update而变动
    private IEnumerator InitBubbleAndLabel(System.Action callback)
    {
        // Needs houseUI from ModelSlotListFromScene. Bubbles are cloned only for slots with meta;
        // a slot with a PremiseIconId gets a static image, the others animate one after another,
        // 0.03 real-time seconds apart.
        HouseViewBubble[] bubbles = houseUI.GetComponentsInChildren<HouseViewBubble>(true);
        for (int i = 0; i < bubbles.Length; i++)
        {
            HouseViewBubble hvb = bubbles[i];
            Slot s = null;
            if (view.slotDic.TryGetValue(hvb.m_index, out s) && s.slotMeta != null)
            {
                HouseViewBubble clone = Instantiate(view.bubble0, view.houseRt);
                clone.Init(hvb.m_index, (hvb.transform as RectTransform).anchoredPosition, view, view.typeIconMeta.MissionScene, 1.2f);
                clone.gameObject.SetActive(true);
                s.bubble = clone;
                if (s.slotMeta.PremiseIconId > 0)
                {
                    clone.UpdateImage(false, false, false);

                }
                else
                {
                    clone.PlayAnim();
                    yield return new WaitForSecondsRealtime(0.03f);
                }
            }
        }
        // Labels are built one real-time second after the bubbles, only for indices found in
        // slotDic.
        yield return new WaitForSecondsRealtime(1f);
        
        HouseViewLabel[] labels = houseUI.GetComponentsInChildren<HouseViewLabel>(true);
        for (int j = 0; j < labels.Length; j++)
        {
            HouseViewLabel hvl = labels[j];
            Slot s = null;
            if (view.slotDic.TryGetValue(hvl.m_index, out s))
            {
                HouseViewLabel clone = Instantiate(view.lable0, view.houseRt);
                clone.Init(hvl.m_index, (hvl.transform as RectTransform).anchoredPosition, 1.2f);
                s.label = clone;
            }
        }

        callback.Invoke();
    }
}
