/*
 * A top-level FAQ menu entry that shows one title and owns the question cells beneath it. Init
 * stores the entry and two callbacks and sets both labels. InitCell then builds one FaqTitleCell
 * for each entry whose PreId equals this entry's TextId, sorted by By, all using the ToggleGroup
 * held in the group field. When switched from off to on, OnClick reports the TextId through
 * callback, selects the first child so its content is shown, and turns the other children off.
 * GetHeight measures the entry so the owner can position the scroll.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using System;
using XLua;

// faq question menu for big tile
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class FaqBigTitleCell : MonoBehaviour
{
    public Toggle toggle;
    public Text txtOn;
    public Text txtOff;

    public ToggleGroup group;
    public RectTransform backRt;
    public RectTransform parentRt;
    public GameObject cellGo;

    // rate adapter
    [SerializeField]
    private LayoutElement titleRect;
    [SerializeField]
    private LayoutElement titleCellLayout;
    [SerializeField]
    private LayoutElement backLayout;
    [SerializeField]
    private LayoutElement parentLayout;

    public TextFaqMeta FaqMeta
    {
        get;
        private set;
    }

    private Action<int> callback;
    private Action<TextFaqMeta> cellCallback;

    private List<TextFaqMeta> faqList;
    private List<FaqTitleCell> cellList;

    private int cellId;
    private bool oldIsOn = false;

    void Awake()
    {
        if (RateAdaptation.Instance.Rate == 1)
        {
            InitWidthRate();
        }
    }

    // rate adapter
    private void InitWidthRate()
    {
        // When Rate is 1, widths become fixed fractions of GameWidth. For example, a GameWidth of
        // 1000 gives 406 for the title, cell and parent layouts and 410 for the back layout.
        titleRect.preferredWidth = (RateAdaptation.Instance.GameWidth) * 0.406f;
        titleCellLayout.preferredWidth = (RateAdaptation.Instance.GameWidth) * 0.406f;
        backLayout.preferredWidth = (RateAdaptation.Instance.GameWidth) * 0.41f;
        parentLayout.preferredWidth = (RateAdaptation.Instance.GameWidth) * 0.406f;
    }

    public void Init(TextFaqMeta faq, ToggleGroup group, Action<int> callback, Action<TextFaqMeta> cellCallback)
    {
        this.FaqMeta = faq;
        oldIsOn = false;
        this.callback = callback;
        this.cellCallback = cellCallback;

        toggle.group = group;
        toggle.isOn = false;

        txtOn.text = faq.Title;
        txtOff.text = faq.Title;
        InitCell();

    }

    private void InitCell()
    {
        // Children are the entries that name this entry's TextId as their PreId. An entry with
        // none leaves cellList empty.
        faqList = (TextFaqMeta.GetAll().Where(faq => faq.PreId == FaqMeta.TextId).OrderBy(faq => faq.By)).ToList();

        cellList = new List<FaqTitleCell>();
        foreach (TextFaqMeta meta in faqList)
        {
            GameObject go = GameObject.Instantiate(cellGo, parentRt);
            FaqTitleCell cell = go.GetComponent<FaqTitleCell>();
            cell.Init(meta, group, cellCallback);
            cellList.Add(cell);
        }
    }

    public void OnClick(bool isOn)
    {        
        // Acts only on an off-to-on change tracked by oldIsOn, so repeated true calls neither fire
        // callback again nor reselect the first child.
        if (!oldIsOn && isOn)
        {
            callback(FaqMeta.TextId);
            if (cellList != null && cellList.Count > 0)
            {
                cellList[0].OnClick(true);
                Clean();
            }
        }
        oldIsOn = isOn;
        toggle.isOn = isOn;
    }

    public float GetHeight()
    {
        backRt.gameObject.SetActive(true);
        LayoutRebuilder.ForceRebuildLayoutImmediate(backRt);
        // Activates the back panel and forces an immediate layout so the preferred height is
        // current, then adds 2 to it.
        return LayoutUtility.GetPreferredHeight(backRt) + 2;        
    }

    // hide cell
    public void Clean()
    {
        // Starts at index 1 so the first child, which OnClick just selected, stays on.
        for (int i = 1; i < cellList.Count; i++)
        {
            cellList[i].Clean();
        }
    }
}
