/*
 * Sets this panel's layout for the current screen rate. Awake caches RateAdaptation.Instance.Rate
 * and runs four setup steps, each writing one of two fixed sets of sizes, paddings, spacings and
 * scales onto the serialized layout components. A Rate of 1 picks the first set, and any other
 * value picks the second. Values are applied once, in Awake, and are not reapplied later.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class UserCenterAdaptation : MonoBehaviour
{
    [SerializeField]
    // 如果修改了Grid的宽高，则需要修改panel长度，确保正常滚动
    private RectTransform panel;
    [SerializeField]
    private GridLayoutGroup toggleGroupGrid;

    [SerializeField]
    private VerticalLayoutGroup blogContentVec;
    [SerializeField]
    private RectTransform lineRect;
    [SerializeField]
    private LayoutElement nullLabelLay;

    [SerializeField]
    private GridLayoutGroup workGrid;
    [SerializeField]
    private RectTransform workCellRect;
    [SerializeField]
    private LayoutElement workCellLayout;

    [SerializeField]
    private GridLayoutGroup inventoryGrid;
    [SerializeField]
    private RectTransform furnitureRect;
    [SerializeField]
    private LayoutElement furniturLayout;

    /// <summary>
    /// Copied once in Awake and read by every Init method, so it must be assigned before they run;
    /// its default of 0 would select the second layout.
    /// </summary>
    private int Rate;

    private void Awake()
    {
        Rate = RateAdaptation.Instance.Rate;

        InitPanel();
        InitDesignBlog();
        InitDesignWork();
        InitInventory();
    }

    private void InitPanel()
    {
        // 固定panel大小后只需设置最上方的cell大小即可
        if (Rate == 1)
        {
            panel.sizeDelta = new Vector2(1532, 0);
            toggleGroupGrid.cellSize = new Vector2(543f, 100);
            // Negative spacing pulls each 543-wide toggle cell 70 units into its neighbour, so the
            // cells overlap.
            toggleGroupGrid.spacing = new Vector2(-70f, 0);
        }
        else
        {
            panel.sizeDelta = new Vector2(1438, 0);
            toggleGroupGrid.cellSize = new Vector2(500f, 100f);
            toggleGroupGrid.spacing = new Vector2(-53f, 0);
        }
    }

    private void InitDesignBlog()
    {
        if (Rate == 1)
        {
            blogContentVec.padding.left = 20;
            // The divider line and the empty label share one width (1484 here, 1396 below), which
            // sits inside the matching panel width set in InitPanel.
            lineRect.sizeDelta = new Vector2(1484, 2);
            nullLabelLay.preferredWidth = 1484;
        }
        else
        {
            blogContentVec.padding.left = 0;
            lineRect.sizeDelta = new Vector2(1396f, 2f);
            nullLabelLay.preferredWidth = 1396f;
        }
        // Set in both branches so the empty label height follows the game height; for example, a
        // GameHeight of 1080 gives 710.
        nullLabelLay.preferredHeight = RateAdaptation.Instance.GameHeight - 370f;
    }

    private void InitDesignWork()
    {
        if (Rate == 1)
        {
            workGrid.padding.left = 26;
            workGrid.padding.right = 26;
            workGrid.padding.top = 14;
            workGrid.spacing = new Vector2(27, 23);
            // Scale does not change layout size, so the preferred size below is the 459 by 382
            // cell times 1.05 (481.95 and 401.1, rounded to 482 and 401).
            workCellRect.localScale = new Vector3(1.05f, 1.05f, 1);
            workCellLayout.preferredWidth = 482;
            workCellLayout.preferredHeight = 401;
        }
        else
        {
            workGrid.padding.left = 4;
            workGrid.padding.right = 4;
            workGrid.padding.top = 4;
            workGrid.spacing = new Vector2(4, 4);
            workCellRect.localScale = new Vector3(1, 1, 1);
            workCellLayout.preferredWidth = 459f;
            workCellLayout.preferredHeight = 382f;
        }
    }

    private void InitInventory()
    {
        if (Rate == 1)
        {
            inventoryGrid.padding.left = 22;
            inventoryGrid.padding.right = 17;
            inventoryGrid.padding.top = 12;
            inventoryGrid.padding.bottom = 12;
            inventoryGrid.spacing = new Vector2(20, 22.2f);
            // Same pairing: 316 by 348 times 1.07 gives 338.12 by 372.36, rounded to 338 by 372.
            furnitureRect.localScale = new Vector3(1.07f, 1.07f, 1.07f);
            furniturLayout.preferredWidth = 338;
            furniturLayout.preferredHeight = 372;
        }
        else
        {
            inventoryGrid.padding.left = 10;
            inventoryGrid.padding.right = 0;
            inventoryGrid.padding.top = 0;
            inventoryGrid.padding.bottom = 0;
            // A spacing of -2 overlaps adjacent inventory cells by 2 units on each axis.
            inventoryGrid.spacing = new Vector2(-2, -2);
            furnitureRect.localScale = new Vector3(1, 1, 1);
            furniturLayout.preferredWidth = 316;
            furniturLayout.preferredHeight = 348;
        }
    }
}
