/*
 * A single FAQ question entry under a top-level entry. Init stores the entry and a callback, joins
 * the given ToggleGroup and shows the title on both labels. On true, OnClick passes the entry to
 * the callback so its content is displayed, playing the click sound only while OnCheck is active.
 * Clean switches the entry off.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using XLua;

// faq question menu title cell
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class FaqTitleCell : MonoBehaviour
{
    public Toggle toggle;
    public Text txtOn;
    public Text txtOff;
    public GameObject OnCheck;

    // rate adpter
    [SerializeField]
    private LayoutElement checkLayout;
    [SerializeField]
    private LayoutElement bankLayout;

    public TextFaqMeta FaqMeta
    {
        get; private set;
    }

    private Action<TextFaqMeta> callback;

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
        // For example, a GameWidth of 1000 gives 406 for the check layout and 409 for the other
        // layout.
        checkLayout.preferredWidth = (RateAdaptation.Instance.GameWidth) * 0.406f;
        bankLayout.preferredWidth = (RateAdaptation.Instance.GameWidth) * 0.409f;
    }

    public void Init(TextFaqMeta faq, ToggleGroup group, Action<TextFaqMeta> callback)
    {
        this.FaqMeta = faq;
        this.callback = callback;

        toggle.group = group;
        toggle.isOn = false;

        txtOn.text = faq.Title;
        txtOff.text = faq.Title;
    }

    // show the question content
    public void OnClick(bool isOn)
    {        
        if(isOn)
        {
            if (OnCheck.activeSelf)
            {
                MusicTool.Instance.PlaySound();
            }
            callback(FaqMeta);
        }
        
        // Syncs the toggle with the passed state, so a selection made by the parent entry also
        // shows this cell as selected.
        toggle.isOn = isOn;
    }

    // hide cell
    public void Clean()
    {
        toggle.isOn = false;
    }
}
