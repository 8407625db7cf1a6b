/*
 * Resizes the community panel's sections once in Awake from RateAdaptation.Instance.Rate: 1
 * spreads the two columns across extra width, -1 adds extra height to the fixed heights, and any
 * other value applies the base sizes. The base layout is an 800 wide information column and a 1090
 * wide comment column at height 960, with a 1066.8 by 117 chat title.
 */
using UnityEngine.UI;
using UnityEngine;

[XLua.ReflectionUse] [XLua.Hotfix(XLua.HotfixFlag.Stateless)]
public class MyCommunityAdaptation : MonoBehaviour
{
    [SerializeField] private RectTransform informationRect;
    [SerializeField] private RectTransform commentRect;
    [SerializeField] private LayoutElement noticeTopEle;
    [SerializeField] private LayoutElement noticeNewsEle;
    [SerializeField] private RectTransform chatTitle;
    [SerializeField] private LayoutElement chatContentEle;

    private int Long_leftSpace = 20, Long_rightSpace = 20;
    private float Long_leftRate = 0.441f, Long_rightRate = 0.551f;

    private int Rate;
    float width;
    float height;

    private void Awake()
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

    void InitLongScreen()
    {
        // Usable width is game width less 30 and both side margins; e.g. GameWidth 2400 gives
        // 2330, so the information column is 2330 × 0.441 ≈ 1027.5 and the comment column 2330 ×
        // 0.551 ≈ 1283.8.
        width = RateAdaptation.Instance.GameWidth - 30 - Long_leftSpace - Long_rightSpace;
        informationRect.anchoredPosition = new Vector2(informationRect.anchoredPosition.x + Long_leftSpace, informationRect.anchoredPosition.y);
        commentRect.anchoredPosition = new Vector2(commentRect.anchoredPosition.x - Long_rightSpace, commentRect.anchoredPosition.y);
        // The chat title keeps the base 1090 to 1066.8 gap and scales its height by the same
        // ratio: a 1283.8 comment column gives a title about 1260.6 wide and 138.3 tall.
        float width_2 = width * Long_rightRate - 1090 + 1066.8f;
        float height_2 = width_2 / 1066.8f * 117f;
        informationRect.sizeDelta = new Vector2(width * Long_leftRate, informationRect.sizeDelta.y);
        commentRect.sizeDelta = new Vector2(width * Long_rightRate, commentRect.sizeDelta.y);
        chatTitle.sizeDelta = new Vector2(width_2, height_2);
        noticeTopEle.preferredWidth = width * Long_leftRate;
        noticeNewsEle.preferredWidth = width * Long_leftRate - 22;
    }

    void InitWidthScreen()
    {
        // Height above 1080 is added to each fixed base height; e.g. GameHeight 1200 gives 120, so
        // both columns become 1080 tall and the chat content minimum 860.
        height = RateAdaptation.Instance.GameHeight - 1080;
        informationRect.sizeDelta = new Vector2(800, height + 960);
        commentRect.sizeDelta = new Vector2(1090, height + 960);
        noticeNewsEle.preferredHeight = height + 418;
        chatContentEle.minHeight = height + 740;
        chatTitle.sizeDelta = new Vector2(1066.8f, 117f);
    }

    void InitNormalScreen()
    {
        informationRect.sizeDelta = new Vector2(800, 960);
        commentRect.sizeDelta = new Vector2(1090, 960);
        chatTitle.sizeDelta = new Vector2(1066.8f, 117f);
    }
}
