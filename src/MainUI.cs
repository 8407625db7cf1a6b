/*
 * Acts as the central UI controller. It creates popups, stacked panels, full-screen panels and
 * animation overlays on demand, either from serialized prefab arrays or from Resources, and shows
 * or hides them with DOTween scale, slide and fade sequences. panelStack and fullPanelStack record
 * which panel sits on top, and panelDateStack holds saved social-page state that HidePanel replays
 * through EmployPanelDate when the user returns to a lower panel. shadeGo is switched on when a
 * transition starts and switched off in its completion callback. Most hide paths call
 * BackMainScene half a second later; when the main screen is in front, it either runs main-screen
 * checks or works through a pending order string with a chain of purchase requests and replies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using XLua;

/// <summary>
/// Hotfix and ReflectionUse are XLua attributes, so Lua code can patch and reflect on this class's
/// members.
/// </summary>
[Hotfix]
[ReflectionUse]
public class MainUI : MonoBehaviour {
    /// <summary>
    /// Set in Awake only when still empty, and cleared in OnDestroy only if it still points at this
    /// object, so a second MainUI never replaces the first.
    /// </summary>
    public static MainUI Instance { get; private set; }

    /// <summary>
    /// Parent of every popup. popUpShadow is also a child here, because GetShadowSiblingIndex reads
    /// its sibling index and then walks popupRoot's children from that position.
    /// </summary>
    public Transform popupRoot;
    public Transform animRoot;
    public Transform animTopRoot;
    public Transform panelRoot;
    public Transform fullPanelRoot;
    public GameObject choosePanelGo;
    public FirstUIMgr firstUIMgr;
    public FaqPopupMgr faqPanel;
    public GameObject loadingGo;
    /// <summary>
    /// Switched on when a transition or load begins and off when it ends; the completion callbacks
    /// below are what turn it off again.
    /// </summary>
    public GameObject shadeGo;
    /// <summary>
    /// Backdrop for the first stacked panel: faded from alpha 0 to 1 when the first panel opens,
    /// and from 1 to 0 when the last one closes.
    /// </summary>
    public Image imgShadow;
    /// <summary>
    /// One backdrop shared by all popups. It is moved in the hierarchy so that it sits just beneath
    /// the topmost visible popup.
    /// </summary>
    public Image popUpShadow;
    public GameObject debugGo;
    public Animation animTop;
    public Animation animLeft;
    public Animation animLeft2;
    public Animation animRight;
    public Animation animUpLv;
    public ParticleSystem particleUpLvL;
    public ParticleSystem particleUpLvR;
    /// <summary>
    /// Delayed loading-indicator coroutine, started by the first LoadingStart and stopped by the
    /// LoadingEnd that brings loadNum back to zero.
    /// </summary>
    private Coroutine loadCoroutine;
    private EventSystem curEvent;
    /// <summary>
    /// The top entry is the visible panel. ShowPanel pushes, HidePanel pops and CleanPanel clears
    /// it. The same GameObject can be pushed more than once when an open panel is reopened.
    /// </summary>
    private Stack<GameObject> panelStack = new Stack<GameObject>();
    /// <summary>
    /// Full panels pushed by MoveFullPanelHide and popped by HideFullPanel; every entry below the
    /// top is parked off-screen.
    /// </summary>
    private Stack<GameObject> fullPanelStack = new Stack<GameObject>();
    /// <summary>
    /// Snapshots of social pages, pushed by the RecordPanelDate overloads and consumed top-first by
    /// EmployPanelDate when HidePanel returns to a lower panel.
    /// </summary>
    public Stack<SocialData> panelDateStack = new Stack<SocialData>();
    /// <summary>
    /// Types of the full panels opened through ShowFullPanel. Each type is stored at most once
    /// because adding checks Exists first. MoveFirstUIPanel and IsNullFullPanel read only its
    /// count.
    /// </summary>
    private List<System.Type> fullPanelList = new List<System.Type>();
    /// <summary>
    /// Incremented by ShowFullPanelAnim and decremented by HideFullPanelAnim, so it counts panels
    /// opened through that pair.
    /// </summary>
    private int fullPanelNum;
    /// <summary>
    /// The running popUpShadow fade. It is killed before a new fade starts so that two tweens do
    /// not write the shadow colour at the same time.
    /// </summary>
    private Tweener shadowAnim;
    /// <summary>
    /// Static gate for checkLoadFinish, which waits frame by frame while this is false. HidePanel
    /// sets it on every return to a lower panel.
    /// </summary>
    public static bool loadFlag = true;

    /// <summary>
    /// Set to false when ShowPanel reopens a panel already in the stack, and back to true when the
    /// last panel closes. While it is true, EmployPanelDate skips re-initialising DesignBlogUI and
    /// DesignWorkUI.
    /// </summary>
    public bool IsFirstCenter = true; //解决跳转comment和命名标签的bug
    /// <summary>
    /// Decides whether the animated branch of ShowPopup activates popUpShadow.
    /// </summary>
    public bool isShowShade = true;

    /// <summary>
    /// Prefab lists searched in array order; the first prefab that carries component T is the one
    /// instantiated.
    /// </summary>
    [SerializeField]
    private GameObject[] panelGos;

    [SerializeField]
    private GameObject[] popupGos;

    [SerializeField]
    private GameObject[] fullpanelGos;

    [SerializeField]
    private GameObject[] animpanelGos;

    /// <summary>
    /// True when the latest return through HidePanel applied a saved social snapshot. It feeds the
    /// loadFlag decision.
    /// </summary>
    private bool isHaveToBack;
    /// <summary>
    /// Nesting depth of LoadingStart calls that have not yet been matched by LoadingEnd.
    /// </summary>
    private int loadNum;

    /// <summary>
    /// True while an order from NetWork.Instance.Order is being processed. BackMainScene does
    /// nothing while it is set, and every failure branch of the reply handlers clears it.
    /// </summary>
    private bool isOrder = false;
    /// <summary>
    /// orderId, type and goodsId are parsed from the order string in CheckRecharge. The reply
    /// handlers read these fields, not the values passed to the send methods.
    /// </summary>
    private string orderId;
    private int type;
    private int goodsId;
    /// <summary>
    /// Set by FeaturedActivity and compared with goodsId in BuyActivitySpecBack.
    /// </summary>
    private int ActCurrendID;

    /// <summary>
    /// A colon-separated pair copied from the showView field of some purchase replies;
    /// CheckPassUpgrade parses it and then clears it.
    /// </summary>
    public string PassUpgrade { get; set; }

    /// <summary>
    /// Sets the drag threshold in pixels to ceil(dpi / 42): a 420-dpi screen gets 10 and a 160-dpi
    /// screen gets ceil(3.81) = 4. A reported dpi of 0 gives 0.
    /// </summary>
    private void Start() {
        var radius = Mathf.Ceil(Screen.dpi / 42);
        EventSystem.current.pixelDragThreshold = (int)radius;
    }

    /// <summary>
    /// Returns the popup under popupRoot, inactive ones included. If there is none, it instantiates
    /// the first matching prefab, and this path does not animate or show it.
    /// </summary>
    public T GetPopup<T>() where T : MonoBehaviour {
        var popup = popupRoot.GetComponentInChildren<T>(true);
        if (popup == null) {
            GameObject go = null;
            for (var i = 0; i < popupGos.Length && go == null; i++) {
                if (popupGos[i].GetComponent<T>() != null) {
                    go = popupGos[i];
                }
            }

            popup = Instantiate(go, popupRoot).GetComponent<T>();
            // A newly made popup is sent to the back so it does not cover popups that are already
            // open.
            popup.transform.SetAsFirstSibling();
        }

        return popup;
    }

    /// <summary>
    /// Lookup only: returns null instead of creating the popup.
    /// </summary>
    public T GetPopupNull<T>() where T : MonoBehaviour {
        var popup = popupRoot.GetComponentInChildren<T>(true);
        return popup;
    }

    /// <summary>
    /// 仅用于实名认证校验
    /// </summary>
    /// <param name="popup"></param>
    /// <param name="popUpShadow"></param>
    /// <param name="callback"></param>
    public void ShowPopup2(GameObject popup, Image popUpShadow = null, Action callback = null) {
        // When no shadow is passed, the shared popUpShadow is used and its position is reset to
        // the centre.
        if (popUpShadow == null) {
            popUpShadow = this.popUpShadow;
            popUpShadow.rectTransform.anchoredPosition = Vector2.zero;
        }

        // Unlike ShowPopup, this turns shadeGo off at once instead of keeping it on during the
        // animation.
        shadeGo.SetActive(false);

        if (shadowAnim != null) {
            shadowAnim.Kill(false);
        }

        // The shadow starts fully transparent and fades to alpha 0.5 over 0.4 s.
        popUpShadow.color = new Color(0, 0, 0, 0);
        popUpShadow.gameObject.SetActive(true);
        popUpShadow.transform.SetAsLastSibling();
        shadowAnim = DOTween
                .ToAlpha(() => popUpShadow.color, C => popUpShadow.color = C, 0.5f, 0.4f)
                .OnComplete(() => {
                    shadeGo.SetActive(false);
                })
            ;

        // Pop-in sequence: scale 0.1 grows to 1.06 in 0.2 s, settles to 0.98 in 0.11 s, then to 1
        // in 0.2 s, 0.51 s in all. The callback runs only after the last step.
        popup.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        popup.gameObject.SetActive(true);
        popup.transform.SetAsLastSibling();
        popup.transform.DOScale(new Vector3(1.06f, 1.06f, 1.06f), 0.2f).OnComplete(() => {
            popup.transform.DOScale(new Vector3(0.98f, 0.98f, 0.98f), 0.11f).OnComplete(() => {
                popup.transform.DOScale(new Vector3(1, 1, 1), 0.2f).OnComplete(() => {
                    shadeGo.SetActive(false);
                    if (callback != null) {
                        callback();
                    }
                });
            });
        });
    }

    /// <summary>
    /// 仅用于实名认证校验
    /// </summary>
    /// <param name="popup"></param>
    /// <param name="popUpShadow"></param>
    /// <param name="callback"></param>
    public void HidePopup2(GameObject popup, Image popUpShadow, Action callback = null, bool isAnim = true) {
        if (popUpShadow == null) {
            popUpShadow = this.popUpShadow;
            popUpShadow.rectTransform.anchoredPosition = Vector2.zero;
        }

        if (shadowAnim != null) {
            shadowAnim.Kill(false);
        }

        // When GetShadowSiblingIndex finds a qualifying popup below and the shared shadow is in
        // use, the shadow is moved under that popup and stays visible. A shadow passed in by the
        // caller always fades out over 0.15 s and is then deactivated.
        var index = GetShadowSiblingIndex();
        if (index >= 0 && popUpShadow == this.popUpShadow) {
            popUpShadow.transform.SetSiblingIndex(index);
        }
        else {
            shadowAnim = DOTween
                    .ToAlpha(() => popUpShadow.color, C => popUpShadow.color = C, 0f, 0.15f)
                    .OnComplete(() => {
                        popUpShadow.gameObject.SetActive(false);
                    })
                ;
        }

        // The popup shrinks to zero, is sent to the back and deactivated, but is not destroyed.
        // Its scale stays at zero, and ShowPopup2 sets it to 0.1 again before the next showing.
        popup.transform.DOScale(Vector3.zero, 0.15f).OnComplete(() => {
            popup.transform.SetAsFirstSibling();
            popup.gameObject.SetActive(false);
            if (callback != null) {
                callback();
            }
        });
    }

    /// <summary>
    /// Reuses or creates popup T. With isAnim, the shadow fades in and the popup pops in with the
    /// 0.51 s scale sequence; shadeGo stays on until the shadow fade completes and is turned off
    /// again when the scale sequence ends.
    /// </summary>
    public T ShowPopup<T>(bool isAnim = true) where T : MonoBehaviour {
        shadeGo.SetActive(true);
        popUpShadow.rectTransform.anchoredPosition = Vector2.zero;
        var popup = popupRoot.GetComponentInChildren<T>(true);
        if (popup == null) {
            GameObject go = null;
            for (var i = 0; i < popupGos.Length && go == null; i++) {
                if (popupGos[i].GetComponent<T>() != null) {
                    go = popupGos[i];
                }
            }

            popup = Instantiate(go, popupRoot).GetComponent<T>();
        }

        if (isAnim) {
            if (shadowAnim != null) {
                shadowAnim.Kill(false);
            }

            popUpShadow.color = new Color(0, 0, 0, 0);
            // The popup's scale is set to 0.1 before it is activated, so it never appears at its
            // final size before the pop-in starts.
            popUpShadow.gameObject.SetActive(isShowShade);
            // Order matters: the shadow goes to the end first and the popup after it, so the popup
            // ends up directly above the shadow. GetShadowSiblingIndex later relies on this
            // layout.
            popUpShadow.transform.SetAsLastSibling();
            shadowAnim = DOTween
                    .ToAlpha(() => popUpShadow.color, C => popUpShadow.color = C, 0.5f, 0.4f)
                    .OnComplete(() => {
                        shadeGo.SetActive(false);
                    })
                ;

            popup.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            popup.gameObject.SetActive(true);
            popup.transform.SetAsLastSibling();
            popup.transform.DOScale(new Vector3(1.06f, 1.06f, 1.06f), 0.2f).OnComplete(() => {
                popup.transform.DOScale(new Vector3(0.98f, 0.98f, 0.98f), 0.11f).OnComplete(() => {
                    popup.transform.DOScale(new Vector3(1, 1, 1), 0.2f).OnComplete(() => {
                        shadeGo.SetActive(false);
                    });
                });
            });
        }
        else {
            // Without animation the shadow is only moved, keeping its current active state and
            // colour. The popup is still placed above it at full scale.
            popUpShadow.transform.SetAsLastSibling();
            popup.transform.localScale = Vector3.one;
            popup.gameObject.SetActive(true);
            popup.transform.SetAsLastSibling();
            shadeGo.SetActive(false);
        }

        return popup;
    }

    /// <summary>
    /// Closes a popup and either restores the shadow under the next qualifying popup or fades it
    /// out. With isDestroy left true the popup GameObject is destroyed, so the next ShowPopup of
    /// that type instantiates a fresh copy.
    /// </summary>
    public void HidePopup(GameObject popup, Action callback = null, bool isAnim = true, bool isDestroy = true) {
        shadeGo.SetActive(true);
        popUpShadow.rectTransform.anchoredPosition = Vector2.zero;

        // The index is taken before anything moves, so it reflects the hierarchy while the closing
        // popup is still directly under the shadow.
        var index = GetShadowSiblingIndex();
        if (isAnim) {
            if (shadowAnim != null) {
                shadowAnim.Kill(false);
            }

            if (index >= 0) {
                popUpShadow.transform.SetSiblingIndex(index);
            }
            else {
                shadowAnim = DOTween
                        .ToAlpha(() => popUpShadow.color, C => popUpShadow.color = C, 0f, 0.15f)
                        .OnComplete(() => {
                            popUpShadow.gameObject.SetActive(false);
                        })
                    ;
            }

            // Animated close: the popup shrinks for 0.15 s, and only then is it deactivated,
            // optionally destroyed and the callback run.
            popup.transform.DOScale(Vector3.zero, 0.15f).OnComplete(() => {
                popup.gameObject.SetActive(false);
                if (isDestroy) {
                    Destroy(popup);
                }

                shadeGo.SetActive(false);

                if (callback != null) {
                    callback();
                }
            });
        }

        else {
            // Without animation the same steps run at once, and the shadow is hidden instead of
            // faded.
            if (index >= 0) {
                popUpShadow.transform.SetSiblingIndex(index);
            }
            else {
                popUpShadow.gameObject.SetActive(false);
            }

            popup.gameObject.SetActive(false);
            if (isDestroy) {
                Destroy(popup);
            }

            shadeGo.SetActive(false);

            if (callback != null) {
                callback();
            }
        }

        // Half a second after either path, BackMainScene checks whether the main screen is now in
        // front.
        StartCoroutine(Wait(0.5f, () => {
            BackMainScene();
        }));
    }

    /// <summary>
    /// 获取要弹出这个弹窗时下边的一层弹窗的位置，如果为0则没有还有其他弹窗，用于给阴影块定位
    /// </summary>
    /// <returns></returns>
    private int GetShadowSiblingIndex() {
        var index = popUpShadow.transform.GetSiblingIndex() - 1;
        if (index >= 0) {
            GameObject go;
            // Example: shadow at index 5 gives index 4 and minIndex 3. Child 4 is read; if it is
            // inactive, child 3 is read and the loop stops. index ends at 2, so index + 1 = 3
            // names the child read last.
            var minIndex = index - 1 >= 0 ? index - 1 : 0;
            do {
                go = popupRoot.GetChild(index).gameObject;
                index--;
            } while (index >= minIndex && !go.activeSelf);

            if (go.name == "PopupCheckPrizes(Clone)") {
                return index + 1;
            }

            // Passing this index to SetSiblingIndex inserts the shadow at that child's position
            // and shifts the child up by one, so the shadow lands directly beneath it.
            if (go.activeSelf && go.name != "StoryMainView" && go.name == "ActivityRoomPopup(Clone)" && go.transform.position.x < RateAdaptation.Instance.GameWidth) {
                return index + 1;
            }

            return -1;
        }

        else {
            return -1;
        }
    }

    /// <summary>
    /// Creates or reuses the PopupDesignNeedMgr popup and shows it at once at unit scale, with no
    /// shadow or animation.
    /// </summary>
    public PopupDesignNeedMgr ShowNeedPopup() {
        PopupDesignNeedMgr popup = popupRoot.GetComponentInChildren<PopupDesignNeedMgr>(true);
        if (popup == null) {
            GameObject go = null;
            for (var i = 0; i < popupGos.Length && go == null; i++) {
                if (popupGos[i].GetComponent<PopupDesignNeedMgr>() != null) {
                    go = popupGos[i];
                }
            }

            popup = Instantiate(go, popupRoot).GetComponent<PopupDesignNeedMgr>();
        }

        popup.transform.localScale = Vector3.one;
        popup.gameObject.SetActive(true);
        return popup;
    }

    /// <summary>
    /// After 0.35 s of real time, the first CanvasGroup in the popup gets alpha 1, a zero anchored
    /// position and unit scale, and then the popup is deactivated. The next ShowNeedPopup therefore
    /// starts from a neutral state. The popup is kept, not destroyed.
    /// </summary>
    public void HideNeedPopup(GameObject popup, Action callback) {
        StartCoroutine(Wait(0.35f, () => {
            var canpop = popup.GetComponentInChildren<CanvasGroup>();
            canpop.alpha = 1f;
            var rect = canpop.transform as RectTransform;
            rect.anchoredPosition = Vector2.zero;
            rect.localScale = Vector3.one;
            popup.SetActive(false);
            if (callback != null) {
                callback();
            }
        }));
    }

    /// <summary>
    /// Uses the animpanelGos prefabs under animRoot. The lookup searches only this root, so the
    /// same type can exist once here and once under animTopRoot. The result is raised to the top
    /// but not activated here.
    /// </summary>
    public T ShowAnim<T>() where T : MonoBehaviour {
        var animPanel = animRoot.GetComponentInChildren<T>(true);
        if (animPanel == null) {
            GameObject go = null;
            for (var i = 0; i < animpanelGos.Length && go == null; i++) {
                if (animpanelGos[i].GetComponent<T>() != null) {
                    go = animpanelGos[i];
                }
            }

            animPanel = Instantiate(go, animRoot).GetComponent<T>();
        }

        animPanel.transform.SetAsLastSibling();
        return animPanel;
    }

    /// <summary>
    /// Deactivates the panel, destroys it unless told not to, and runs the callback at once.
    /// </summary>
    public void HideAnimPanel(GameObject animPanel, Action callback = null, bool isDestroy = true) {
        animPanel.gameObject.SetActive(false);
        if (isDestroy) {
            Destroy(animPanel);
        }

        if (callback != null) {
            callback();
        }
    }

    /// <summary>
    /// Same as ShowAnim, but parents under animTopRoot.
    /// </summary>
    public T ShowAnimTop<T>() where T : MonoBehaviour {
        var animPanel = animTopRoot.GetComponentInChildren<T>(true);
        if (animPanel == null) {
            GameObject go = null;
            for (var i = 0; i < animpanelGos.Length && go == null; i++) {
                if (animpanelGos[i].GetComponent<T>() != null) {
                    go = animpanelGos[i];
                }
            }

            animPanel = Instantiate(go, animTopRoot).GetComponent<T>();
        }

        animPanel.transform.SetAsLastSibling();
        return animPanel;
    }

    //获取弹窗但是不弹出 ---作用：100.40返回做出特殊处理
    public T GetFullPanel<T>() where T : MonoBehaviour {
        var fullPanel = fullPanelRoot.GetComponentInChildren<T>(true);
        return fullPanel;
    }

    //获取返回节点的user 加载但不弹出
    public T GetPanel<T>() where T : MonoBehaviour {
        var panel = panelRoot.GetComponentInChildren<T>(true);
        if (panel == null) {
            GameObject go = null;
            for (var i = 0; i < panelGos.Length && go == null; i++) {
                if (panelGos[i].GetComponent<T>() != null) {
                    go = panelGos[i];
                }
            }

            if (go != null) {
                panel = Instantiate(go, panelRoot).GetComponent<T>();
            }
            else {
                //临时放置未解放暂时缺少的scene
                panel = CreateFromResources<T>();
            }
        }

        return panel;
    }

    /// <summary>
    /// Maps T's class name to a prefab path under Resources/Prefab. Example: SettingMgr loads
    /// "Prefab/Setting/SettingPanel". Any name not listed falls back to "Shop/ShopView".
    /// </summary>
    private T CreateFromResources<T>() where T : MonoBehaviour {
        var panel = (T)null;
        var panelName = typeof(T).Name;
        var path = "Shop/ShopView";
        if (panelName.Equals("UserCenterMgr")) {
            path = "UserCenter/UserCenter";
        }
        else if (panelName.Equals("StorySelectMgr")) {
            path = "Story/StorySelectView/StoryView";
        }
        else if (panelName.Equals("ShopPanelMgr")) {
            path = "Shop/ShopView";
        }
        else if (panelName.Equals("FriendSystemMgr")) {
            path = "FriendSystem/FriendSystem";
        }
        else if (panelName.Equals("AllRankingPanelScr")) {
            path = "News/AllRankingPanel";
        }
        else if (panelName.Equals("LikePanelMgr")) {
            path = "News/LikePanel";
        }
        else if (panelName.Equals("SharePanelMgr")) {
            path = "News/SharePanel";
        }
        else if (panelName.Equals("FollowerPanelMgr")) {
            path = "UserCenter/FollowerPanel";
        }
        else if (panelName.Equals("SettingMgr")) {
            path = "Setting/SettingPanel";
        }

        // The instance is parented under panelRoot, just like prefabs taken from panelGos.
        panel = Instantiate<GameObject>(Resources.Load("Prefab/" + path) as GameObject, panelRoot).GetComponent<T>();
        return panel;
    }

    /// <summary>
    /// Opens panel T above the current stack. The first panel slides in from the right with the
    /// backdrop and bar animations; later panels replace the top one instantly. The panel is always
    /// pushed, even if it is already in the stack.
    /// </summary>
    public T ShowPanel<T>() where T : MonoBehaviour {
        var panel = panelRoot.GetComponentInChildren<T>(true);
        if (panel == null) {
            GameObject go = null;
            for (var i = 0; i < panelGos.Length && go == null; i++) {
                if (panelGos[i].GetComponent<T>() != null) {
                    go = panelGos[i];
                }
            }

            if (go != null) {
                panel = Instantiate(go, panelRoot).GetComponent<T>();
            }
            else {
                //临时放置未解放暂时缺少的scene
                panel = CreateFromResources<T>();
            }
        }

        panel.gameObject.SetActive(true);
        panel.transform.SetAsLastSibling();
        // The count is read before the push, so SkipShow gets true whenever another panel is
        // already open beneath.
        panel.GetComponent<IPanelUIBase>().SkipShow(panelStack.Count >= 1);
        var panelRt = panel.GetComponent<RectTransform>();
        //标签弹窗判断 打开comment界面和标签时会出两个flag
        if (panelStack.Contains(panel.gameObject)) {
            IsFirstCenter = false;
        }

        if (panelStack.Count <= 0) {
            shadeGo.SetActive(true);
            #region 由右到左 delete
            // First panel: it starts off-screen at x 1600, or at 1694 when
            // RateAdaptation.Instance.Rate is exactly 1. After a 0.13 s delay it moves to -24 in
            // 0.25 s and then to 0 in 0.15 s, while its X scale goes to 1.025 and back to 1. It
            // settles about 0.53 s after the call.
            panelRt.localPosition = new Vector3(RateAdaptation.Instance.Rate != 1 ? 1600f : 1694, 0, 0);
            //用于黑边
            imgShadow.gameObject.SetActive(true);
            imgShadow.color = new Color(1f, 1f, 1f, 0);
            StartCoroutine(Wait(0.13f, () => {
                panelRt.DOLocalMoveX(-24f, 0.25f).OnComplete(() => {
                    panelRt.DOLocalMoveX(0f, 0.15f);
                });
                panelRt.DOScaleX(1.025f, 0.25f).OnComplete(() => {
                    panelRt.DOScaleX(1f, 0.15f).OnComplete(() => {
                        shadeGo.SetActive(false);

                        // The shop only loads its data after the slide finishes. The lookup here
                        // finds only an active ShopPanelMgr.
                        if (typeof(T) == typeof(ShopPanelMgr)) {
                            var m = panelRoot.GetComponentInChildren<ShopPanelMgr>();
                            m.InitData();
                        }
                    });
                });
                DOTween.ToAlpha(() => imgShadow.color, c => imgShadow.color = c, 1f, 0.35f);
            }));
            #endregion
            
            //底部栏由左往右
            animTop.Play("Top_part1");
            animLeft.Play("Left_part1");
            animLeft2.Play("Left2_part1");
            animRight.Play("Right2_part1");
        }
        else {
            // Stacked panel: it appears at the origin without animation. The previous top gets
            // SkipHide and is deactivated but stays in the stack, so HidePanel can restore it.
            panelRt.localPosition = new Vector3(0, 0, 0);
            var oldPanel = panelStack.Peek();
            oldPanel.GetComponent<IPanelUIBase>()
                .SkipHide(); //解决comment向右跳出时的问题  由于comment界面切换使用的为上下切换动画  不执行此方法会出现Panel分不清的问题（停止上一个动画继续指向下一个动画的方案解决后不再使用此方法）
            oldPanel.SetActive(false);
        }

        panelStack.Push(panel.gameObject);
        return panel;
    }

    /// <summary>
    /// Pops the top panel. Does nothing, and schedules no BackMainScene, when the stack is empty.
    /// </summary>
    public void HidePanel() {
        if (panelStack.Count <= 0) return;

        var currentPanel = panelStack.Pop();

        // Closing the last panel: it moves to -24 in 0.05 s and then off-screen in 0.4 s. Its X
        // scale goes 1.025 then 1 over 0.35 s, and at the end of that BackHide runs, the panel is
        // deactivated, shadeGo is turned off and the panel is destroyed.
        if (panelStack.Count <= 0) {
            
            #region 组件弹回
            shadeGo.SetActive(true);
            var panelRt = currentPanel.GetComponent<RectTransform>();
            panelRt.DOLocalMoveX(-24f, 0.05f).OnComplete(() => {
                panelRt.DOLocalMoveX(RateAdaptation.Instance.Rate != 1 ? 1600f : 1694, 0.4f);
            });
            panelRt.DOScaleX(1.025f, 0.05f).OnComplete(() => {
                panelRt.DOScaleX(1f, 0.3f).OnComplete(() => {
                    currentPanel.GetComponent<IPanelUIBase>().BackHide();
                    currentPanel.SetActive(false);
                    shadeGo.SetActive(false);
                    Destroy(currentPanel);
                });
            });
            // The backdrop is set fully opaque and faded out over 0.35 s; after that it is hidden
            // and the guide hand is refreshed.
            imgShadow.color = new Color(1f, 1f, 1f, 1f);
            DOTween.ToAlpha(() => imgShadow.color, c => imgShadow.color = c, 0f, 0.35f).OnComplete(() => {
                imgShadow.gameObject.SetActive(false);
                firstUIMgr.FreshGuideHand(false);
            });
            #endregion

            //底部组件弹回
            animTop.Play("Top_part2");
            animLeft.Play("Left_part2");
            animLeft2.Play("Left2_part2");
            animRight.Play("Right2_part2");

            // With the stack empty the reopen marker is reset, so the next opening starts fresh.
            IsFirstCenter = true;
        }
        else {
            var oldPanel = panelStack.Peek();

            #region 解决背回后节点显示问题
            oldPanel.SetActive(true);
            // The panel underneath is reactivated. BackShow receives true when at least one more
            // panel still lies under it.
            oldPanel.GetComponent<IPanelUIBase>().BackShow(panelStack.Count >= 2);

            //用于返回按钮
            if (panelDateStack.Count > 0) {
                var socialData = panelDateStack.Peek();
                //有返回日期 执行方法
                EmployPanelDate(socialData);
                //用于优化社交返回节点的过渡
                isHaveToBack = true;
            }
            else {
                isHaveToBack = false;
            }

            //当IsFirstCenter判断为false时需关闭加载标志的显示 （定位到Comment界面 进入社交返回之后不需要提示标记）
            // 判断是否为从community返回标签界面
            if (!IsFirstCenter && isHaveToBack && oldPanel.tag == "GoBackPanel") {
                loadFlag = false;
            }
            else {
                loadFlag = true;
            }
            
            // Hiding the closing panel is deferred to checkLoadFinish, which runs it as soon as
            // loadFlag allows.
            StartCoroutine(checkLoadFinish(currentPanel, oldPanel));
            #endregion
        }

        StartCoroutine(Wait(0.5f, () => {
            BackMainScene();
        }));
    }

    /// <summary>
    /// Plays only the part2 bar clips; neither stack changes.
    /// </summary>
    public void showRightButton() {
        animTop.Play("Top_part2");
        animLeft.Play("Left_part2");
        animLeft2.Play("Left2_part2");
        animRight.Play("Right2_part2");
    }

    //用于解决Comment偶现叠加问题  -- 大概率是由于command反向执行动画耗时较长   导致 --  临时解决方案
    private IEnumerator checkLoadFinish(GameObject currentPanel, GameObject panel) {
        while (!loadFlag) {
            yield return null;
        }

        panel.transform.SetAsLastSibling();
        currentPanel.GetComponent<IPanelUIBase>().BackHide();
        currentPanel.SetActive(false);
        if (!panelStack.Contains(currentPanel)) {
            Destroy(currentPanel);
        }
    }

    /// <summary>
    /// Hides only the top panel and empties the stack. Lower panels, already deactivated when
    /// others were pushed over them, stay inactive, and nothing is destroyed. panelDateStack is
    /// left as it is.
    /// </summary>
    public void CleanPanel() {
        if (panelStack.Count > 0) {
            var oldPanel = panelStack.Peek();
            oldPanel.GetComponent<IPanelUIBase>().BackHide();
            oldPanel.SetActive(false);
            shadeGo.SetActive(false);
            imgShadow.gameObject.SetActive(false);
            //底部组件弹回
            animTop.Play("Top_part2");
            animLeft.Play("Left_part2");
            animLeft2.Play("Left2_part2");
            animRight.Play("Right2_part2");
            panelStack.Clear();
        }
    }

    /// <summary>
    /// 判断当前节点是否存在,用于页面处理
    /// </summary>
    /// <returns></returns>
    public bool IsNullPanel() {
        // True when no stacked panel is open.
        return panelStack.Count == 0;
    }

    /// <summary>
    /// Closes every stacked panel first, then creates or reuses full panel T, records its type and
    /// brings it to the front. With isAnim, the stack update and the MoveFirstUIPanel call wait
    /// until the slide ends, about 0.53 s later.
    /// </summary>
    public T ShowFullPanel<T>(bool isAnim = false, bool isMoveFirst = true) where T : MonoBehaviour {
        CleanPanel();
        var fullPanel = fullPanelRoot.GetComponentInChildren<T>(true);
        if (fullPanel == null) {
            GameObject go = null;
            for (var i = 0; i < fullpanelGos.Length && go == null; i++) {
                if (fullpanelGos[i].GetComponent<T>() != null) {
                    go = fullpanelGos[i];
                }
            }

            fullPanel = Instantiate(go, fullPanelRoot).GetComponent<T>();
        }

        if (!fullPanelList.Exists(x => x == fullPanel.GetType())) {
            fullPanelList.Add(fullPanel.GetType());
        }

        fullPanel.gameObject.SetActive(true);
        fullPanel.transform.SetAsLastSibling();
        var panelRt = fullPanel.transform as RectTransform;
        var can = fullPanel.GetComponent<CanvasGroup>();
        
        if (isAnim) {
            #region 由右到左 delete
            shadeGo.SetActive(true);
            // Slides in from x = GameWidth to -9.6 and then to 0, with a small X-scale overshoot;
            // CanvasGroup alpha rises from 0 to 1 over 0.4 s.
            panelRt.localPosition = new Vector3(RateAdaptation.Instance.GameWidth, 0, 0);
            StartCoroutine(Wait(0.13f, () => {
                panelRt.DOLocalMoveX(-9.6f, 0.25f).OnComplete(() => {
                    panelRt.DOLocalMoveX(0f, 0.15f);
                });
                panelRt.DOScaleX(1.01f, 0.25f).OnComplete(() => {
                    panelRt.DOScaleX(1f, 0.15f).OnComplete(() => {
                        shadeGo.SetActive(false);
                        MoveFullPanelHide(fullPanel.gameObject);
                        if (isMoveFirst) {
                            MoveFirstUIPanel();
                        }
                    });
                });
                can.alpha = 0;
                DOTween.To(() => can.alpha, x => can.alpha = x, 1f, 0.4f);
            }));
            #endregion
            
            //执行活动/挑战界面曝光进入  底部优先活动栏按钮动态绑定 故敏此处其他界面动画控制Life移步MainUI
            if (typeof(T) == typeof(GameLevelMgr) || (typeof(T) == typeof(VoteMgr))) {
                animTop.Play("Top_part1");
                animLeft.Play("Left_part1");
                animLeft2.Play("Left2_part1");
                animRight.Play("Right2_part1");
            }
        }
        else {
            // Without animation the panel is placed and fully visible at once, and the stack and
            // first UI panel are updated immediately.
            panelRt.localPosition = new Vector3(0, 0, 0);
            can.alpha = 1f;
            MoveFullPanelHide(fullPanel.gameObject);
            if (isMoveFirst) {
                MoveFirstUIPanel();
            }
        }

        return fullPanel;
    }

    /// <summary>
    /// The previous top full panel stays active but is parked at x 2314. The new panel is then
    /// pushed.
    /// </summary>
    private void MoveFullPanelHide(GameObject fullPanel) {
        if (fullPanelStack.Count > 0) {
            var oldPanelRT = fullPanelStack.Peek().GetComponent<RectTransform>();
            oldPanelRT.localPosition = new Vector3(2314f, 0, 0);
        }

        fullPanelStack.Push(fullPanel);
    }

    /// <summary>
    /// Pops the top stack entry without checking that it is fullPanel, so callers must close the
    /// full panel that is on top. Only shop view types are destroyed; other full panels are just
    /// deactivated and reused later.
    /// </summary>
    public void HideFullPanel(GameObject fullPanel, System.Type type, bool isAnim = false, Action callback = null) {
        if (fullPanelStack.Count > 0) {
            fullPanelStack.Pop();
        }

        if (fullPanelList.Exists(x => x == type)) {
            fullPanelList.Remove(type);
        }

        if (isAnim) {
            #region 组件弹回
            shadeGo.SetActive(true);
            var panelRt = fullPanel.GetComponent<RectTransform>();
            var can = fullPanel.GetComponent<CanvasGroup>();
            // Slides to -9.5 in 0.05 s and then to GameWidth in 0.4 s; deactivation, optional
            // destruction and the callback happen when that slide ends. Alpha fades to 0 over 0.45
            // s.
            panelRt.DOLocalMoveX(-9.5f, 0.05f).OnComplete(() => {
                panelRt.DOLocalMoveX(RateAdaptation.Instance.GameWidth, 0.4f).OnComplete(() => {
                    fullPanel.SetActive(false);
                    if (type == typeof(ShopViewMgr) || type == typeof(ShopViewFullMgr)) {
                        Destroy(fullPanel);
                    }

                    shadeGo.SetActive(false);
                    if (callback != null) {
                        callback();
                    }
                });
            });
            panelRt.DOScaleX(1.01f, 0.05f).OnComplete(() => {
                panelRt.DOScaleX(1f, 0.3f);
            });
            can.alpha = 1;
            DOTween.To(() => can.alpha, x => can.alpha = x, 0, 0.45f);
            #endregion
            
            //执行活动/挑战界面曝光退出  底部优先活动栏按钮动态绑定 故敏此处其他界面动画控制Life移步MainUI
            if (type == typeof(GameLevelMgr) || (type == typeof(VoteMgr))) {
                animTop.Play("Top_part2");
                animLeft.Play("Left_part2");
                animLeft2.Play("Left2_part2");
                animRight.Play("Right2_part2");
            }
        }
        else {
            // Without animation the callback runs before the panel is deactivated.
            if (callback != null) {
                callback();
            }

            fullPanel.SetActive(false);
            if (type == typeof(ShopViewMgr) || type == typeof(ShopViewFullMgr)) {
                Destroy(fullPanel);
            }
        }

        // These run right away even when animating, so the panel below is restored and drawn on
        // top while the closing one is still sliding out.
        MoveFullPanelShow();
        MoveFirstUIPanel();

        //解决问题界面提示和实名认证提示叠加的问题  临时方法，等UI重新优化
        StartCoroutine(Wait(0.5f, () => {
            BackMainScene();
        }));
    }

    /// <summary>
    /// Brings the new top full panel back to the origin and to the front; the panel that was just
    /// hidden has already been popped.
    /// </summary>
    private void MoveFullPanelShow() {
        if (fullPanelStack.Count > 0) {
            var oldPanelRT = fullPanelStack.Peek().GetComponent<RectTransform>();
            oldPanelRT.transform.SetAsLastSibling();
            oldPanelRT.localPosition = new Vector3(0, 0, 0);
        }
    }

    /// <summary>
    /// Empties only the stack. fullPanelList and the panels themselves are left alone.
    /// </summary>
    public void CleanFullPanel() {
        if (fullPanelStack.Count > 0) {
            fullPanelStack.Clear();
        }
    }

    /// <summary>
    /// Acts only when the first character of guideDate1 is not '0'. With no full panel types
    /// registered, the first UI panel returns to the origin; otherwise it is parked at x -2420.
    /// </summary>
    public void MoveFirstUIPanel() {
        if (PlayerData.Instance.guideDate1[0] != '0') {
            var firstPanelRt = firstUIMgr.GetComponent<RectTransform>();
            if (fullPanelList.Count <= 0) {
                firstPanelRt.localPosition = new Vector3(0, 0, 0);
            }
            else {
                //MazeNew 位置622
                firstPanelRt.localPosition = new Vector3(-2420, 0, 0);
            }
        }
    }

    /// <summary>
    /// Used for panels loaded from Resources, such as the community and pass panels. They bypass
    /// fullPanelStack and fullPanelList, so MoveFirstUIPanel and IsNullFullPanel do not see them.
    /// The part1 bar clips always play here.
    /// </summary>
    public void ShowFullPanelAnim(GameObject fullPanel, Action callback = null) {
        fullPanel.SetActive(true);
        fullPanel.transform.SetAsLastSibling();
        var panelRt = fullPanel.transform as RectTransform;
        var can = fullPanel.GetComponent<CanvasGroup>();
        shadeGo.SetActive(true);
        panelRt.localPosition = new Vector3(RateAdaptation.Instance.GameWidth, 0, 0);
        StartCoroutine(Wait(0.13f, () => {
            panelRt.DOLocalMoveX(-9.6f, 0.25f).OnComplete(() => {
                panelRt.DOLocalMoveX(0f, 0.15f);
            });
            panelRt.DOScaleX(1.01f, 0.25f).OnComplete(() => {
                panelRt.DOScaleX(1f, 0.15f).OnComplete(() => {
                    if (callback != null) {
                        callback();
                    }

                    shadeGo.SetActive(false);
                });
            });
            can.alpha = 0;
            DOTween.To(() => can.alpha, x => can.alpha = x, 1f, 0.4f);
        }));
        animTop.Play("Top_part1");
        animLeft.Play("Left_part1");
        animLeft2.Play("Left2_part1");
        animRight.Play("Right2_part1");
        fullPanelNum++;
    }

    /// <summary>
    /// Same slide as HideFullPanel's animated path. The callback runs before deactivation, which
    /// lets callers destroy the panel inside it.
    /// </summary>
    public void HideFullPanelAnim(GameObject fullPanel, Action callback = null) {
        shadeGo.SetActive(true);
        var panelRt = fullPanel.GetComponent<RectTransform>();
        var can = fullPanel.GetComponent<CanvasGroup>();
        panelRt.DOLocalMoveX(-9.5f, 0.05f).OnComplete(() => {
            panelRt.DOLocalMoveX(RateAdaptation.Instance.GameWidth, 0.4f).OnComplete(() => {
                if (callback != null) {
                    callback();
                }

                fullPanel.SetActive(false);
                shadeGo.SetActive(false);
            });
        });
        panelRt.DOScaleX(1.01f, 0.05f).OnComplete(() => {
            panelRt.DOScaleX(1f, 0.3f);
        });
        can.alpha = 1;
        DOTween.To(() => can.alpha, x => can.alpha = x, 0, 0.45f);
        animTop.Play("Top_part2");
        animLeft.Play("Left_part2");
        animLeft2.Play("Left2_part2");
        animRight.Play("Right2_part2");
        fullPanelNum--;

        StartCoroutine(Wait(0.5f, () => {
            BackMainScene();
        }));
    }

    //返回到选择按钮界面
    public void HidechoosePanel() {
        var missionmgr = choosePanelGo.GetComponent<MissionPanelMgr>();
        missionmgr.Clean(); //清除orderby 缓存
        HideFullPanel(choosePanelGo, missionmgr.GetType());
    }

    /// <summary>
    /// Finds GameLevelMgr under fullPanelRoot, including when inactive, and closes it through
    /// HideFullPanel.
    /// </summary>
    public void HideGameLvPanel(bool isAnim = false, Action callback = null) {
        var g = fullPanelRoot.GetComponentInChildren<GameLevelMgr>(true);
        HideFullPanel(g.gameObject, g.GetType(), isAnim, callback);
    }

    /// <summary>
    /// Lookup only; gives null if the level panel has not been created.
    /// </summary>
    public GameLevelMgr GetWall() {
        var g = fullPanelRoot.GetComponentInChildren<GameLevelMgr>(true);
        return g;
    }

    /// <summary>
    /// 判断当前节点是否存在,用于页面处理
    /// </summary>
    /// <returns></returns>
    public bool IsNullFullPanel() {
        // Reads the type list, not fullPanelStack, so panels opened through ShowFullPanelAnim do
        // not count.
        return fullPanelList.Count == 0;
    }

    /// <summary>
    /// The FAQ panel is activated before Init runs, so Init works on an active object.
    /// </summary>
    public void ShowFaq(int id) {
        faqPanel.gameObject.SetActive(true);
        faqPanel.Init(id);
    }

    public void HideFaq() {
        faqPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sends "community_info" with value 0 and msg "0". On reply it instantiates a new
    /// CommunityPanel under fullPanelRoot on every call, initialises it and slides it in. The
    /// callback is invoked without a null check, so callers must pass one.
    /// </summary>
    public void ShowCommunityPanel(Action callback) {
        var normalinfoa = new NormalInfoSend {
            value = 0,
            msg = "0"
        };
        string json = JsonUtility.ToJson(normalinfoa);
        NetWork.Instance.NetWortRequest("community_info", json, (BackBean back) => {
            var data = JsonUtility.FromJson<CommunityInfoBack>(back.back);
            var go = Instantiate(Resources.Load("Prefab/Community/CommunityPanel"), fullPanelRoot) as GameObject;
            go.GetComponent<CommunityPanelMgr>().Init(data);
            ShowFullPanelAnim(go);
            callback();
        });
    }

    //Community可直接跳转UI
    public void ShowCommunityPanel2() {
        var normalinfoa = new NormalInfoSend {
            value = 0,
            msg = "0"
        };
        string json = JsonUtility.ToJson(normalinfoa);
        NetWork.Instance.NetWortRequest("community_info", json, (BackBean back) => {
            var data = JsonUtility.FromJson<CommunityInfoBack>(back.back);
            var go = Instantiate(Resources.Load("Prefab/Community/CommunityPanel"), fullPanelRoot) as GameObject;
            go.GetComponent<CommunityPanelMgr>().Init(data);
            ShowFullPanelAnim(go);
        });
    }

    /// <summary>
    /// Slides the community panel out, and the callback destroys it once the slide ends.
    /// </summary>
    public void HideCommunityPanel(GameObject go) {
        HideFullPanelAnim(go, () => {
            Destroy(go);
        });
    }

    // 成长值功能(第一次活动时调用)
    public void ShowPassPanel(int type, Action callback = null) {
        NetWork.Instance.NetWortRequest("pass_info", string.Empty, (BackBean back) => {
            var data = JsonUtility.FromJson<PassInfoBack>(back.back);
            if (type != 3) {
                NetWork.Instance.SendMsg("pass", type);
            }

            var go = Instantiate(Resources.Load("Prefab/Pass/PassPanel"), fullPanelRoot) as GameObject;
            go.GetComponent<PassPanelMgr>().Init(data, () => {
                ShowFullPanelAnim(go);
                if (callback != null) {
                    callback();
                }
            });
        });
    }

    /// <summary>
    /// Slides the pass panel out and destroys it when the slide completes.
    /// </summary>
    public void HidePassPanel(GameObject go) {
        HideFullPanelAnim(go, () => {
            Destroy(go);
        });
    }

    //出现加载
    public void LoadingStart() { //加载页面
        if (loadNum == 0) {
            //0 没有加载 1 正在加载
            shadeGo.SetActive(true);
            loadCoroutine = StartCoroutine(Wait(1f, () => {
                loadingGo.SetActive(true);
            }));
        }

        loadNum++;
    }

    //结束加载
    public void LoadingEnd() { //加载页面
        loadNum--;
        if (loadNum == 0) {
            shadeGo.SetActive(false);
            StopCoroutine(loadCoroutine);
            loadingGo.SetActive(false);
        }
    }

    /// <summary>
    /// Plays the level-up clip and both particle systems, hides the animation object after 1.85 s
    /// of real time, then runs the callback. The particles are not stopped here.
    /// </summary>
    public void UpLvAnim(Action callback) {
        animUpLv.gameObject.SetActive(true);
        animUpLv.Play("UpLv");
        particleUpLvL.Play();
        particleUpLvR.Play();
        StartCoroutine(Wait(1.85f, () => {
            animUpLv.gameObject.SetActive(false);
            if (callback != null) {
                callback();
            }
        }));
    }

    /// <summary>
    /// This and the three methods below only forward the amount to the matching animation on
    /// firstUIMgr.
    /// </summary>
    public void AddHeartAnim(int num)
    {
        firstUIMgr.AddHeartAnim(num);
    }

    public void AddGoldAnim(int num)
    {
        firstUIMgr.AddGoldAnim(num);
    }

    public void AddDiamAnim(int num)
    {
        firstUIMgr.AddDiamAnim(num);
    }

    public void AddMedalAnim(int num)
    {
        firstUIMgr.AddMedalAnim(num);
    }

    /// <summary>
    /// Uses real time, so the delays are not affected by Time.timeScale. The callback is called
    /// without a null check, and every caller passes a lambda.
    /// </summary>
    private IEnumerator Wait(float second, Action callback) {
        yield return new WaitForSecondsRealtime(second);
        callback();
    }

    /// <summary>
    /// Acts only when the screen centre hits an object tagged "MainUI" and no order is being
    /// processed. With no pending order it runs main-screen checks and may show the activity theme
    /// popup once; otherwise it starts CheckRecharge.
    /// </summary>
    public void BackMainScene() {
        if (IsMain() && !isOrder) {
            if (string.IsNullOrEmpty(NetWork.Instance.Order)) {
                CheckPanelPopup();
                if (firstUIMgr.isCheckPopup && PlayerData.Instance.actViewIsOpen == 1 && firstUIMgr.isThemeOpen && !firstUIMgr.isActViewOpen) {
                    //新手标记
                    var x = PlayerData.Instance.guideDate4;
                    // The theme popup is shown only when character 6 of guideDate4 is '0' and all
                    // the firstUIMgr flags agree; isActViewOpen is then set so it does not appear
                    // again.
                    if (x[6] == '0') {
                        var pop = GetPopup<ActivityThemeMgr>();
                        pop.Init(1, () => {
                            firstUIMgr.BalloonEntrance();
                        });
                        firstUIMgr.isActViewOpen = true;
                    }
                }
            }
            else {
                CheckRecharge();
            }
        }
    }

    private bool IsMain() {
        // Raycasts through every raycaster at the screen centre. Results come sorted, so the first
        // entry is the topmost UI hit; no hit counts as not on the main screen.
        PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
        pointerEventData.position = new Vector2(Screen.width / 2f, Screen.height / 2f);
        List<RaycastResult> raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerEventData, raycastResults);
        if (raycastResults.Count > 0) {
            GlobalTools.DebugLog("----- : " + raycastResults[0].gameObject.tag + " " + raycastResults[0].gameObject.name);
            return raycastResults[0].gameObject.tag == "MainUI";
        }

        else {
            return false;
        }
    }

    /// <summary>
    /// Refreshes check-in only when the player has at least two works.
    /// </summary>
    private void CheckPanelPopup() {
        if (PlayerData.Instance.GetWorksCount() >= 2) {
            FirstUIMgr.Instance.RefreshCheckIn();
        }
    }

    //检查充钻石 超级用户礼包
    private void CheckRecharge() {
        var orders = NetWork.Instance.Order.Split(':');
        if (orders.Length == 3) {
            isOrder = true;
            type = int.Parse(orders[0]);
            goodsId = int.Parse(orders[1]);
            orderId = orders[2];
            if (type == 0) {
                BuyDiamondSend(goodsId, orderId);
            }
            else if (type == 1) {
                BuyGiftSend(goodsId, orderId);
            }
            else if (type == 101) {
                BuyActivitySend(goodsId, orderId);
            }
            else if (type == 1001 || type == 1002 || type == 1003 || type == 1005) {
                BuyActivitySpecSend(goodsId, orderId);
            }
            else if (type / 1000 == 2) {
                BuyPassActSend(goodsId, orderId);
            }
        }
        else {
            isOrder = false;
        }
    }

    //购买钻石
    private void BuyDiamondSend(int goodsId, string orderId) {
        var normalinfoa = new NormalInfoSend {
            value = goodsId,
            msg = orderId
        };
        string json = JsonUtility.ToJson(normalinfoa);
        NetWork.Instance.NetWortRequest("recharge_reward", json, BuyDiamondBack);
    }

    //接收充钻石发来的信息
    private void BuyDiamondBack(BackBean back) {
        if (back != null && !string.IsNullOrEmpty(back.back)) {
            var data = JsonUtility.FromJson<NormalInfoBack>(back.back);
            Instance.PassUpgrade = data.showView;
            if (data.state == 9527) {
                PlayerData.Instance.ReceiveRewardBackdata(data.reward);
                NetWork.Instance.SendError(803, string.Format("{0}:{1}:{2}:{3}", orderId, PlayerData.Instance.UserId,
                    NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 2));
                //发送奖励阅读
                Instance.ShowPopup<AwardsPopupMgr>().Init(data.reward, () => {
                    //发送阅读成功
                    NetWork.Instance.SendError(804, string.Format("{0}:{1}:{2}", orderId, PlayerData.Instance.UserId,
                        NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")));
                    // CheckRecharge reads NetWork.Instance.Order again, so processing continues
                    // for as long as that string still holds three parts.
                    CheckRecharge();
                });
            }
            else if (data.state == 9529) {
                isOrder = false;
            }
            else {
                FirstRecharge(data);
            }
        }
        else {
            isOrder = false;
        }
    }

    /// <summary>
    /// The reply state is used as a diamond amount. Example: state 60 first shows a popup worth 60
    /// diamonds; when it closes, 804 is reported, data.reward is granted and a second popup shows
    /// it, whose close calls CheckRecharge. With state 0 the reward is granted first and a single
    /// popup is shown.
    /// </summary>
    private void FirstRecharge(NormalInfoBack data) {
        var awardbean = new RewardBean {
            diamond = (int)data.state
        };
        if (data.state != 0) {
            //发送首充关键等级
            NetWork.Instance.SendError(803, string.Format("{0}:{1}:{2}:{3}", orderId, PlayerData.Instance.UserId,
                NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 2));
            Instance.ShowPopup<AwardsPopupMgr>().Init(awardbean, () => {
                //发送成功阅读
                NetWork.Instance.SendError(804, string.Format("{0}:{1}:{2}", orderId, PlayerData.Instance.UserId,
                    NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")));
                PlayerData.Instance.ReceiveRewardBackdata(data.reward);
                //执行查询订单
                Instance.ShowPopup<AwardsPopupMgr>().Init(data.reward, CheckRecharge);
            });
        }
        else {
            PlayerData.Instance.ReceiveRewardBackdata(data.reward);
            NetWork.Instance.SendError(803, string.Format("{0}:{1}:{2}:{3}", orderId, PlayerData.Instance.UserId,
                NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 2));
            Instance.ShowPopup<AwardsPopupMgr>().Init(data.reward, () => {
                NetWork.Instance.SendError(804, string.Format("{0}:{1}:{2}", orderId, PlayerData.Instance.UserId,
                    NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")));
                CheckRecharge();
            });
        }
    }

    //购买礼包
    public void BuyGiftSend(int goodsId, string orderId) {
        var normalinfoa = new NormalInfoSend {
            value = goodsId,
            msg = orderId
        };
        string json = JsonUtility.ToJson(normalinfoa);
        NetWork.Instance.NetWortRequest("action_reward", json, BuyGiftBack);
    }

    //接收购买礼包发来的信息
    private void BuyGiftBack(BackBean back) {
        if (back != null && !string.IsNullOrEmpty(back.back)) {
            var data = JsonUtility.FromJson<NormalInfoBack>(back.back);
            if (data.state == 9527) {
                PlayerData.Instance.ReceiveRewardBackdata(data.reward);
                NetWork.Instance.SendError(803, string.Format("{0}:{1}:{2}:{3}", orderId, PlayerData.Instance.UserId,
                    NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 2));
                //发送奖励阅读
                Instance.ShowPopup<AwardsPopupMgr>().Init(data.reward, () => {
                    //发送阅读成功
                    NetWork.Instance.SendError(804, string.Format("{0}:{1}:{2}", orderId, PlayerData.Instance.UserId,
                        NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")));
                    CheckRecharge();
                });
            }
            else {
                isOrder = false;
            }
        }
        else {
            isOrder = false;
        }
    }

    //购买活动礼包
    public void BuyActivitySend(int goodsId, string orderId) {
        var normalinfoa = new NormalInfoSend {
            value = goodsId,
            msg = orderId
        };
        string json = JsonUtility.ToJson(normalinfoa);
        NetWork.Instance.NetWortRequest("limit_reward", json, BuyActivityBack);
    }

    //接收购买活动礼包发来的信息
    private void BuyActivityBack(BackBean back) {
        if (back != null && !string.IsNullOrEmpty(back.back)) {
            var data = JsonUtility.FromJson<NormalInfoBack>(back.back);
            if (data.state == 9527) {
                PlayerData.Instance.ReceiveRewardBackdata(data.reward);
                NetWork.Instance.SendError(803, string.Format("{0}:{1}:{2}:{3}", orderId, PlayerData.Instance.UserId,
                    NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 2));
                //发送奖励阅读
                Instance.ShowPopup<AwardsPopupMgr>().Init(data.reward, () => {
                    //发送阅读成功
                    NetWork.Instance.SendError(804, string.Format("{0}:{1}:{2}", orderId, PlayerData.Instance.UserId,
                        NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")));
                    CheckRecharge();
                });
            }
            else {
                isOrder = false;
            }
        }
        else {
            isOrder = false;
        }
    }

    //解锁活动贴纸
    public void BuyActivitySpecSend(int goodsId, string orderId) {
        var normalinfoa = new NormalInfoSend {
            value = goodsId,
            msg = orderId
        };
        string json = JsonUtility.ToJson(normalinfoa);
        NetWork.Instance.NetWortRequest("special_reward", json, BuyActivitySpecBack);
    }

    //接收解锁活动贴纸发来的信息
    private void BuyActivitySpecBack(BackBean back) {
        if (back != null && !string.IsNullOrEmpty(back.back)) {
            var data = JsonUtility.FromJson<NormalInfoBack>(back.back);
            Instance.PassUpgrade = data.showView;
            if (data.state == 9527) {
                PlayerData.Instance.ReceiveRewardBackdata(data.reward);
                NetWork.Instance.SendError(803, string.Format("{0}:{1}:{2}:{3}", orderId, PlayerData.Instance.UserId,
                    NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 2));

                // For type 1005, while the featured page is still closed, the current featured
                // activity ID is looked up. Only when the bought goods match it is "featuredAct" 4
                // sent and the page marked open.
                if (type == 1005) {
                    if (PlayerData.Instance.actFeaturedOpen == 0) {
                        FeaturedActivity();
                        if (goodsId == ActCurrendID) {
                            NetWork.Instance.SendMsg("featuredAct", 4);
                            PlayerData.Instance.actFeaturedOpen = 1;
                        }
                    }
                }

                //发送奖励阅读
                Instance.ShowPopup<AwardsPopupMgr>().Init(data.reward, () => {
                    //发送阅读成功
                    NetWork.Instance.SendError(804, string.Format("{0}:{1}:{2}", orderId, PlayerData.Instance.UserId,
                        NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")));
                    CheckRecharge();
                });
            }
            else {
                isOrder = false;
            }
        }
        else {
            isOrder = false;
        }
    }

    //解锁成长值
    public void BuyPassActSend(int goodsId, string orderId) {
        var normalinfoa = new NormalInfoSend {
            value = goodsId,
            msg = orderId
        };
        string json = JsonUtility.ToJson(normalinfoa);
        NetWork.Instance.NetWortRequest("pass_reward", json, BuyPassActBack);
    }

    //接收解锁成长值发来的信息
    private void BuyPassActBack(BackBean back) {
        if (back != null && !string.IsNullOrEmpty(back.back)) {
            var data = JsonUtility.FromJson<NormalInfoBack>(back.back);
            Instance.PassUpgrade = data.showView;
            if (data.state == 9527) {
                PlayerData.Instance.ReceiveRewardBackdata(data.reward);
                NetWork.Instance.SendError(803, string.Format("{0}:{1}:{2}:{3}", orderId, PlayerData.Instance.UserId,
                    NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss"), 2));
                //发送奖励阅读
                if (type == 2001) {
                    Instance.ShowPopup<AwardsPopupMgr>().Init(data.reward, () => {
                        //发送阅读成功
                        NetWork.Instance.SendError(804, string.Format("{0}:{1}:{2}", orderId, PlayerData.Instance.UserId,
                            NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")));
                        CheckRecharge();
                    });
                }
                else {
                    CommonPopupMgr.Instance.ShowPopup(13169, 13170, 12001, () => {
                        //发送阅读成功
                        NetWork.Instance.SendError(804, string.Format("{0}:{1}:{2}", orderId, PlayerData.Instance.UserId,
                            NetWork.Instance.SystemTime.ToString("yyyyMMddHHmmss")));
                        CheckRecharge();
                    });
                }
            }
            else {
                isOrder = false;
            }
        }
        else {
            isOrder = false;
        }
    }

    //活动首页开放
    private void FeaturedActivity() {
        foreach (var singleActivity in ActivitySpecialMeta.GetAll()) {
            if (singleActivity.Type == 1005 && singleActivity.IsActivityNow()) {
                ActCurrendID = singleActivity.ActivityID;
                return;
            }
        }
    }

    /// <summary>
    /// Each overload pushes a SocialData with only the field for its own page filled in.
    /// EmployPanelDate chooses which field to read from panelType, so the type passed must match
    /// the overload used.
    /// </summary>
    public void RecordPanelDate(Type panelType, Vector2 position, BlogPanelDate blogDate) {
        var date = new SocialData();
        date.panelType = panelType;
        date.leavePosition = position;
        date.blogDate = blogDate;
        panelDateStack.Push(date);
    }

    public void RecordPanelDate(Type panelType, Vector2 position, BlogWorksDate blogWorkDate) {
        var date = new SocialData();
        date.panelType = panelType;
        date.leavePosition = position;
        date.blogWorkDate = blogWorkDate;
        panelDateStack.Push(date);
    }

    public void RecordPanelDate(Type panelType, Vector2 position, CommentPanelDate commentDate) {
        var date = new SocialData();
        date.panelType = panelType;
        date.leavePosition = position;
        date.commentDate = commentDate;
        panelDateStack.Push(date);
    }

    public void RecordPanelDate(Type panelType, Vector2 position, Comment2PanelDate comment2Date) {
        var date = new SocialData();
        date.panelType = panelType;
        date.leavePosition = position;
        date.comment2Date = comment2Date;
        panelDateStack.Push(date);
    }

    public void RecordPanelDate(Type panelType, Vector2 position, LikePanelDate likeDate) {
        var date = new SocialData();
        date.panelType = panelType;
        date.leavePosition = position;
        date.likeDate = likeDate;
        panelDateStack.Push(date);
    }

    public void RecordPanelDate(Type panelType, Vector2 position, SharePanelDate shareDate) {
        var date = new SocialData();
        date.panelType = panelType;
        date.leavePosition = position;
        date.shareDate = shareDate;
        panelDateStack.Push(date);
    }

    public void RecordPanelDate(Type panelType, Vector2 position, FollowerPanelDate followerDate) {
        var date = new SocialData();
        date.panelType = panelType;
        date.leavePosition = position;
        date.followerDate = followerDate;
        panelDateStack.Push(date);
    }

    /// <summary>
    /// Re-initialises the page being returned to from its snapshot through GetPanel, which creates
    /// the panel if needed, and pops the snapshot. A panelType not listed here is neither applied
    /// nor popped, so it stays on top of panelDateStack.
    /// </summary>
    public void EmployPanelDate(SocialData date) {
        if (date.panelType == typeof(DesignBlogUI)) {
            if (!IsFirstCenter) {
                // A snapshot without an account passes the saved feed list with a null account and
                // the saved worksType; one with an account passes it with works type 0. The resume
                // bean is passed only when isResumeOpen is set.
                if (date.blogDate.account == null) { //from Fresh2DesignBlog 
                    GetPanel<DesignBlogUI>().Init(date.leavePosition, date.blogDate.feedList, null,
                        date.blogDate.isResumeOpen, date.blogDate.isResumeOpen ? date.blogDate.resumeBean : null,
                        date.blogDate.worksType);
                }
                else { //from BlogResumePanelMgr
                    GetPanel<DesignBlogUI>().Init(date.leavePosition, date.blogDate.feedList, date.blogDate.account,
                        date.blogDate.isResumeOpen, date.blogDate.isResumeOpen ? date.blogDate.resumeBean : null,
                        0);
                }
            }

            //出栈
            panelDateStack.Pop();
        }
        else if (date.panelType == typeof(DesignWorkUI)) {
            // Both branches pass 1 as the second argument; only the account differs.
            if (!IsFirstCenter) {
                if (date.blogWorkDate.account == null) {
                    GetPanel<DesignWorkUI>().Init(null, 1);
                }
                else {
                    GetPanel<DesignWorkUI>().Init(date.blogWorkDate.account, 1);
                }
            }

            //出栈
            panelDateStack.Pop();
        }
        else if (date.panelType == typeof(CommentUI)) {
            // Comment snapshots are always re-applied, whatever IsFirstCenter says.
            if (date.commentDate.account == null) {
                GetPanel<CommentUI>().Init(date.commentDate.init, date.commentDate.point,
                    date.commentDate.isArticle,
                    date.commentDate.feed, date.commentDate.replyList, date.leavePosition, null);
            }
            else {
                GetPanel<CommentUI>().Init(date.commentDate.init, date.commentDate.point,
                    date.commentDate.isArticle,
                    date.commentDate.feed, date.commentDate.replyList, date.leavePosition, date.commentDate.account);
            }

            //出栈
            panelDateStack.Pop();
        }
        else if (date.panelType == typeof(Comment2UI)) {
            GetPanel<Comment2UI>().Init(date.leavePosition, date.comment2Date.init, date.comment2Date.worksID,
                date.comment2Date.txt,
                date.comment2Date.feed, date.comment2Date.comment, date.comment2Date.replyList);
            //出栈
            panelDateStack.Pop();
        }
        else if (date.panelType == typeof(LikeUI)) {
            GetPanel<LikeUI>().Init(date.leavePosition, date.likeDate.count, date.likeDate.worksID, date.likeDate.index,
                date.likeDate.AccountList);
            //出栈
            panelDateStack.Pop();
        }
        else if (date.panelType == typeof(ShareUI)) {
            GetPanel<ShareUI>().Init(date.leavePosition, date.shareDate.count, date.shareDate.worksID,
                date.shareDate.index,
                date.shareDate.AccountList);

            //出栈
            panelDateStack.Pop();
        }
        else if (date.panelType == typeof(FollowerUI)) {
            GetPanel<FollowerUI>().Init(date.leavePosition, date.followerDate.index, date.followerDate.fansCount,
                date.followerDate.AccountList);

            //出栈
            panelDateStack.Pop();
        }
    }

    /// <summary>
    /// The first MainUI to wake becomes Instance. The debug object is shown only when PlayerPrefs
    /// has the "debugMall" key.
    /// </summary>
    private void Awake() {
        if (Instance == null) {
            Instance = this;
        }

        loadNum = 0;
        debugGo.SetActive(PlayerPrefs.HasKey("debugMall"));
    }

    private void OnDestroy() {
        if (Instance == this) {
            Instance = null;
        }
    }

    /// <summary>
    /// Parses PassUpgrade as colon-separated integers and passes the second value first: "3:5"
    /// calls Init(5, 3). The field is cleared afterwards, so the upgrade popup appears only once
    /// per reply.
    /// </summary>
    public void CheckPassUpgrade() {
        if (!string.IsNullOrEmpty(Instance.PassUpgrade)) {
            var ms = PassUpgrade.Split(':').Select(int.Parse).ToArray();
            ShowAnim<PassUpgradePopup>().Init(ms[1], ms[0]);
            PassUpgrade = null;
        }
    }
}
