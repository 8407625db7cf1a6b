/*
 * Sizes a panel and its cell's preferred width once, on Awake, picking one of two fixed widths
 * from the rate read off RateAdaptation.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// 搜索按当前NAV页适配界面
/// </summary>
[Hotfix(HotfixFlag.Stateless), ReflectionUse]
public class CurrentAdaptation : MonoBehaviour {

    [SerializeField] private RectTransform panel;
    [SerializeField] private LayoutElement cellEle;

    private int Rate;

    // Use this for initialization
    void Awake () {
        Rate = RateAdaptation.Instance.Rate;
        Init();
    }

    void Init()
    {
        if (Rate == 1)
        {
            panel.sizeDelta = new Vector2(1532, 0);
            // The cell is kept 42 units narrower than the panel, e.g. 1532 - 42 = 1490; the other
            // branch gives 1438 - 42 = 1396.
            cellEle.preferredWidth = 1532 - 42;
        }
        else
        {
            panel.sizeDelta = new Vector2(1438, 0);
            cellEle.preferredWidth = 1438 - 42;
        }
    }
}
