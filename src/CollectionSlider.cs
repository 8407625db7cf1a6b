using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XLua;

/// <summary>
/// Pages of the collection book. The book's scroll content holds three page objects that show the
/// current chapter and its neighbours (at either end the window stops, so chapter 1 is on the
/// first object and later chapters on the middle one); CollectionMgr.setPage fills them. A swipe
/// of a quarter screen turns the page.
/// </summary>
[Hotfix]
[ReflectionUse]
public class CollectionSlider : MonoBehaviour, IEndDragHandler
{
    private ScrollRect scrollRect;
    private CollectionMgr mgr;
    private int count;      //页数，最后一页为敬请期待
    private int page;       //当前页（章节-1）
    private bool clickable;
    private bool moving;

    private float Width { get { return RateAdaptation.Instance.GameWidth; } }

    public void init(int count, int page, CollectionMgr mgr)
    {
        this.count = count;
        this.mgr = mgr;
        scrollRect = GetComponent<ScrollRect>();
        if (scrollRect == null)
        {
            scrollRect = mgr.GetComponentInChildren<ScrollRect>(true);
        }
        scrollRect.horizontal = clickable;
        showPage(Mathf.Clamp(page - 1, 0, count - 1));
    }

    public void canClick(bool value)
    {
        clickable = value;
        if (scrollRect != null)
        {
            scrollRect.horizontal = value;
        }
    }

    public void moveToNextPage(Action callback)
    {
        slide(Mathf.Min(page + 1, count - 1), callback);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!clickable || moving) return;
        float x = scrollRect.content.anchoredPosition.x;
        if (x < -Width / 4 && page < count - 1) slide(page + 1, null);
        else if (x > Width / 4 && page > 0) slide(page - 1, null);
        else slide(page, null);
    }

    // Lays the three page objects out around the page shown, with the content back at x 0.
    private void showPage(int page)
    {
        this.page = page;
        int first = Mathf.Clamp(page - 1, 0, Mathf.Max(0, count - 3));
        RectTransform content = scrollRect.content;
        for (int i = 0; i < 3 && i < content.childCount && first + i < count; i++)
        {
            mgr.setPage(i, first + i);
            RectTransform rt = content.GetChild(i) as RectTransform;
            if (rt != null) rt.anchoredPosition = new Vector2((first + i - page) * Width, rt.anchoredPosition.y);
        }
        content.anchoredPosition = new Vector2(0, content.anchoredPosition.y);
        mgr.updateBook(page + 1);
    }

    private void slide(int target, Action callback)
    {
        moving = true;
        scrollRect.velocity = Vector2.zero;
        RectTransform content = scrollRect.content;
        float from = content.anchoredPosition.x;
        float to = -(target - page) * Width;
        float t = 0;
        DOTween.To(() => t, v =>
        {
            t = v;
            content.anchoredPosition = new Vector2(from + (to - from) * v, content.anchoredPosition.y);
        }, 1f, 0.4f).OnComplete(() =>
        {
            moving = false;
            showPage(target);
            if (callback != null) callback();
        });
    }
}
