/*
 * Fills the Text component on the same GameObject from the text table at Start, then initialises
 * an optional underline.
 */
using UnityEngine;
using XLua;

/// <summary>
/// 根据文本表内容设置文本
/// </summary>
[Hotfix]
[ReflectionUse]
public class SetText : MonoBehaviour
{

    public int TextNumber;

    public Underline underline;
    void Start()
    {
        string s = TextContentMeta.GetText(TextNumber);
        // A missing entry shows the number itself, and the string None shows nothing.
        GetComponent<UnityEngine.UI.Text>().text
            = string.IsNullOrEmpty(s) ? TextNumber.ToString() :
             s.Equals("None") ? string.Empty : s;

        if (underline != null)
        {
            underline.Init();
        }
    }
}
