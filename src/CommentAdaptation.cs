/*
 * Sets this panel's width and the content's left padding once, on Awake, from the shared
 * adaptation rate: a rate of 1 gives a 1532-wide panel with 20 padding, any other rate 1438 with
 * none.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix]
[ReflectionUse]
public class CommentAdaptation : MonoBehaviour
{
    [SerializeField] private RectTransform panelRect = null;
    [SerializeField] private VerticalLayoutGroup contentVertical = null;

    private int Rate = 0;

    private void Awake()
    {
        Rate = RateAdaptation.Instance.Rate;
        InitPanel();
    }

    private void InitPanel()
    {
        if(Rate == 1)
        {
            panelRect.sizeDelta = new Vector2(1532, 0);
            contentVertical.padding.left = 20;
        }
        else
        {
            panelRect.sizeDelta = new Vector2(1438, 0);
            contentVertical.padding.left = 0;
        }
    }
}
