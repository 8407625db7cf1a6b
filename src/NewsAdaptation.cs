/*
 * Sets the news panel's widths, offsets and grid spacing once in Awake from
 * RateAdaptation.Instance.Rate. A Rate of 1 gets one fixed set of values and any other Rate gets
 * the other.
 */
using UnityEngine;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class NewsAdaptation : MonoBehaviour
{
	[SerializeField] private RectTransform panel;
	[SerializeField] private GridLayoutGroup toggleGroupGrid;
	[SerializeField] private VerticalLayoutGroup newsVectical;
	[SerializeField] private LayoutElement hotArticleEle;
	[SerializeField] private RectTransform viewportRect;
	[SerializeField] private GridLayoutGroup rangkGrid;
	[SerializeField] private RectTransform rankRect;

	/// <summary>
	/// Read once in Awake; a later change to the rate is not applied to this layout.
	/// </summary>
	private int Rate;

	private void Awake()
	{
		Rate = RateAdaptation.Instance.Rate;
		InitPanel();
		InitNews();
		InitRank();
	}

	private void InitPanel()
	{
		if (Rate == 1)
		{
			// Only the width is set; a height of 0 leaves the height to the anchors.
			panel.sizeDelta = new Vector2(1532, 0);
			toggleGroupGrid.cellSize = new Vector2(530, 100);
			toggleGroupGrid.spacing = new Vector2(-50, 0);
		}
		else
		{
			panel.sizeDelta = new Vector2(1438, 0);
			toggleGroupGrid.cellSize = new Vector2(500, 100);
			toggleGroupGrid.spacing = new Vector2(-53, 0);
		}
	}

	private void InitNews()
	{
		if (Rate == 1)
		{
			newsVectical.padding.left = 20;
			hotArticleEle.preferredWidth = 1490;
			// Only the horizontal offsets change; the vertical ones are kept.
			viewportRect.offsetMax = new Vector2(-70, viewportRect.offsetMax.y);
			viewportRect.offsetMin = new Vector2(50, viewportRect.offsetMin.y);
		}
		else
		{
			newsVectical.padding.left = 0;
			hotArticleEle.preferredWidth = 1396;
			viewportRect.offsetMax = new Vector2(-23, viewportRect.offsetMax.y);
			viewportRect.offsetMin = new Vector2(23, viewportRect.offsetMin.y);
		}
	}

	private void InitRank()
	{
		if (Rate == 1)
		{
			rangkGrid.padding.left = 28;
			rangkGrid.padding.top = 15;
			rangkGrid.spacing = new Vector2(32, 136);
			// The rank area's height is fixed per rate rather than computed from its contents.
			rankRect.sizeDelta = new Vector2(0, 4081);
		}
		else
		{
			rangkGrid.padding.left = 13;
			rangkGrid.padding.top = 15;
			rangkGrid.spacing = new Vector2(0, 0);
			rankRect.sizeDelta = new Vector2(0, 3814);
		}
	}
}
