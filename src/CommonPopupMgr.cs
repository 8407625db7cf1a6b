/*
 * Acts as a scene-wide entry point for a shared confirm/cancel dialog and for help popups. A
 * single CommonPopupUI is created from popupPrefab under this object on first use and then reused.
 * Each ShowPopup, ShowErrorPopup, BuyCash and BuyPower overload resolves text ids where needed,
 * activates that dialog and forwards to it, usually appending a handler to button callbacks that
 * deactivates it again. ShowHelp instead instantiates a new helpPrefab copy on every call. Awake
 * registers the first instance as Instance, and OnDestroy clears it only for that instance.
 */
using UnityEngine;
using XLua;
using UnityEngine.Events;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class CommonPopupMgr : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake only; a later manager leaves it unchanged, so calls through Instance
    /// keep reaching the first.
    /// </summary>
    public static CommonPopupMgr Instance { get; private set; }

    public GameObject popupPrefab;
    public GameObject helpPrefab;

    private CommonPopupUI popupUI;

    /// <summary>
    /// Assigned by the PopupUI getter. A value set elsewhere isn't used to find the dialog, because
    /// the getter checks popupUI.
    /// </summary>
    public GameObject popupGo;
    CommonPopupUI PopupUI
    {
        get
        {
            // Unity's overloaded null check also catches a destroyed component, so a dialog
            // destroyed elsewhere is recreated here.
            if (popupUI == null)
            {
                popupGo = Instantiate(popupPrefab, transform);
                popupUI = popupGo.GetComponent<CommonPopupUI>();
            }

            return popupUI;
        }
    }
    #region ShowPopup With t1, i1, t2, i2
    /// <summary>
    /// All ids are resolved through TextContentMeta before delegating to the string overload.
    /// </summary>
    public void ShowPopup(int titleId, int infoId, int enterId = 12001, UnityAction enterCallback = null, string debugLog = null)
    {
        string t1 = TextContentMeta.GetText(titleId);
        string i1 = TextContentMeta.GetText(infoId);
        string t2 = TextContentMeta.GetText(enterId);
        ShowPopup(t1, i1, t2, enterCallback, debugLog);
    }

    public void ShowPopup(string title, string info, string enter, UnityAction enterCallback, string debugLog = null)
    {
        PopupUI.gameObject.SetActive(true);
        
        // Combining onto a null delegate yields just the hide handler, so a null enterCallback
        // still closes the dialog. With a callback, the caller's code runs first and the hide runs
        // after it.
        enterCallback += () =>
        {
            PopupUI.gameObject.SetActive(false);
        };
        PopupUI.ShowPopup(title, info, enter, enterCallback, debugLog);
    }

    public void ShowPopup(int titleId, int infoId, int confirmId, int cancelId, UnityAction confirmCallback,
        UnityAction cancelCallback = null, string debugLog = null)
    {
        string t1 = TextContentMeta.GetText(titleId);
        string i1 = TextContentMeta.GetText(infoId);
        string t2 = TextContentMeta.GetText(confirmId);
        string i2 = TextContentMeta.GetText(cancelId);
        ShowPopup(t1, i1, t2, i2, confirmCallback, cancelCallback, debugLog);
    }

    /// <summary>
    /// Same as the overload above, but takes the body as a ready string instead of an id.
    /// </summary>
    public void ShowPopup(int titleId, string info, int confirmId, int cancelId, UnityAction confirmCallback,
    UnityAction cancelCallback, string debugLog = null)
    {
        string t1 = TextContentMeta.GetText(titleId);
        string t2 = TextContentMeta.GetText(confirmId);
        string i2 = TextContentMeta.GetText(cancelId);
        ShowPopup(t1, info, t2, i2, confirmCallback, cancelCallback, debugLog);
    }

    /// <summary>
    /// Both buttons get the hide handler appended, so either one closes the dialog even when its
    /// callback is null.
    /// </summary>
    public void ShowPopup(string title, string info, string confirm, string cancel, UnityAction confirmCallback,
        UnityAction cancelCallback, string debugLog = null)
    {
        PopupUI.gameObject.SetActive(true);

        confirmCallback += () =>
        {
            PopupUI.gameObject.SetActive(false);
        };

        cancelCallback += () =>
        {
            PopupUI.gameObject.SetActive(false);
        };

        PopupUI.ShowPopup(title, info, confirm, cancel, confirmCallback, cancelCallback, debugLog);
    }

    #endregion

    #region ErrorPopup
    /// <summary>
    /// Only confirm gets the hide handler. The help text and helpCallback go into the slot the
    /// confirm/cancel overload uses for cancel, so pressing help leaves the dialog open unless
    /// helpCallback closes it.
    /// </summary>
    public void ShowErrorPopup(int titleId, int infoId, int confirmId, int helpId,
        UnityAction confirmCallback, UnityAction helpCallback, string debugLog = null)
    {
        string t1 = TextContentMeta.GetText(titleId);
        string i1 = TextContentMeta.GetText(infoId);
        string t2 = TextContentMeta.GetText(confirmId);
        string i2 = TextContentMeta.GetText(helpId);

        PopupUI.gameObject.SetActive(true);

        confirmCallback += () =>
        {
            PopupUI.gameObject.SetActive(false);
        };

        PopupUI.ShowPopup(t1, i1, t2, i2, confirmCallback, helpCallback, debugLog);
    }

    /// <summary>
    /// Three-button variant in which confirm and cancel close the dialog but help does not.
    /// </summary>
    public void ShowErrorPopup(int titleId, int infoId, int confirmId, int cancelId, int helpId,
        UnityAction confirmCallback, UnityAction cancelCallback, UnityAction helpCallback, string debugLog = null)
    {
        string t1 = TextContentMeta.GetText(titleId);
        string i1 = TextContentMeta.GetText(infoId);
        string t2 = TextContentMeta.GetText(confirmId);
        string i2 = TextContentMeta.GetText(cancelId);
        string i3 = TextContentMeta.GetText(helpId);

        PopupUI.gameObject.SetActive(true);

        confirmCallback += () =>
        {
            PopupUI.gameObject.SetActive(false);
        };

        cancelCallback += () =>
        {
            PopupUI.gameObject.SetActive(false);
        };

        PopupUI.ShowPopup(t1,i1 , t2, i2, i3, confirmCallback, cancelCallback, helpCallback, debugLog);
    }

    /// <summary>
    /// 更新版本弹窗
    /// </summary>
    /// <param name="titleId"></param>
    /// <param name="infoId"></param>
    /// <param name="confirmId"></param>
    /// <param name="helpId"></param>
    /// <param name="confirmCallback"></param>
    /// <param name="helpCallback"></param>
    /// <param name="debugLog"></param>
    public void ShowUpdatePopup(int titleId, int infoId, int confirmId, int helpId,
       UnityAction confirmCallback, UnityAction helpCallback, string debugLog = null)
    {
        // Unlike the error popup, neither callback gets a hide handler, so the dialog stays open
        // after either button until a callback hides it.
        string t1 = TextContentMeta.GetText(titleId);
        string i1 = TextContentMeta.GetText(infoId);
        string t2 = TextContentMeta.GetText(confirmId);
        string i2 = TextContentMeta.GetText(helpId);

        PopupUI.gameObject.SetActive(true);

        PopupUI.ShowPopup(t1, i1, t2, i2, confirmCallback, helpCallback, debugLog);
    }
    #endregion

    /// <summary>
    /// 购买钻石弹窗
    /// </summary>
    /// <param name="diamCount"></param>
    /// <param name="buyCount"></param>
    /// <param name="confirmCallback"></param>
    /// <param name="cancelCallback"></param>
    public void BuyCash(int diamCount, int buyCount, UnityAction confirmCallback, UnityAction cancelCallback = null)
    {
        // Diamond cost and purchase amount are forwarded as given; a null cancelCallback becomes
        // just the hide handler.
        PopupUI.gameObject.SetActive(true);

        confirmCallback += () =>
        {
            PopupUI.gameObject.SetActive(false);
        };

        cancelCallback += () =>
        {
            PopupUI.gameObject.SetActive(false);
        };

        PopupUI.BuyCash(diamCount, buyCount, confirmCallback, cancelCallback);
    }


    /// <summary>
    /// 购买能量弹窗
    /// </summary>
    /// <param name="diamCount"></param>
    /// <param name="buyCount"></param>
    /// <param name="confirmCallback"></param>
    /// <param name="cancelCallback"></param>
    public void BuyPower(int diamCount, int buyCount, UnityAction confirmCallback, UnityAction cancelCallback)
    {
        // Uses the same hiding rule as BuyCash. cancelCallback has no default here, but a null
        // still closes the dialog because the hide handler is combined onto it.
        PopupUI.gameObject.SetActive(true);

        confirmCallback += () =>
        {
            PopupUI.gameObject.SetActive(false);
        };

        cancelCallback += () =>
        {
            PopupUI.gameObject.SetActive(false);
        };

        PopupUI.BuyPower(diamCount, buyCount, confirmCallback, cancelCallback);
    }

    public void ShowHelp(int titleId, int infoId)
    {
        // Each call creates a new help popup under this object; nothing here keeps or destroys
        // earlier copies.
        var go = Instantiate(helpPrefab, transform);
        go.GetComponent<HelpPopupUI>().Init(titleId, infoId);
    }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    void OnDestroy()
    {
        // Clearing only when this is the registered instance keeps a destroyed duplicate from
        // wiping the live reference.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
