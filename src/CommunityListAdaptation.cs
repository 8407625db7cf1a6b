/*
 * Adjusts the community list layout once on Awake by screen rate. Rate 1 widens the list and info
 * panels, rate -1 makes them taller, and any other rate only sets the list cell size. Panel sizes
 * grow from their current sizeDelta, so running the adjustment again would stretch them further.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class CommunityListAdaptation : MonoBehaviour
{

    [SerializeField]
    RectTransform searchRect;
    [SerializeField]
    RectTransform titleRect;
    [SerializeField]
    RectTransform listRect;
    [SerializeField]
    RectTransform infoRect;
    [SerializeField]
    RectTransform communityListCell;

    //宽屏左侧面板间距
    int Long_leftSpace = 20;
    //宽屏右侧面板间距
    int Long_rightSpace = 20;
    //宽屏左侧面板拉伸比例
    float Long_leftRate = 0.477f;
    //宽屏右侧面板拉伸比例
    float Long_rightRate = 0.381f;
    //高屏左侧面板拉伸比例
    float Wide_leftRate = 0.983f;
    //高屏右侧面板拉伸比例
    float Wide_rightRate = 1.022f;

    int Rate;
    float width;
    float height;

    void Awake()
    {
        Rate = RateAdaptation.Instance.Rate;
        if (Rate == 1)
        {
            InitLongScreen();
        }
        else if (Rate == -1)
        {
            InitWidthScreen();
        }
        else
        {
            InitNormalScreen();
        }
    }

    private void InitLongScreen()
    {
        // Width beyond 1920 is split by the two rates. At GameWidth 2340 the extra 420 widens the
        // list by 200.34 and the info panel by 160.02, and each cell becomes 1396.34 wide.
        width = RateAdaptation.Instance.GameWidth - 1920;

        //两侧面板拉伸长度
        listRect.sizeDelta = new Vector2(listRect.sizeDelta.x + width * Long_leftRate, listRect.sizeDelta.y);
        infoRect.sizeDelta = new Vector2(infoRect.sizeDelta.x + width * Long_rightRate, infoRect.sizeDelta.y);
        //列表中每一行拉伸的长度
        communityListCell.sizeDelta = new Vector2(1196 + width * Long_leftRate, 134);
        //左侧搜索，列表面板间距
        if (listRect.sizeDelta.x + infoRect.sizeDelta.x <= RateAdaptation.Instance.GameWidth - 100)
        {
            // Only when both panels together leave at least 100 of the width free are the left
            // panels moved right and the right panels moved left, by 20 each.
            searchRect.anchoredPosition = new Vector2(searchRect.anchoredPosition.x + Long_leftSpace, searchRect.anchoredPosition.y);
            listRect.anchoredPosition = new Vector2(listRect.anchoredPosition.x + Long_leftSpace, listRect.anchoredPosition.y);
            titleRect.anchoredPosition = new Vector2(titleRect.anchoredPosition.x - Long_rightSpace, titleRect.anchoredPosition.y);
            infoRect.anchoredPosition = new Vector2(infoRect.anchoredPosition.x - Long_rightSpace, infoRect.anchoredPosition.y);
        }
    }

    private void InitWidthScreen()
    {
        // Height beyond 1080 stretches both panels by their rates, while their widths are fixed at
        // 1218 and 628.
        height = RateAdaptation.Instance.GameHeight - 1080;
        listRect.sizeDelta = new Vector2(1218, listRect.sizeDelta.y + height * Wide_leftRate);
        infoRect.sizeDelta = new Vector2(628, infoRect.sizeDelta.y + height * Wide_rightRate);
        // Cell height fits six rows into the list after removing 20; a list height of 884 gives
        // 144 per cell.
        communityListCell.sizeDelta = new Vector2(1196, (listRect.sizeDelta.y - 20) / 6f);
    }

    private void InitNormalScreen()
    {
        // The same fixed cell size that the wide layout starts from before stretching.
        communityListCell.sizeDelta = new Vector2(1196, 134);
    }

}
