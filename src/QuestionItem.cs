/*
 * Wraps a toggle used as one selectable answer, with the same text on its on and off labels; State
 * and Option read back the choice and its text.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix]
[ReflectionUse]
public class QuestionItem : MonoBehaviour
{
    [SerializeField]
    private Toggle toggle;

    [SerializeField]
    private Text txtOn;

    [SerializeField]
    private Text txtOff;

    public bool State
    {
        get
        {
            return toggle.isOn;
        }
    }

    public string Option
    {
        get
        {
            return txtOn.text;
        }
    }

    /// <summary>
    /// Clears the selection and sets both labels to the same text.
    /// </summary>
    public void Init(string txt)
    {
        toggle.isOn = false;
        txtOn.text = txt;
        txtOff.text = txt;
    }

    public void OnToggle(bool isOn)
    {
        MusicTool.Instance.PlaySound();
    }
}
