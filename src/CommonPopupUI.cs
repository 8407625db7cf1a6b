/*
 * Drives one shared popup panel with three content layouts: a plain info message, a BuyCash view
 * and a BuyPower view. Each ShowPopup or Buy call switches infoGo, buyCashGo and buyPowerGo so
 * that one layout is visible. It then fills the title and texts, stores the caller's callbacks in
 * private fields and shows only the button rows that layout uses. The OnClick methods play a sound
 * and invoke whatever callback the most recent show call stored. OnClickLog lets the info layout
 * swap between the message and an optional debug string.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class CommonPopupUI : MonoBehaviour
{
    public Text txtTitle;

    public Text txtInfo;

    public Text txtDiam1;

    public Text txtCash;

    public Text txtDiam2;

    public Text txtPower;

    public Text txtEnter;

    public Text txtConfirm;

    public Text txtCancel;

    public Button btnEnter;

    public Button btnConfirm;

    public Button btnCancel;

    public GameObject infoGo;

    public GameObject buyCashGo;

    public GameObject buyPowerGo;

    /// <summary>
    /// Callback run by OnClickEnter; it is set by the single-button ShowPopup and, as the help
    /// action, by the three-button ShowPopup.
    /// </summary>
    private UnityEngine.Events.UnityAction enterEvent;

    /// <summary>
    /// Callbacks run by OnClickConfirm and OnClickCancel; every two- and three-button show call,
    /// including BuyCash and BuyPower, replaces both of them.
    /// </summary>
    private UnityEngine.Events.UnityAction confirmEvent;

    private UnityEngine.Events.UnityAction cancelEvent;

    /// <summary>
    /// Optional debug text passed to the ShowPopup overloads; while it is null or empty, OnClickLog
    /// does nothing.
    /// </summary>
    private string logInfo;

    /// <summary>
    /// Holds the message hidden while the log is displayed; null or empty means the message, not
    /// the log, is on screen.
    /// </summary>
    private string info;

    /// <summary>
    /// 普通弹窗UI
    /// </summary>
    public void ShowPopup(string title, string info, string enter,
        UnityEngine.Events.UnityAction enterCallback, string debugLog = null)
    {
        // Only the info layout is shown; the two buy layouts are hidden so a popup reused after
        // BuyCash or BuyPower does not keep their content.
        infoGo.SetActive(true);
        buyCashGo.SetActive(false);
        buyPowerGo.SetActive(false);

        txtTitle.text = title;
        txtInfo.text = info;
        logInfo = debugLog;
        txtEnter.text = enter;
        enterEvent = null;
        enterEvent = enterCallback;

        // The parent of each button is toggled, so its whole container is hidden or shown; this
        // overload leaves only the enter button visible.
        btnConfirm.transform.parent.gameObject.SetActive(false);
        btnCancel.transform.parent.gameObject.SetActive(false);
        btnEnter.transform.parent.gameObject.SetActive(true);
    }

    public void ShowPopup(string title, string info, string confirm, string cancel,
        UnityEngine.Events.UnityAction confirmCallback, UnityEngine.Events.UnityAction cancelCallback, string debugLog = null)
    {
        infoGo.SetActive(true);
        buyCashGo.SetActive(false);
        buyPowerGo.SetActive(false);

        txtTitle.text = title;
        txtInfo.text = info;
        logInfo = debugLog;
        txtConfirm.text = confirm;
        txtCancel.text = cancel;
        confirmEvent = null;
        cancelEvent = null;
        confirmEvent = confirmCallback;
        cancelEvent = cancelCallback;

        // Confirm and cancel rows are shown and the enter row is hidden, giving a two-choice
        // dialog.
        btnEnter.transform.parent.gameObject.SetActive(false);
        btnConfirm.transform.parent.gameObject.SetActive(true);
        btnCancel.transform.parent.gameObject.SetActive(true);
    }

    /// <summary> 
    /// 帮助
    /// </summary>
    /// <param name="title"></param> 标题
    /// <param name="info"></param> 文本
    /// <param name="confirm"></param> 确定
    /// <param name="cancel"></param> 取消
    /// <param name="help"></param> 帮助
    /// <param name="confirmCallback"></param> 确定回调
    /// <param name="cancelCallback"></param> 取消回调
    /// <param name="helpCallback"></param> 帮助回调
    public void ShowPopup(string title, string info, string confirm, string cancel, string help,
        UnityEngine.Events.UnityAction confirmCallback, UnityEngine.Events.UnityAction cancelCallback,UnityEngine.Events.UnityAction helpCallback, string debugLog = null)
    {
        infoGo.SetActive(true);
        buyCashGo.SetActive(false);
        buyPowerGo.SetActive(false);

        txtTitle.text = title;
        txtInfo.text = info;
        logInfo = debugLog;
        txtConfirm.text = confirm;
        txtCancel.text = cancel;
        // The help action reuses the enter button, its label and enterEvent, so all three button
        // rows are shown together.
        txtEnter.text = help;

        confirmEvent = null;
        cancelEvent = null;
        enterEvent = null;

        confirmEvent = confirmCallback;
        cancelEvent = cancelCallback;
        enterEvent = helpCallback;

       btnEnter.transform.parent.gameObject.SetActive(true);
       btnConfirm.transform.parent.gameObject.SetActive(true);
       btnCancel.transform.parent.gameObject.SetActive(true);
    }
    /// <summary>
    /// 购买钻石
    /// </summary>
    /// <param name="diamCount"></param>
    /// <param name="buyCount"></param>
    public void BuyCash(int diamCount, int buyCount,
        UnityEngine.Events.UnityAction confirmCallback, UnityEngine.Events.UnityAction cancelCallback)
    {
        infoGo.SetActive(false);
        buyCashGo.SetActive(true);
        buyPowerGo.SetActive(false);
        // Title and button labels come from TextContentMeta by id rather than from the caller.
        txtTitle.text = TextContentMeta.GetText(13059);
        // N0 formats with group separators and no decimals; for example, 12345 becomes 12,345
        // under a culture that groups with commas.
        txtDiam1.text = diamCount.ToString("N0");
        txtCash.text = buyCount.ToString("N0");
        txtConfirm.text = TextContentMeta.GetText(12001);
        txtCancel.text = TextContentMeta.GetText(12002);
        confirmEvent = null;
        cancelEvent = null;
        confirmEvent = confirmCallback;
        cancelEvent = cancelCallback;
        btnEnter.transform.parent.gameObject.SetActive(false);
        btnConfirm.transform.parent.gameObject.SetActive(true);
        btnCancel.transform.parent.gameObject.SetActive(true);
    }

    /// <summary>
    /// 购买体力
    /// </summary>
    /// <param name="diamCount"></param>
    /// <param name="buyCount"></param>
    public void BuyPower(int diamCount, int buyCount,
        UnityEngine.Events.UnityAction confirmCallback, UnityEngine.Events.UnityAction cancelCallback)
    {
        infoGo.SetActive(false);
        buyCashGo.SetActive(false);
        buyPowerGo.SetActive(true);
        txtTitle.text = TextContentMeta.GetText(13061);
        txtDiam2.text = diamCount.ToString("N0");
        txtPower.text = buyCount.ToString("N0");
        txtConfirm.text = TextContentMeta.GetText(12001);
        txtCancel.text = TextContentMeta.GetText(12002);
        confirmEvent = null;
        cancelEvent = null;
        confirmEvent = confirmCallback;
        cancelEvent = cancelCallback;
        btnEnter.transform.parent.gameObject.SetActive(false);
        btnConfirm.transform.parent.gameObject.SetActive(true);
        btnCancel.transform.parent.gameObject.SetActive(true);
    }

    public void OnClickEnter()
    {
        // Plays the shared click sound, then runs the callback stored by the last show call.
        MusicTool.Instance.PlaySound();
        enterEvent();
    }

    public void OnClickConfirm()
    {
        MusicTool.Instance.PlaySound();
        confirmEvent();
    }

    public void OnClickCancel()
    {
        MusicTool.Instance.PlaySound();
        cancelEvent();
    }

    /// <summary>
    /// Toggle: a click while info is empty saves the message in info and shows logInfo; the next
    /// click restores the message and clears info. For example, with message Hello and log X, the
    /// first click shows X and the second shows Hello.
    /// </summary>
    public void OnClickLog()
    {
        if (string.IsNullOrEmpty(logInfo))
            return;

        if (string.IsNullOrEmpty(info))
        {
            info = txtInfo.text;
            txtInfo.text = logInfo;
        }
        else
        {
            txtInfo.text = info;
            info = null;
        }
    }
}
