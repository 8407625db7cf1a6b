/*
 * Runs a furniture-design screen for one mission: it sizes screen borders, shows the mission's
 * placement requirements, loads a 3D house scene rendered into a RenderTexture, and tracks
 * progress as furniture is placed into slots. Init sets up the UI and hands itself to the scene,
 * model, place, save, image and model-list helpers, then starts the scene load. LoadSceneCallback
 * and InitView then reveal the panel and report through finishCallback. Progress, bubble images
 * and the guide finger are recomputed from slotDic, which the helpers share with this class.
 * Closing saves state, records the mission in PlayerPrefs, destroys spawned objects and hides the
 * panel.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// Coordinator that the ShopView helper components receive in their Init calls; several branches
/// compare missionMeta.MissionId against fixed ids to switch buttons, guide points and purchase
/// rules on or off.
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class ShopViewCore : MonoBehaviour
{
    /// <summary>
    /// Read in nearly every method and never cleared; Init must run before any other member touches
    /// it.
    /// </summary>
    [NonSerialized] public MissionMeta missionMeta;
    [NonSerialized] public TypeIconMeta typeIconMeta;
    [NonSerialized] public Action<bool> finishCallback;
    [NonSerialized] public Camera sceneCamera;
    /// <summary>
    /// Shared with the helper components.
    /// </summary>
    [NonSerialized] public List<FurnitureSlot> modelSlotList;
    /// <summary>
    /// Slot lookup keyed by type icon id; progress, bubbles, navigation and cleanup all iterate it,
    /// and the slotDic[key] indexer reads in SkipToBubble throw if an id from the mission data is
    /// missing.
    /// </summary>
    [NonSerialized] public Dictionary<int, Slot> slotDic;
    /// <summary>
    /// Created once by InitSceneCamera and reused on later inits; SaveHouseImage may replace it
    /// with a non-antialiased texture.
    /// </summary>
    [NonSerialized] public RenderTexture sceneRt;
    public RectTransform borderTop;
    public RectTransform borderBottom;
    public RectTransform borderLeft;
    public RectTransform borderRight;
    public ShopViewScene shopViewScene;
    public ShopViewModel shopViewModel;
    public ShopViewPlace shopViewPlace;
    public ShopViewSave shopViewSave;
    public ShopViewImage shopViewImage;
    public ModelList modelList;
    public Text txtFinishTop;
    public GameObject searchObj;
    public GameObject shopObj;
    public GameObject ownBgObj;
    public GameObject shopLabelObj;
    public GameObject shopContentObj;
    public Toggle togShow;
    public Text txtGold;
    public Text txtDiamond;
    public Text txtFinish;
    public Image imgFinish;
    public Sprite btnFinish;
    public NeedCtrl[] needs;
    public RawImage rimgSceneView;
    public RectTransform houseRt;
    public HouseViewBubble bubble0;
    public HouseViewLabel lable0;
    public GameObject fingerGroup;
    public GameObject backButton;
    public GameObject topButton;
    public GameObject showToggleButton;
    public GameObject shade;

    /// <summary>
    /// Set from shopViewSave.GetDesignState once the scene loads; decides which path reveals the
    /// panel.
    /// </summary>
    public bool isSave;
    /// <summary>
    /// Number of requirement rows in play: each configured condition plus the always-present total
    /// count row.
    /// </summary>
    protected int needMaxCount;
    Action closeCallback;
    /// <summary>
    /// Seeded with a fixed value, so each instance produces the same random sequence when picking
    /// slots in SkipToBubble.
    /// </summary>
    System.Random ran = new System.Random(10);
    /// <summary>
    /// Records, before new needs are applied, whether the model list already had colour, material
    /// or style filters, so NeedHint can still hint when the new condition list is empty.
    /// </summary>
    bool isNeed;
    /// <summary>
    /// Set by GuideNeed1 to suppress one hint from NeedHint.
    /// </summary>
    bool isGuideNeed;
    Transform missionPanel;
    MissionSlider slider;
    /// <summary>
    /// Highest placed-furniture count already reported by SendScenePoint; reset to 0 in Init so
    /// each session reports only new highs.
    /// </summary>
    protected int maxPro;

    /// <summary>
    /// Type icon id of the selected slot; 0 or an unknown key means no slot is selected.
    /// </summary>
    public int CurrentSlot { get; private set; }
    public int CurrentModel { get; private set; }


    /// <summary>
    /// The panel starts at scale zero and with the shade on; it becomes visible only after the
    /// scene loads, through LoadSceneCallback, InitView or the LoadDesignState callback depending
    /// on isSave and the mission id.
    /// </summary>
    public virtual void Init(MissionMeta missionMeta, TypeIconMeta typeIconMeta, Action<bool> finishCallback, Action closeCallback, MissionSlider slider)
    {
        this.slider = slider;

        // The layout is designed for 1920x1080; extra width is split between two side bars, e.g. a
        // 2400-wide screen gives each side bar 240 units.
        if (RateAdaptation.Instance.GameWidth > 1920)
        {
            float sideWidth = (RateAdaptation.Instance.GameWidth - 1920) / 2f;
            borderLeft.sizeDelta = new Vector2(sideWidth, 1080);
            borderRight.sizeDelta = new Vector2(sideWidth, 1080);
        }
        if (RateAdaptation.Instance.GameHeight > 1080)
        {
            float sideWidth = (RateAdaptation.Instance.GameHeight - 1080) / 2f;
            borderTop.sizeDelta = new Vector2(1920, sideWidth);
            borderBottom.sizeDelta = new Vector2(1920, sideWidth);
        }

        // Cached because the reveal paths later shift this panel to x = 2314 and back.
        missionPanel = MainUI.Instance.fullPanelRoot.Find("MissionPanel").GetComponent<RectTransform>();

        // Puts the mission panel back at the origin unless the first guide flag character is '0'.
        if (PlayerData.Instance.guideDate1[0] != '0')
        {
            missionPanel.localPosition = new Vector3(0, 0, 0);
        }

        this.closeCallback = closeCallback;
        isGuideNeed = false;

        shade.SetActive(true);
        (transform as RectTransform).SetAsFirstSibling();

        maxPro = 0;
        fingerGroup.SetActive(false);
        // The back button is hidden for four mission ids, the top button for two and the show
        // toggle for one.
        backButton.SetActive(missionMeta.MissionId != 10001 && 
                            missionMeta.MissionId != 10000 && 
                            missionMeta.MissionId != 19998 &&
                            missionMeta.MissionId != 19999);

        topButton.SetActive(missionMeta.MissionId != 10001 && 
                            missionMeta.MissionId != 19998);
        showToggleButton.SetActive(missionMeta.MissionId != 10001);

        // Keeps the panel invisible while the scene loads.
        transform.localScale = Vector3.zero;
        this.missionMeta = missionMeta;
        this.typeIconMeta = typeIconMeta;
        this.finishCallback = finishCallback;

        togShow.isOn = true;
        // Mission 19998 swaps the shop area for the own-items background and skips the progress
        // rows entirely.
        if(missionMeta.MissionId == 19998)
        {
            txtFinish.text = TextContentMeta.GetText(12078);
            txtFinishTop.text = TextContentMeta.GetText(12078);
            shopObj.SetActive(false);
            searchObj.SetActive(false);
            ownBgObj.SetActive(true);
            shopLabelObj.SetActive(false);
            shopContentObj.SetActive(false);
        }
        else
        {
            // The other branch null-checks these references, so these objects may be left
            // unassigned on some prefabs.
            if (txtFinishTop != null)
            {
                txtFinishTop.text = TextContentMeta.GetText(12016);
            }
            if(shopObj != null)
            {
                shopObj.SetActive(true);
            }
            if (searchObj != null)
            {
                searchObj.SetActive(true);
            }
            if (ownBgObj != null)
            {
                ownBgObj.SetActive(false);
            }
            if (shopLabelObj != null)
            {
                shopLabelObj.SetActive(true);
            }
            if (shopContentObj != null)
            {
                shopContentObj.SetActive(true);
            }
            

            ResetProgress();
        }
        
        // Helpers are initialised before LoadScene so they all hold this instance when scene
        // callbacks arrive.
        shopViewScene.Init(this);
        shopViewModel.Init(this);
        shopViewPlace.Init(this);
        shopViewSave.Init(this);
        shopViewImage.Init(this);
        modelList.Init(this);
        // Currency listeners are attached only for missions other than 10001 and 19998; CleanAll
        // detaches them.
        if (missionMeta.MissionId != 10001 && missionMeta.MissionId != 19998)
        {
            PlayerData.Instance.OnGoldChange += GoldChangeEvent;
            PlayerData.Instance.OnDiamondChange += DiamondChangeEvent;
            // Called once directly so the labels show current values before any change event
            // fires.
            GoldChangeEvent();
            DiamondChangeEvent();
        }

        shopViewScene.LoadScene();
    }

    /// <summary>
    /// Fills the requirement rows from index 0 in order, so a mission with only condition 2 uses
    /// needs[0]. needs[2] is always the total-count row. Example: ConditionNum1 = 3 and
    /// ConditionNum2 = 0 give i = 1, needMaxCount = 2, and needs[1] is hidden.
    /// </summary>
    void ResetProgress()
    {
        int i = 0;
        if (missionMeta.ConditionNum1 > 0)
        {
            SetNeedUI(needs[i], missionMeta.ConditionNum1, missionMeta.ItemTextId1, missionMeta.ConditionId1);
            i++;
        }
        if (missionMeta.ConditionNum2 > 0)
        {
            SetNeedUI(needs[i], missionMeta.ConditionNum2, missionMeta.ItemTextId2, missionMeta.ConditionId2);
            i++;
        }
        needs[2].gameObject.SetActive(true);
        needs[2].Init(TextContentMeta.GetText(11163), typeIconMeta.Low);
        needMaxCount = i + 1;
        if(missionMeta.MissionId != 19998)
        {
            txtFinish.text = string.Format("{0} (0/{1})", TextContentMeta.GetText(12016), needMaxCount);
        }
        
        // Hides the unused condition rows left after the configured ones.
        for (; i < 2; i++)
        {
            needs[i].gameObject.SetActive(false);
        }
        // Starts the finish button in its grey, disabled look; UpdateProgress later swaps in
        // btnFinish once every requirement is met.
        imgFinish.sprite = null;
        imgFinish.color = new Color(124.0f / 255, 124.0f / 255, 124.0f / 255);
    }

    /// <summary>
    /// Builds the title as first text id, then the names of every condition that is not a type id
    /// (id / 100 != 6), then the second text id, separated by spaces.
    /// </summary>
    void SetNeedUI(NeedCtrl needCtrl, int conditionNum, int[] itemTextId, int[] conditionId)
    {
        needCtrl.gameObject.SetActive(true);
        string title = TextContentMeta.GetText(itemTextId[0]) + " ";
        foreach (int v in conditionId)
        {
            if (v / 100 != 6)
            {
                title = title + TextContentMeta.GetText(FurnitureClassMeta.Get(v).name) + " ";
            }
        }
        title += TextContentMeta.GetText(itemTextId[1]);
        needCtrl.Init(title, conditionNum);
    }

    /// <summary>
    /// A null sceneObject counts as a failed load: finishCallback gets false and the panel is
    /// hidden.
    /// </summary>
    public void LoadSceneCallback(GameObject sceneObject)
    {
        bool isLoadSuccess = sceneObject != null;
        if (isLoadSuccess)
        {
            isSave = shopViewSave.GetDesignState();
            // An unsaved mission 10001 is revealed at once; unsaved other missions wait for
            // InitView, saved ones for LoadDesignState.
            if(!isSave && missionMeta.MissionId == 10001)
            {
                transform.localScale = Vector3.one;
                (transform as RectTransform).SetAsLastSibling();
                if (finishCallback != null)
                {
                    finishCallback(true);
                }
            }

            // Once the house is ready, model placement is refreshed, a view update is queued for
            // end of frame, and saved design state is restored; the shade is removed only after
            // that restore finishes.
            shopViewScene.InitOnHouseReady(() =>
            {
                shopViewPlace.UpdateModelPlace();
                StartCoroutine(UpView());
                shopViewSave.LoadDesignState(() =>
                {
                    if(isSave)
                    {
                        transform.localScale = Vector3.one;
                        (transform as RectTransform).SetAsLastSibling();
                        missionPanel.localPosition = new Vector3(2314, 0, 0);
                        if (finishCallback != null)
                        {
                            finishCallback(true);
                        }
                    }
                    shade.SetActive(false);
                });
            });
            // Runs straight after registering the house-ready callback, so camera and render
            // target are set even before that callback fires.
            InitSceneCamera(sceneObject);
        }
        else
        {
            if (finishCallback != null)
            {
                finishCallback(isLoadSuccess);
            }
            MainUI.Instance.HideFullPanel(gameObject, GetType());
        }
    }

    /// <summary>
    /// The camera is disabled so it draws only on explicit Render calls (InitView, UpdateView,
    /// SaveHouseImage), and it targets sceneRt, which the RawImage shows.
    /// </summary>
    protected virtual void InitSceneCamera(GameObject sceneObject)
    {
        Transform sceneTransform = sceneObject.transform;
        sceneCamera = sceneTransform.GetComponentInChildren<Camera>();
        AudioListener audioListener = sceneCamera.GetComponent<AudioListener>();
        if (audioListener != null)
        {
            audioListener.enabled = false;
        }
        sceneCamera.enabled = false;

        if (sceneRt == null)
        {
            // 1296x1080 with a 24-bit depth buffer and 8x multisampling.
            sceneRt = new RenderTexture(1296, 1080, 24);
            sceneRt.antiAliasing = 8;
        }
        rimgSceneView.texture = sceneRt;
        sceneCamera.targetTexture = sceneRt;

        StartCoroutine(InitView());
    }



    /// <summary>
    /// Waits for end of frame so the first Render happens after the scene objects have settled,
    /// then reveals unsaved non-10001 missions.
    /// </summary>
    protected IEnumerator InitView()
    {
        yield return new WaitForEndOfFrame();
        if (sceneCamera != null)
        {
            sceneCamera.Render();
        }
        if (!isSave && missionMeta.MissionId != 10001)
        {
            transform.localScale = Vector3.one;
            (transform as RectTransform).SetAsLastSibling();
            if (finishCallback != null)
            {
                finishCallback(true);
            }
            missionPanel.localPosition = new Vector3(2314, 0, 0);
        }
    }

    /// <summary>
    /// Deferred to end of frame so the render and progress counts see this frame's placement
    /// changes.
    /// </summary>
    public IEnumerator UpView()
    {
        yield return new WaitForEndOfFrame();
        UpdateView();
    }

    void UpdateView()
    {
        if (sceneCamera != null)
        {
            sceneCamera.Render();
        }
        UpdateProgress();
        HandShowCtrl();
    }

    /// <summary>
    /// Resets CurrentModel to 0 whenever the slot changes; other bubbles stop animating and the
    /// model list is filtered to the slot's meta, or given null when the slot id is not in slotDic.
    /// </summary>
    public virtual void SelectSlot(int index, bool isUpdateModelList = true)
    {
        Slot slot = null;
        CurrentSlot = index;
        CurrentModel = 0;
        slotDic.TryGetValue(index, out slot);
        if (isUpdateModelList)
        {
            StopBuddleAnim(index);
            modelList.FiltrateModel(slot == null ? null : slot.slotMeta);
        }
        UpdateBuddleImage();

        // Selecting anything forces the show toggle back on.
        if (!togShow.isOn) { togShow.isOn = true; }
    }

    /// <summary>
    /// Returns true only when a valid slot is selected, i.e. the model was actually applied to a
    /// slot.
    /// </summary>
    public bool SelectModel(int modelId, bool isUpdateModelList = true)
    {
        CurrentModel = modelId;
        bool isChange = CurrentSlot > 0 && slotDic.ContainsKey(CurrentSlot);
        if (isChange)
        {
            slotDic[CurrentSlot].bubble.StopAnim();
            shopViewModel.SelectModel(CurrentSlot, modelId);
        }
        if (isUpdateModelList)
        {
            modelList.RefreshModel(modelId);
        }
        UpdateBuddleImage();
        if (!togShow.isOn) { togShow.isOn = true; }
        return isChange;
    }

    /// <summary>
    /// Stops every bubble except the one whose index matches.
    /// </summary>
    public void StopBuddleAnim(int index)
    {
        foreach (Slot slot in slotDic.Values)
        {
            if (slot.bubble != null && slot.bubble.m_index != index)
            {
                slot.bubble.StopAnim();
            }
        }
    }

    /// <summary>
    /// A bubble is enabled when its slot has no premise, or when the premise slot has a spawned
    /// furniture object; outside mission 10001 that furniture must also not need purchase. The last
    /// UpdateImage argument is true when furniture data exists but its object has not spawned.
    /// </summary>
    public void UpdateBuddleImage()
    {
        foreach (Slot slot in slotDic.Values)
        {
            if (slot.bubble != null)
            {
                bool enable = true;
                if (slot.slotMeta.PremiseIconId > 0)
                {
                    Slot premiseSlot = null;
                    slotDic.TryGetValue(slot.slotMeta.PremiseIconId, out premiseSlot);
                    if (missionMeta.MissionId != 10001)
                    {
                        enable = premiseSlot != null && premiseSlot.furnitureGo != null && !premiseSlot.needPurchase;
                    }
                    else
                    {
                        enable = premiseSlot != null && premiseSlot.furnitureGo != null;
                    }
                }
                slot.bubble.UpdateImage(slot.bubble.m_index == CurrentSlot, enable, slot.furnitureMeta != null && slot.furnitureGo == null);
            }

            if (slot.label != null && slot.furnitureGo != null)
            {
                // Purchase labels appear only on visible furniture that still needs buying, and
                // never in mission 10001.
                slot.label.gameObject.SetActive(missionMeta.MissionId != 10001 && slot.furnitureGo.activeSelf && slot.needPurchase);
            }
        }
    }

    /// <summary>
    /// Counts slots with LinkId &lt;= 0 whose furniture is spawned and active, tests each
    /// configured condition on that set, and adds one more point if the count reaches
    /// typeIconMeta.Low. Example: Low = 5, five placed slots and condition 1 met with no condition
    /// 2 gives 2/2 and enables the finish button.
    /// </summary>
    public virtual void UpdateProgress()
    {
        int tmpProgress = 0;
        int needProgress = typeIconMeta.Low;
        // 判断整体进度及条件1进度
        List<Slot> progressSlots = new List<Slot>();
        foreach (Slot slot in slotDic.Values)
        {
            if (slot.slotMeta.LinkId <= 0 && slot.furnitureMeta != null && slot.furnitureGo != null && slot.furnitureGo.activeSelf)
            {
                progressSlots.Add(slot);
                tmpProgress++;
            }
        }
        int progressCount = 0;

        if (missionMeta.ConditionNum1 > 0)
        {
            int tmpProgress1 = UpdateProgressNeed(progressSlots, missionMeta.ConditionId1);
            if (needs[0].Refresh(tmpProgress1))
            {
                progressCount++;
            }
        }
        if (missionMeta.ConditionNum2 > 0)
        {
            int tmpProgress2 = UpdateProgressNeed(progressSlots, missionMeta.ConditionId2);
            if (needs[1].Refresh(tmpProgress2))
            {
                progressCount++;
            }
        }
        if (tmpProgress >= needProgress)
        {
            progressCount++;
        }

        // The total row is refreshed, but its result is not counted here; the count check above
        // covers it.
        needs[2].Refresh(tmpProgress);
        if(missionMeta.MissionId != 19998)
        {
            txtFinish.text = string.Format("{0} ({1}/{2})", TextContentMeta.GetText(12016), progressCount, needMaxCount);
        }
        
        // Holding back while a model is still loading keeps the finish button from enabling
        // mid-placement.
        if (progressCount >= needMaxCount && !shopViewModel.IsLoading())
        {
            imgFinish.sprite = btnFinish;
            imgFinish.color = Color.white;
        }
        else
        {
            // Other code reads imgFinish.sprite == btnFinish as the "requirements met" flag, so
            // the grey state must clear the sprite.
            imgFinish.sprite = null;
            imgFinish.color = new Color(124.0f / 255, 124.0f / 255, 124.0f / 255);
        }

        SendScenePoint(tmpProgress);
    }

    /// <summary>
    /// Reports a new progress high to the "info_guide" endpoint only for missions 10001, 10000 and
    /// 19999 while the player has fewer than 3 works; value is 100, 101 or 102 by mission, and the
    /// response is ignored.
    /// </summary>
    protected void SendScenePoint(int progress)
    {
        if (PlayerData.Instance.GetWorksCount() < 3 && progress > maxPro)
        {
            if (missionMeta.MissionId == 10001 || missionMeta.MissionId == 10000 || missionMeta.MissionId == 19999)
            {
                maxPro = progress;
                int value;
                if (missionMeta.MissionId == 10001)
                {
                    value = 100;
                }
                else if (missionMeta.MissionId == 10000)
                {
                    value = 101;
                }
                else
                {
                    value = 102;
                }
                NetWork.Instance.NetWortRequest("info_guide", JsonUtility.ToJson(new NormalInfoSend()
                {
                    value = value,
                    msg = maxPro.ToString()
                }),
                            x =>
                            {
                            });
            }
        }
    }

    /// <summary>
    /// Every id in the condition list must match, decided by id / 100: 2 checks colour ids, 3
    /// material ids, 5 style ids, 6 the exact type id; other prefixes always pass. Example: {205,
    /// 601} counts a slot only if its colours contain 205 and its type is 601. An empty list
    /// matches every slot.
    /// </summary>
    protected int UpdateProgressNeed(List<Slot> slots, int[] conditionId)
    {
        int tmpProgress = 0;
        foreach (Slot slot in slots)
        {
            bool isMatch = true;
            foreach (int condition in conditionId)
            {
                switch (condition / 100)
                {
                    case 2:
                        isMatch = isMatch && slot.furnitureMeta.FurnitureColorId.Contains(condition);
                        break;
                    case 3:
                        isMatch = isMatch && slot.furnitureMeta.FurnitureMaterialId.Contains(condition);
                        break;
                    case 5:
                        isMatch = isMatch && slot.furnitureMeta.FurnitureStyleId.Contains(condition);
                        break;
                    case 6:
                        isMatch = isMatch && slot.furnitureMeta.FurnitureTypeId == condition;
                        break;
                    default:
                        break;
                }
                if (!isMatch)
                {
                    break;
                }
            }
            if (isMatch)
            {
                tmpProgress++;
            }

        }
        return tmpProgress;
    }

    /// <summary>
    /// Records the model first so it stays current even if the scroll callback runs later.
    /// </summary>
    public void ScrollToFurniture(int id)
    {
        CurrentModel = id;
        modelList.ScrollToModel(id, () =>
        {
            modelList.RefreshModel(id);
        });
    }

    /// <summary>
    /// Uses unscaled real time, so the delay ignores Time.timeScale.
    /// </summary>
    IEnumerator Wait(float second, Action callback)
    {
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    #region trigger

    void GoldChangeEvent()
    {
        if (txtGold != null)
        {
            int gold = PlayerData.Instance.Gold;
            // "N0" gives grouped digits with no decimals, e.g. 12345 → "12,345" in cultures that
            // use commas.
            txtGold.text = gold.ToString("N0");
        }
    }

    void DiamondChangeEvent()
    {
        if (txtDiamond != null)
        {
            int diamond = PlayerData.Instance.Diamond;
            txtDiamond.text = diamond.ToString("N0");
        }
    }

    #endregion trigger

    #region Close

    void CleanBubble()
    {
        // The children are copied to a list first so destruction does not happen while the
        // transform's child enumeration is running.
        List<GameObject> cleanList = new List<GameObject>();
        foreach (RectTransform t in houseRt.transform)
        {
            cleanList.Add(t.gameObject);
        }

        for (int i = 0; i < cleanList.Count; i++)
        {
            Destroy(cleanList[i]);
        }
    }

    void CleanModel()
    {
        foreach (Slot slot in slotDic.Values)
        {
            if (slot.furnitureGo != null)
            {
                Destroy(slot.furnitureGo);
            }
        }
    }

    /// <summary>
    /// Destroys bubbles under houseRt and every spawned furniture object, then lets the model
    /// helper clean up and detaches the currency handlers.
    /// </summary>
    public void CleanAll()
    {
        CleanBubble();
        CleanModel();
        shopViewModel.Clean();
        if (missionMeta.MissionId != 10001)
        {
            PlayerData.Instance.OnGoldChange -= GoldChangeEvent;
            PlayerData.Instance.OnDiamondChange -= DiamondChangeEvent;
        }
    }

    #endregion Close

    #region BTN Function

    /// <summary>
    /// Reads the active RenderTexture into a new texture and always restores the previous active
    /// target. If pixel (0,0) has all four channels equal, sceneRt is replaced with a
    /// non-multisampled texture, camera and RawImage are repointed to it, and the capture is
    /// rendered and read again.
    /// </summary>
    public Texture2D SaveHouseImage()
    {
        RenderTexture cur = RenderTexture.active;
        RenderTexture.active = sceneRt;
        Texture2D image = new Texture2D(sceneRt.width, sceneRt.height);
        image.ReadPixels(new Rect(0, 0, sceneRt.width, sceneRt.height), 0, 0);
        try
        {
            var point = image.GetPixel(0, 0);
            if (point.a.Equals(point.b) && point.r.Equals(point.g) && point.b.Equals(point.r))
            {
                sceneRt = new RenderTexture(sceneRt.width, sceneRt.height, 24);
                sceneRt.antiAliasing = 1;
                sceneCamera.targetTexture = sceneRt;
                rimgSceneView.texture = sceneRt;
                sceneCamera.Render();
                RenderTexture.active = sceneRt;
                image = new Texture2D(sceneRt.width, sceneRt.height);
                image.ReadPixels(new Rect(0, 0, sceneRt.width, sceneRt.height), 0, 0);
            }
        }
        catch
        {
            Debug.Log("reScreenShot error from android.");
        }
        RenderTexture.active = cur;
        return image;
    }

    /// <summary>
    /// True when the model helper reports a negative count for any key in modelCount.
    /// </summary>
    bool IsBuy()
    {
        var tmp = shopViewModel.modelCount;
        foreach (var model in tmp)
        {
            if (shopViewModel.GetModelCount(model.Key) < 0) { return true; }
        }
        return false;
    }

    /// <summary>
    /// Mission 19998 just leaves. Otherwise the finish sprite decides the popup: requirements popup
    /// when unmet, unpurchased popup when met and IsBuy is true (outside mission 10001), share
    /// popup otherwise.
    /// </summary>
    public void OnFinish()
    {
        MusicTool.Instance.PlaySound();
        if(missionMeta.MissionId != 19998)
        {
            fingerGroup.SetActive(false);
        }
        if (missionMeta.MissionId == 19998)
        {
            BackScene();
        }
        else
        {
            if (imgFinish.sprite != btnFinish)
            {
                MainUI.Instance.ShowPopup<PopupDesignNeedMgr>().Init(this);
            }
            else if (imgFinish.sprite == btnFinish && IsBuy() && missionMeta.MissionId != 10001)
            {
                //数家第一份工作
                if (PlayerData.Instance.GetWorksCount() == 1)
                {
                     GuideMgr.Instance.SendPoint(19);
                }
                MainUI.Instance.ShowPopup<PopupUnpurchasedMgr>().Init(this);
            }
            else
            {
                GuideMgr.Instance.SendPoint(3);
                if (PlayerData.Instance.GetWorksCount() == 1)
                {
                    GuideMgr.Instance.SendPoint(19);
                }
                MainUI.Instance.ShowPopup<PopupShareMgr>().Init(this);
            }
        }
    }

    /// <summary>
    /// Shows the hint finger only while requirements are met, the player has fewer than 4 works and
    /// every slot holds active furniture; an empty slotDic counts as complete.
    /// </summary>
    public void HandShowCtrl()
    {
        if(missionMeta.MissionId == 19998)
        {
            return;
        }
        if (PlayerData.Instance.GetWorksCount() >= 4 || imgFinish.sprite != btnFinish)
        {
            fingerGroup.SetActive(false);
            return;
        }
        else
        {
            bool isFinish = true;
            foreach (Slot slot in slotDic.Values)
            {
                if (slot.furnitureGo == null || !slot.furnitureGo.activeSelf)
                {
                    isFinish = false;
                    break;
                }
            }
            fingerGroup.SetActive(isFinish);
        }
    }

    /// <summary>
    /// Marks the call as guide-driven so NeedHint skips its hint once.
    /// </summary>
    public void GuideNeed1()
    {
        isGuideNeed = true;
        OnClickNeed1();
    }

    public void OnClickNeed1()
    {
        if(missionMeta.MissionId == 19999)
        {
            // For mission 19999, advances a guide step only when these flag characters hold,
            // writing '2' at index 4 of thirdGuide.
            if(PlayerData.Instance.thirdGuide[4].Equals('0') && PlayerData.Instance.thirdGuide[3].Equals('2') && PlayerData.Instance.guideDate1[11].Equals('0'))
            {
                GuideMgr.Instance.InitSpace(17);
                PlayerData.Instance.thirdGuide = PlayerData.Instance.thirdGuide.Remove(4, 1).Insert(4, "2");
                GuideMgr.Instance.SendPoint(29);
            }
        }
        MusicTool.Instance.PlaySound();
        SkipToBubble(missionMeta.TypeIconId1, missionMeta.ConditionId1);
    }

    public void OnClickNeed2()
    {
        MusicTool.Instance.PlaySound();
        SkipToBubble(missionMeta.TypeIconId2, missionMeta.ConditionId2);
    }

    /// <summary>
    /// Wraps each slot key in its own one-element group, so every slot is a candidate and no
    /// condition filter applies.
    /// </summary>
    public void OnClickNeed3()
    {
        MusicTool.Instance.PlaySound();
        int[][] typeIconId = new int[slotDic.Count][];
        int i = 0;
        foreach (int key in slotDic.Keys)
        {
            typeIconId[i] = new int[] { key };
            i++;
        }
        SkipToBubble(typeIconId, new int[0]);
    }

    /// <summary>
    /// Walks the groups in order and picks one random slot per group; the first pick that is
    /// unlinked, not yet built and has its premise satisfied wins. A premise is satisfied when its
    /// slot is unlinked with active furniture that needs no purchase, or any such furniture in
    /// mission 10001.
    /// </summary>
    void SkipToBubble(int[][] typeIconId, int[] conditionId)
    {
        int index = 0;
        Slot slot = null;
        // can build
        for (index = 0; index < typeIconId.GetLength(0); index++)
        {
            // Next(0, n) returns a value below n, so rand indexes into the group.
            int rand = ran.Next(0, typeIconId[index].Length);
            if (rand >= typeIconId[index].Length) { rand = 0; }
            Slot tmpSlot = slotDic[typeIconId[index][rand]];
            // not link
            if (tmpSlot.slotMeta.LinkId <= 0)
            {
                // is not build
                if (tmpSlot.furnitureGo == null || !tmpSlot.furnitureGo.activeSelf)
                {
                    // not have premise icon
                    if (tmpSlot.slotMeta.PremiseIconId == 0)
                    {
                        slot = tmpSlot;
                        break;
                    }
                    else
                    {
                        Slot premiseSlot = slotDic[tmpSlot.slotMeta.PremiseIconId];
                        // not link
                        if (premiseSlot.slotMeta.LinkId <= 0)
                        {
                            // have premise icon
                            if (premiseSlot.furnitureMeta != null && premiseSlot.furnitureGo != null && premiseSlot.furnitureGo.activeSelf)
                            {
                                // premise icon is not purchase or in newshop
                                if (!premiseSlot.needPurchase || missionMeta.MissionId == 10001)
                                {
                                    slot = tmpSlot;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        // 没有可以建造的了，随便给一个
        if (slot == null)
        {
            // Falls back to a random slot from the first group, so typeIconId must hold at least
            // one group.
            int rand = ran.Next(0, typeIconId[0].Length);
            if (rand >= typeIconId[0].Length) { rand = 0; }
            slot = slotDic[typeIconId[0][rand]];
        }

        // Must be read before the next line replaces modelList.needs.
        isNeed = modelList.needs != null && (modelList.needs.colorNeeds.Count > 0 || modelList.needs.materalNeeds.Count > 0 || modelList.needs.styleNeeds.Count > 0);

        modelList.needs = modelList.filtrateMgr.SetNeed(conditionId, this);
        foreach (int item in conditionId)
        {
            // The first condition id of 600 or more becomes the model list's type filter.
            if (item >= 600)
            {
                modelList.typeNeed = item;
                break;
            }
        }
        SelectSlot(slot.slotMeta.TypeIconId);
        // If the chosen slot is already built, the list scrolls to its current furniture.
        if (slot.furnitureGo != null && slot.furnitureGo.activeSelf)
        {
            ScrollToFurniture(slot.furnitureMeta.FurnitureId);
        }

        NeedHint(conditionId);
    }

    /// <summary>
    /// Lists the non-type condition names comma-separated (trailing comma removed) in text 14022;
    /// with no conditions, text 14023 appears only when filters had been active before. Example:
    /// {201, 305} yields "name201,name305".
    /// </summary>
    void NeedHint(int[] conditionId)
    {
        if (isGuideNeed)
        {
            isGuideNeed = false;
            return;
        }
        if (conditionId.Length > 0)
        {
            string stype = string.Empty;
            foreach (int id in conditionId)
            {
                if (id / 100 != 6)
                {
                    stype += TextContentMeta.GetText(FurnitureClassMeta.Get(id).name) + ",";
                }
            }
            if (stype.Length > 0)
            {
                stype = stype.Remove(stype.Length - 1, 1);
            }
            stype = string.Format(TextContentMeta.GetText(14022), stype);
            GuideMgr.Instance.LightHint(stype);
        }
        else if (isNeed)
        {
            GuideMgr.Instance.LightHint(14023);
        }
    }

    /// <summary>
    /// While guideDate4[0] is '0', leaving with placed furniture or a loading model first asks for
    /// confirmation; the loading check runs only inside the loop, so it is skipped when slotDic is
    /// empty.
    /// </summary>
    public void OnBack()
    {
        bool hasOther = false;
        MusicTool.Instance.PlaySound();
        if (PlayerData.Instance.guideDate4[0] == '0')
        {
            foreach (Slot slot in slotDic.Values)
            {
                if ((slot.furnitureGo != null && slot.furnitureGo.activeSelf) || shopViewModel.IsLoading())
                {
                    hasOther = true;
                    MainUI.Instance.ShowPopup<DesignReminderPopup>().Init(() =>
                    {
                        BackScene();
                    });
                    break;
                }
            }
        }
        if (!hasOther)
        {
            BackScene();
        }
    }

    /// <summary>
    /// With a slider, the close waits for ReLoadBack to finish; otherwise the loading screen starts
    /// and the close begins at once.
    /// </summary>
    void BackScene()
    {
        if (slider != null)
        {
            FeaturedActControl.Instance.Init();
            MainUI.Instance.LoadingStart();
            slider.ReLoadBack(() =>
            {
                StartCoroutine(CloseScene());
                ScrewImageCtrl.instance.EnterWorksPage(0);
                ScrewImageCtrl.instance.SendTaskPoint(ScrewImageCtrl.FROM_CORE_DESIGN);
            });
        }
        else
        {
            MainUI.Instance.LoadingStart();
            StartCoroutine(CloseScene());
        }
    }

    /// <summary>
    /// Uses close type 2, which skips closeCallback.
    /// </summary>
    public void BackDaily()
    {
        FeaturedActControl.Instance.Init();
        MainUI.Instance.LoadingStart();
        StartCoroutine(CloseScene(2));
    }

    /// <summary>
    /// Saving and recording come before CleanAll, because both read slot furniture that CleanAll
    /// destroys.
    /// </summary>
    IEnumerator CloseScene(int type = 1)
    {
        yield return new WaitForEndOfFrame();
        MainUI.Instance.LoadingEnd();
        shopViewSave.SaveDesignState();
        RecordMission();
        CleanAll();
        shopViewScene.CleanSceneCache();
        Resources.UnloadUnusedAssets();
        ScrewImageCtrl.instance.AddScrewImage();
        MainUI.Instance.HideFullPanel(gameObject, GetType());
        if (closeCallback != null && type == 1)
        {
            closeCallback();
        }
    }

    /// <summary>
    /// The PlayerPrefs key "{UserId}-{MissionId}" is set to 1 if any root slot (LinkId 0 and no
    /// premise) has furniture data, and deleted otherwise.
    /// </summary>
    void RecordMission()
    {
        bool hasFurniture = false;
        foreach (Slot slot in slotDic.Values)
        {
            if (slot.furnitureMeta != null && slot.slotMeta.LinkId == 0 && slot.slotMeta.PremiseIconId == 0)
            {
                hasFurniture = true;
                break;
            }
        }
        if (hasFurniture)
        {
            PlayerPrefs.SetInt(PlayerData.Instance.UserId + "-" + missionMeta.MissionId, 1);
        }
        else
        {
            PlayerPrefs.DeleteKey(PlayerData.Instance.UserId + "-" + missionMeta.MissionId);
        }
    }

    /// <summary>
    /// Toggles the house overlay; back and top buttons follow the toggle except for the mission ids
    /// that keep them hidden.
    /// </summary>
    public virtual void OnShow(bool isShow)
    {
        MusicTool.Instance.PlaySound();
        houseRt.gameObject.SetActive(isShow);
        if (missionMeta.MissionId != 19998 && 
            missionMeta.MissionId != 10000 && 
            missionMeta.MissionId != 19999)
        {
            backButton.SetActive(isShow);
        }
        if (missionMeta.MissionId != 19998)
        {
            topButton.SetActive(isShow);
        }
    }

    public void OnHelp()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowFaq(10001);
    }

    public void OnClickGold()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowPopup<RechargeMgr>().OnClickCash(true);
    }

    public void OnClickDiamond()
    {
        MusicTool.Instance.PlaySound();
        MainUI.Instance.ShowPopup<RechargeMgr>().OnClickDiam(true);
    }

    #endregion BTN Function

}
