/*
 * Sizes the community tab grid once on Awake from the screen rate: rate 1 spreads four cells over
 * the game width, other rates use a fixed width of 510, both with -50 spacing.
 */
using UnityEngine.UI;
using XLua;
using UnityEngine;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class CommunityAdaptation : MonoBehaviour
{

    [SerializeField]
    GridLayoutGroup toggleGroupGrid;

    int Rate;

    void Awake()
    {
        Rate = RateAdaptation.Instance.Rate;
        InitPanel();
    }

    private void InitPanel()
    {
        if (Rate == 1)
        {
            // Example: GameWidth 2340 gives (2340 - 30 + 150) / 4 = 615.
            float cellWidth = (RateAdaptation.Instance.GameWidth - 30 + 150) / 4f;
            toggleGroupGrid.cellSize = new Vector2(cellWidth, 100);
            toggleGroupGrid.spacing = new Vector2(-50, 0);
        }
        else
        {
            toggleGroupGrid.cellSize = new Vector2(510, 100);
            toggleGroupGrid.spacing = new Vector2(-50, 0);
        }
    }

}
