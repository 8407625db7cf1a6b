/*
 * Fills an award popup from either a RewardBean or a PrizeMeta. Each Init sets the header texts
 * and turns positive amounts and listed extras into an AwardsPopupBean list. It then passes that
 * list through ChangeItemSize, SetLayout and CreateItem in that order. ChangeItemSize picks cell
 * size, column count and scrolling from the item count, SetLayout moves the item parent, tips line
 * and button to fixed Y offsets, and CreateItem reuses existing child cells, instantiates more
 * from itemGo and destroys leftovers. The IsMakeUp flag from the RewardBean overload changes texts
 * and layout, and OnClickHide hands the stored callback to MainUI on close.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using XLua;
using System.Collections;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class AwardsPopupMgr : MonoBehaviour
{
    public Text txtTitle;
    public Text txtClose;
    public Text txtTips;
    public GameObject itemGo;
    public RectTransform parentRt;
    public RectTransform tipsRt;
    public RectTransform btnRt;
    public GridLayoutGroup grid;
    public ContentSizeFitter contentSizeFitter;
    public ScrollRect scrollRect;

    /// <summary>
    /// Set only by the RewardBean overload and passed to MainUI.HidePopup on close; the PrizeMeta
    /// overload leaves any earlier value in place.
    /// </summary>
    private Action callback;
    /// <summary>
    /// Read by SetLayout to shift the tips line; the PrizeMeta overload doesn't reset it, so it
    /// keeps whatever the last RewardBean call set.
    /// </summary>
    private bool IsMakeUp = false;
    /// <summary>
    /// Each positive currency amount adds one entry and starts a MainUI add animation, while zero
    /// or negative amounts add nothing. Frames, flowers and stocks add one entry per element when
    /// their collections are non-null.
    /// </summary>
    public void Init(RewardBean bean, Action callback = null, bool isMakeUp = false)
    {
        this.callback = callback;
        IsMakeUp = isMakeUp;

        txtTips.gameObject.SetActive(true);
        txtTips.text = IsMakeUp ? TextContentMeta.GetText(13145) : TextContentMeta.GetText(11487);
        txtTitle.text = IsMakeUp ? TextContentMeta.GetText(13153) : TextContentMeta.GetText(13025);
        txtClose.text = TextContentMeta.GetText(12001);

        // List order is display order: currencies with fixed ids 1 to 6 first, then frames,
        // flowers and stocks.
        List<AwardsPopupBean> dataList = new List<AwardsPopupBean>();
        if (bean.diamond > 0)
        {
            dataList.Add(new AwardsPopupBean()
            {
                id = 1,
                count = bean.diamond,
            });

            MainUI.Instance.AddDiamAnim(bean.diamond);
        }
        if (bean.gold > 0)
        {
            dataList.Add(new AwardsPopupBean()
            {
                id = 2,
                count = bean.gold,
            });

            MainUI.Instance.AddGoldAnim(bean.gold);
        }
        if (bean.badage > 0)
        {
            dataList.Add(new AwardsPopupBean()
            {
                id = 3,
                count = bean.badage,
            });

            MainUI.Instance.AddMedalAnim(bean.badage);
        }
        if (bean.power > 0)
        {
            dataList.Add(new AwardsPopupBean()
            {
                id = 4,
                count = bean.power,
            });

            MainUI.Instance.AddHeartAnim(bean.power);
        }
        if (bean.point > 0)
        {
            dataList.Add(new AwardsPopupBean()
            {
                id = 5,
                count = bean.point,
            });

            MainUI.Instance.AddHeartAnim(bean.power);
        }
        if (bean.clover > 0)
        {
            dataList.Add(new AwardsPopupBean()
            {
                id = 6,
                count = bean.clover,
            });

            MainUI.Instance.AddHeartAnim(bean.power);
        }
        // Each frame value becomes the count of an id-7 entry, so three frames give three id-7
        // cells.
        if (bean.frame != null)
        {
            dataList.AddRange(bean.frame.Select(
                data => new AwardsPopupBean()
                {
                    id = 7,
                    count = data,
                }));
        }
        // Flower and stock entries carry their own ids; isFlowerFragme is the only field that
        // separates a flower id from a stock id with the same value.
        if (bean.flowers != null)
        {
            dataList.AddRange(bean.flowers.Select(
                data => new AwardsPopupBean()
                {
                    id = data.id,
                    count = data.count,
                    isFlowerFragme = true
                }));
        }
        if (bean.stocks != null)
        {
            dataList.AddRange(bean.stocks.Select(
                data => new AwardsPopupBean()
                {
                    id = data.id,
                    count = data.count,
                    isFlowerFragme = false
                }));
        }

        // Sizing and positioning depend only on the final count, so they run after every entry is
        // collected.
        ChangeItemSize(dataList.Count);

        #region 设置位置
        // Four cases: make-up with more than three items, make-up with up to three, normal with
        // more than three, and normal with up to three. For example, a normal popup with 5 entries
        // uses parent -454, tips -316 and button -860.
        if (IsMakeUp && dataList.Count > 3)
            SetLayout(-404f, -283f, -860f);
        else if (IsMakeUp)
            SetLayout(-454f, -206f, -833f);
        else if (dataList.Count > 3)
            SetLayout(-454f, -316f, -860f);
        else
            SetLayout(-454f, -286f, -833f);
        #endregion

        CreateItem(dataList);
    }

    /// <summary>
    /// Builds a simpler popup from prize data: the tips line is hidden, there are no currency
    /// animations, and the layout is fixed whatever the count.
    /// </summary>
    public void Init(PrizeMeta meta)
    {
        txtTips.gameObject.SetActive(false);
        txtTitle.text = TextContentMeta.GetText(13042);
        txtClose.text = TextContentMeta.GetText(12003);

        List<AwardsPopupBean> dataList = new List<AwardsPopupBean>();
        if (meta.Diamond > 0)
        {
            dataList.Add(new AwardsPopupBean()
            {
                id = 1,
                count = meta.Diamond,
            });
        }
        if (meta.Coin > 0)
        {
            dataList.Add(new AwardsPopupBean()
            {
                id = 2,
                count = meta.Coin,
            });
        }
        if (meta.Medal > 0)
        {
            dataList.Add(new AwardsPopupBean()
            {
                id = 3,
                count = meta.Medal,
            });
        }
        if (meta.Power > 0)
        {
            dataList.Add(new AwardsPopupBean()
            {
                id = 4,
                count = meta.Power,
            });
        }

        // Zero furniture ids are skipped, and each remaining id gets its own entry with count 1,
        // so duplicate ids yield duplicate cells.
        if (meta.Furniture != null && meta.Furniture.Length > 0)
        {
            dataList.AddRange(meta.Furniture.Where(x => x != 0).
                Select(x => new AwardsPopupBean()
                {
                    id = x,
                    count = 1,
                }));
        }

        ChangeItemSize(dataList.Count);

        SetLayout(-454f, -206f, -833f);

        CreateItem(dataList);
    }

    /// <summary>
    /// Only the Y positions come from the caller. The tips line moves 9 units left when IsMakeUp is
    /// set, and all X values are otherwise 0.
    /// </summary>
    private void SetLayout(float parentY, float tipsY, float BtnY)
    {
        parentRt.anchoredPosition = new Vector2(0, parentY);
        if (IsMakeUp)
            tipsRt.anchoredPosition = new Vector2(-9, tipsY);
        else
            tipsRt.anchoredPosition = new Vector2(0, tipsY);

        btnRt.anchoredPosition = new Vector2(0, BtnY);
    }

    /// <summary>
    /// 生成卡片方法
    /// </summary>
    /// <param name="beanList"></param>
    private void CreateItem(List<AwardsPopupBean> beanList)
    {
        // Children are counted before any are instantiated, so only cells that already existed are
        // reused by index; new ones are appended after them.
        int objCount = parentRt.childCount;
        int i = 0;
        i = 0;
        for (; i < beanList.Count; i++)
        {
            GameObject obj;
            if (i < objCount)
            {
                obj = parentRt.GetChild(i).gameObject;
            }
            else
            {
                obj = Instantiate(itemGo, parentRt);
            }

            // Every cell receives the total count along with its own entry.
            obj.GetComponent<AwardsPopupCell>().Init(beanList[i], beanList.Count);
        }
        // Here i equals beanList.Count, so every child from that index on is destroyed; an empty
        // list destroys all cells.
        DestroyCell(parentRt, i);
    }

    /// <summary>
    /// 修改卡片大小
    /// </summary>
    /// <param name="count"></param>
    private void ChangeItemSize(int count)
    {
        // Up to 3 items get large 352×296 cells in three columns, with no scrolling.
        if (count <= 3)
        {
            grid.cellSize = new Vector2(352, 296);
            grid.constraintCount = 3;
            contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
            scrollRect.vertical = false;
        }
        else if (count > 3 && count <= 6)
        {
            // 4 to 6 items use 316×270 cells in three columns, which is at most two rows.
            grid.cellSize = new Vector2(316, 270);
            grid.constraintCount = 3;
            contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
            scrollRect.vertical = false;
        }
        else if (count > 6)
        {
            // 7 or 8 items fit two rows of four at 316×270. From 9 items on, cells shrink to
            // 284×243 and the content height follows its preferred size so the view scrolls
            // vertically; 10 items, for example, make three rows of four.
            if (count > 8)
            {
                grid.cellSize = new Vector2(284, 243);
                contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                scrollRect.vertical = true;
            }
            else
            {
                grid.cellSize = new Vector2(316, 270);
                contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
                scrollRect.vertical = false;
            }
            // Four columns apply to both branches above.
            grid.constraintCount = 4;
        }
    }

    private void Start()
    {
        // Defers the scroll reset to the end of the first frame rather than doing it immediately.
        StartCoroutine(updateOneFrame());
    }

    /// <summary>
    /// 停止滑动记得调用一下，不然滑动不会停
    /// </summary>
    /// <returns></returns>
    IEnumerator updateOneFrame()
    {
        // Start runs once per component, so this clears momentum and snaps the content to the
        // origin only once; later Init calls on the same instance don't repeat it.
        yield return new WaitForEndOfFrame();
        scrollRect.velocity = Vector2.zero;
        scrollRect.content.anchoredPosition = Vector2.zero;
    }

    private void DestroyCell(Transform parent, int index)
    {
        // Children are collected first and destroyed afterwards. Destroy is deferred to the end of
        // the frame, so childCount still includes them until then.
        List<GameObject> destroyList = new List<GameObject>();
        for (; index < parent.childCount; index++)
        {
            destroyList.Add(parent.GetChild(index).gameObject);
        }
        for (int i = 0; i < destroyList.Count; i++)
        {
            Destroy(destroyList[i]);
        }
    }

    public void OnClickHide()
    {
        // Plays the click sound, then asks MainUI to hide this popup and run the stored callback.
        MusicTool.Instance.PlaySound();
        MainUI.Instance.HidePopup(gameObject, callback, true, true);
    }
}
