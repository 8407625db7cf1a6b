/*
 * Runs the FAQ popup: a scrolling list of top-level FaqBigTitleCell entries, with the selected
 * question's title and body shown in txtTitle and txtInfo. The list is built once from the entries
 * whose PreId is 0, sorted by By. Init selects the entry with the given TextId and scrolls it into
 * place by adding up the heights of the entries before it. Each entry reports back through
 * InitPos, which repeats that scroll when a user opens it, and through InitText, which fills in
 * the question's text. While a scroll is being computed, faqId holds the target, and InitPos
 * returns early while it is non-zero; it is reset to 0 afterwards.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;
using XLua;

// faq question menu 
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class FaqPopupMgr : MonoBehaviour
{
	public Text txtTitle;
	public Text txtInfo;
	public ToggleGroup group;
	public ScrollRect scrollRect;
    public RectTransform parentRt;
    public GameObject cellGo;

    // rate adapter
    [SerializeField]
    private RectTransform leftRect;
    [SerializeField]
    private RectTransform rightRect;
    [SerializeField]
    private LayoutElement cellLayout;
    [SerializeField]
    private LayoutElement textLayout;

    private int faqId;

    private List<TextFaqMeta> faqList;
    private List<FaqBigTitleCell> cellList;

    void Awake()
    {
        if (RateAdaptation.Instance.Rate == 1)
        {
            InitWidthRate();
        }
    }

    // rate adapter
    private void InitWidthRate()
    {
        // For example, a GameWidth of 1000 gives preferred widths of 410 for cells and 530 for
        // text.
        cellLayout.preferredWidth = (RateAdaptation.Instance.GameWidth) * 0.41f;
        textLayout.preferredWidth = (RateAdaptation.Instance.GameWidth) * 0.53f;

        // The left panel's horizontal offsets become 51 and 0.431 of GameWidth. The right panel's
        // offsets become minus 0.556 of GameWidth and minus 62.
        leftRect.offsetMin = new Vector2(51, leftRect.offsetMin.y);
        leftRect.offsetMax = new Vector2((RateAdaptation.Instance.GameWidth) * 0.431f, leftRect.offsetMax.y);

        rightRect.offsetMin = new Vector2(-(RateAdaptation.Instance.GameWidth) * 0.556f, rightRect.offsetMin.y);
        rightRect.offsetMax = new Vector2(-62, rightRect.offsetMax.y);
    }

    public void Init(int faqId)
    {
        this.faqId = faqId;
        // With inertia off, leftover scroll velocity cannot move the content after the position
        // set below.
        scrollRect.inertia = false;

        // Cells are built only on the first Init; later calls reuse them.
        if (cellList == null)
        {
            InitCell();
        }

        // faqId is expected to be the TextId of a top-level entry. Selecting it fires InitPos
        // through the entry's callback, but InitPos returns early because faqId is still set, so
        // the scroll computed below is the one applied.
        cellList.Find(x => x.FaqMeta.TextId == faqId).OnClick(true);

        float height = 0;
        // Adds up the heights of the entries above the target. For example, entries of 80 and 120
        // before it give 200, which becomes the content's y offset.
        for (int i =0;i < cellList.Count; i++)
        {
            if (cellList[i].FaqMeta.TextId != faqId)
            {
                height += cellList[i].GetHeight();
            }
            else
            {
                break;
            }
        }
        parentRt.anchoredPosition = new Vector2(parentRt.anchoredPosition.x, height);

        // Clearing faqId lets InitPos respond to later clicks.
        this.faqId = 0;
    }

    public void InitCell()
    {
        faqList = (TextFaqMeta.GetAll().Where(faq => faq.PreId == 0).OrderBy(faq => faq.By)).ToList();

        cellList = new List<FaqBigTitleCell>();
        foreach (TextFaqMeta meta in faqList)
        {
            GameObject go = GameObject.Instantiate(cellGo, parentRt);
            FaqBigTitleCell cell = go.GetComponent<FaqBigTitleCell>();
            cell.Init(meta, group, InitPos, InitText);
            cellList.Add(cell);
        }
    }

    private void InitPos (int faqId)
    {
        if (this.faqId != 0)
        {
            return;
        }

        scrollRect.inertia = false;
        this.faqId = faqId;

        float height = 0;
        for (int i = 0; i < cellList.Count; i++)
        {
            if (cellList[i].FaqMeta.TextId != faqId)
            {
                height += cellList[i].GetHeight();
            }
            else
            {
                break;
            }
        }
        parentRt.anchoredPosition = new Vector2(parentRt.anchoredPosition.x, height);

        this.faqId = 0;
    }

    // show faq content
    private void InitText(TextFaqMeta meta)
    {
        txtTitle.text = meta.Title;
        string content = meta.Content;
		var seasonId = FirstUIMgr.Instance.SeasonId;
        // Entries 11702, 11704 and 11705 have two, three and five placeholders, all filled with
        // the same text. That text is the current season's Points text when SeasonId is above 0,
        // and text 11587 otherwise.
        if (meta.TextId == 11702)
        {
            if (FirstUIMgr.Instance.SeasonId > 0)
            {
				var seasonMeta = ActivityPassMeta.Get(seasonId);
				content = string.Format(content, TextContentMeta.GetText(seasonMeta.Points),
																TextContentMeta.GetText(seasonMeta.Points));
            }
            else
            {
				var seasonMeta = ActivityPassMeta.Get(seasonId);
				content = string.Format(content, TextContentMeta.GetText(11587), TextContentMeta.GetText(11587));
            }
        }
        else if (meta.TextId == 11704)
        {
            if (FirstUIMgr.Instance.SeasonId > 0)
            {
                var seasonMeta = ActivityPassMeta.Get(seasonId);
                content = string.Format(content, TextContentMeta.GetText(seasonMeta.Points), 
                                                TextContentMeta.GetText(seasonMeta.Points),
                                                    TextContentMeta.GetText(seasonMeta.Points));
            }
            else
            {
                var seasonMeta = ActivityPassMeta.Get(seasonId);
                content = string.Format(content, TextContentMeta.GetText(11587), TextContentMeta.GetText(11587),
                                                    TextContentMeta.GetText(11587));
            }
        }
        else if(meta.TextId == 11705)
        {
            if (FirstUIMgr.Instance.SeasonId > 0)
            {
                var seasonMeta = ActivityPassMeta.Get(seasonId);
                content = string.Format(content, TextContentMeta.GetText(seasonMeta.Points), 
                                                    TextContentMeta.GetText(seasonMeta.Points),
                                                    TextContentMeta.GetText(seasonMeta.Points), 
                                                    TextContentMeta.GetText(seasonMeta.Points),
                                                    TextContentMeta.GetText(seasonMeta.Points));
            }
            else
            {
                var seasonMeta = ActivityPassMeta.Get(seasonId);
                content = string.Format(content, TextContentMeta.GetText(11587), TextContentMeta.GetText(11587), 
                                                    TextContentMeta.GetText(11587), TextContentMeta.GetText(11587), TextContentMeta.GetText(11587));
            }
        }

        // Turns literal backslash-n sequences in the stored text into real line breaks.
        txtInfo.text = content.Replace("\\n", "\n");
    }

    public void OnClickBack()
    {
        MusicTool.Instance.PlaySound();
        // Plays the click sound, then asks MainUI to close the popup.
        MainUI.Instance.HideFaq();
    }
}
