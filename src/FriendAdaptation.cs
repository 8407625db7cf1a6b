/*
 * Sizes the friends panel for the screen layout once, in Awake, from the Rate value cached out of
 * RateAdaptation. Rate 1 takes the wider set of sizes and any other value the narrower one.
 * InitPanel sets the panel and bottom tab grid, and InitCell sets the row, loading and empty-label
 * sizes.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

/// <summary>
/// 好友界面  比例适应
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class FriendAdaptation : MonoBehaviour
{
    [SerializeField] private RectTransform panelRect;               //面板
    [SerializeField] private GridLayoutGroup toggleGroupGrid;        //底部站点框
    [SerializeField] private LayoutElement cellEle;                 //单格
    [SerializeField] private LayoutElement loadingEle;              //加载
    [SerializeField] private LayoutElement nullLabelEle;            //出错
    [SerializeField] private LayoutElement nullHotLabelEle;         //出错

    private int Rate;
    private void Awake()
    {
        // Read only here, so a later change to Rate does not resize this panel.
        Rate = RateAdaptation.Instance.Rate;
        InitPanel();   
        InitCell();
    }

    /// <summary>
    /// 面板初始化
    /// </summary>
    void InitPanel()
    {
        if (Rate == 1)
        {
            panelRect.sizeDelta = new Vector2(1532, 0);
            toggleGroupGrid.cellSize = new Vector2(772, 100);
            // Negative spacing makes neighbouring tabs overlap by 54 units.
            toggleGroupGrid.spacing = new Vector2(-54, 0);
        }
        else
        {
            panelRect.sizeDelta = new Vector2(1438, 0);
            toggleGroupGrid.cellSize = new Vector2(725, 100);
            toggleGroupGrid.spacing = new Vector2(-54, 0);
        }
    }

    /// <summary>
    /// 内部单元格
    /// </summary>
    void InitCell()
    {
        if (Rate == 1)
        {
            // Rows are 59 units narrower than the panel in both branches: 1532 - 1473 and 1438 -
            // 1379.
            cellEle.preferredWidth = 1473;
            loadingEle.preferredWidth = 1473;
            nullLabelEle.preferredWidth = 1473;
            // Empty labels fill the game height less 300, e.g. 1080 gives 780.
            nullLabelEle.preferredHeight = RateAdaptation.Instance.GameHeight - 300;
            nullHotLabelEle.preferredWidth = 1473;
            nullHotLabelEle.preferredHeight = RateAdaptation.Instance.GameHeight - 300;

        }
        else
        {
            cellEle.preferredWidth = 1379;
            loadingEle.preferredWidth = 1379;
            nullLabelEle.preferredWidth = 1379;
            nullLabelEle.preferredHeight = RateAdaptation.Instance.GameHeight - 300;
            nullHotLabelEle.preferredWidth = 1379;
            nullHotLabelEle.preferredHeight = RateAdaptation.Instance.GameHeight - 300;
        }
    }
}
