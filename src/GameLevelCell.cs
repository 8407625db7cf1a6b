/*
 * Lays out one page of six work slots: Init stretches the cell to the game screen, splits its
 * height into top, middle and bottom strips, then gives slot i of page num the position num*6+i+1.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix]
[ReflectionUse]
public class GameLevelCell : MonoBehaviour

{
    [SerializeField]
    LayoutElement cellSize;
    [SerializeField]
    private WorksCell[] worksCells;
    [SerializeField]
    RectTransform rtTop, rtMid, rtBottom;
    [SerializeField]
    Vector2 topSize, bottomSize;

    public int Num { get; private set; }
    public void Init(GameLevelData cellData)
    {
        InitBackSize();
        Num = cellData.num;
        for (int i = 0; i < 6; i++)
        {
            worksCells[i].Init(cellData.beans[i], cellData.num * 6 + i + 1);
        }
    }
    void InitBackSize()
    {
        int height = RateAdaptation.Instance.GameHeight;
        int width = RateAdaptation.Instance.GameWidth;
        cellSize.preferredHeight = height;
        cellSize.preferredWidth = width;
        // Top and bottom strips keep their aspect ratio at full width, e.g. width 1080 with
        // topSize (720, 240) gives 360; the middle strip takes the height that is left.
        float topSizey = width / topSize.x * topSize.y;
        rtTop.sizeDelta = new Vector2(rtTop.sizeDelta.x, topSizey);
        float bottomSizey = width / bottomSize.x * bottomSize.y;
        rtBottom.sizeDelta = new Vector2(rtBottom.sizeDelta.x, bottomSizey);
        rtMid.sizeDelta = new Vector2(rtMid.sizeDelta.x, height - topSizey - bottomSizey);
        rtMid.anchoredPosition = new Vector2(rtMid.anchoredPosition.x,height/2f-topSizey);
    }
}
