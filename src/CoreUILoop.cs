/*
 * Scrolls a long data list through a fixed pool of RowNum × ColumnNum cell RectTransforms inside a
 * ScrollRect, rebinding cells instead of creating one per item. Start builds the pool through
 * InitGrid, InitUILoop binds a list and fills the first cells, and a subclass must then call
 * BaseUpdate each frame, which runs the timed auto-scroll and then recycles rows. When the view
 * passes a row, that row of cells moves to the other end of the pool and is rebound, while the
 * TopCube and BottomCube layout spacers grow or shrink by one row so the content keeps its length.
 * SpeedinessStart and SpeedinessToBottom drive the auto-scroll; pointer and drag events cancel it
 * and hand control back to the ScrollRect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using XLua;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[Hotfix]
[ReflectionUse]
public abstract class CoreUILoop<T> : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// 一行多少个格子
    /// </summary>
    public int RowNum;

    /// <summary>
    /// 一列多少个格子
    /// </summary>
    public int ColumnNum;

    /// <summary>
    /// 滚动时间
    /// </summary>
    public float RollTime = 1F;

    /// <summary>
    /// 最低滚动速度
    /// </summary>
    public float MinSpeed = 5000F;

    /// <summary>
    /// 回到底部速度
    /// </summary>
    public float ToBottomSpeed = 100000F;

    /// <summary>
    /// 滚动方向
    /// </summary>
    private enum Direction
    {
        Horizontal,     //水平方向
		Vertical        //垂直方向
    }

    /// <summary>
    /// Chooses whether every size and position below is read from the vertical axis (height, y) or
    /// the horizontal one (width, x).
    /// </summary>
    [SerializeField]
    private Direction MyDirection = Direction.Vertical;

    /// <summary>
    /// 主节点宽度倍数
    /// </summary>
    public int WideColumnNum;

    /// <summary>
    /// 附加初始距离
    /// </summary>
    public float TopHeight;

    /// <summary>
    /// 执行脚本的滚动条
    /// </summary>
    [SerializeField]
    public ScrollRect ScrollRt;
    /// <summary>
    /// 滚动条内容的RectTransform
    /// </summary>
    [SerializeField]
    private RectTransform ContentRt;


    /// <summary>
    /// 上方撑大的格子
    /// </summary>
    [SerializeField]
    private LayoutElement TopCube;
    /// <summary>
    /// 下方撑大的格子
    /// </summary>
    [SerializeField]
    private LayoutElement BottomCube;

    /// <summary>
    /// 滚动目标层Content局部坐标
    /// </summary>
    protected float ContentRtAnchoredPos
    {
        get
        {
            // Vertical returns y as is; horizontal negates x, so in both directions a larger value
            // means the content has moved further toward its end (upward, or leftward).
            if (MyDirection == Direction.Vertical)
            {
                return ContentRt.anchoredPosition.y;
            }
            else
            {
                return -ContentRt.anchoredPosition.x;
            }
        }
        set
        {
            if (MyDirection == Direction.Vertical)
            {
                ContentRt.anchoredPosition = new Vector2(ContentRt.anchoredPosition.x, value);
            }
            else
            {
                ContentRt.anchoredPosition = new Vector2(-value, ContentRt.anchoredPosition.y);
            }
        }
    }

    /// <summary>
    /// 上方撑大的格子大小
    /// </summary>
    private float TopCubeSize
    {
        get
        {
            // The spacer takes the place of rows already recycled off the start; its preferred
            // size is what the layout reserves for them.
            return MyDirection == Direction.Vertical ? TopCube.preferredHeight : TopCube.preferredWidth;
        }
        set
        {
            if (MyDirection == Direction.Vertical)
            {
                TopCube.preferredHeight = value;
            }
            else
            {
                TopCube.preferredWidth = value;
            }
        }
    }

    /// <summary>
    /// 下方撑大的格子大小
    /// </summary>
    private float BottomCubeSize
    {
        get
        {
            return MyDirection == Direction.Vertical ? BottomCube.preferredHeight : BottomCube.preferredWidth;
        }
        set
        {
            if (MyDirection == Direction.Vertical)
            {
                BottomCube.preferredHeight = value;
            }
            else
            {
                BottomCube.preferredWidth = value;
            }
        }
    }

    /// <summary>
    /// 实际道具组
    /// </summary>
    private List<T> MyCellList;

    /// <summary>
    /// 实际格子组
    /// </summary>
    private List<RectTransform> ShowCellRt;

    /// <summary>
    /// 当前循环指针
    /// </summary>
    private int CellPointer;

    /// <summary>
    /// 是否开始循环
    /// </summary>
    private bool IsStartLoop;

    /// <summary>
    /// 是否正在加格子
    /// </summary>
    private bool IsAdd = true;

    /// <summary>
    /// 是否正在向上移动
    /// </summary>
    private bool IsSpeedinessUp;

    /// <summary>
    /// 是否正在向下移动
    /// </summary>
    private bool IsSpeedinessDown;

    /// <summary>
    /// 旧格子数量
    /// </summary>
    private int OldCellCount;

    /// <summary>
    /// 最大格子数量
    /// </summary>
    private int MaxCount;

    /// <summary>
    /// Last value passed to OnScroll; ShowCellLoop treats y at or below 0 as the end when finishing
    /// an open-ended scroll to the bottom. It starts at (1,1) so that test fails until OnScroll
    /// runs.
    /// </summary>
    private Vector2 ScrollV2 = Vector2.one;

    /// <summary>
    /// Units per second for the auto-scroll, set by SpeedinessStart or SpeedinessToBottom.
    /// </summary>
    private float RollSpeed;

    /// <summary>
    /// Target value of ContentRtAnchoredPos for the auto-scroll; float.MaxValue when scrolling to
    /// the bottom of a list longer than the pool.
    /// </summary>
    private float SpeedinessPos;

    /// <summary>
    /// Run once and then cleared by whichever path ends the auto-scroll.
    /// </summary>
    private Action speedCallback;

    /// <summary>
    /// When true, InitUILoop and CleanCell snap the content back to position 0.
    /// </summary>
    public bool UseSetRectTrans = true;

    // Use this for initialization
    private void Start()
    {
        // The pool is built once and reused by later InitUILoop calls, which read ShowCellRt, so
        // InitUILoop must not run before Start.
        if (ShowCellRt == null)
        {
            // E.g. RowNum 5 and ColumnNum 2 give a pool of 10 cells, whatever the data length.
            MaxCount = RowNum * ColumnNum;
            ShowCellRt = new List<RectTransform>();
            for (int i = 0; i < MaxCount; i++)
            {
                ShowCellRt.Add(InitGrid());
            }
        }
    }

    /// <summary>
    /// 初始化滚动层
    /// </summary>
    /// <param name="CellList">道具组</param>
    protected void InitUILoop(List<T> CellList)
    {
        if(UseSetRectTrans)
        {
            ContentRtAnchoredPos = 0F;
            // Inertia stays off until OnBeginDrag or OnEndDrag turns it back on.
            ScrollRt.inertia = false;
        }
        // Both spacers go to zero because binding restarts at item 0 with no rows recycled off
        // either end.
        TopCubeSize = 0;
        BottomCubeSize = 0;

        MyCellList = CellList;
        CellPointer = 0;

        MaxCount = RowNum * ColumnNum;

        // With fewer items than the pool, MaxCount shrinks to the item count: 10 cells and 6 items
        // leave 4 cells hidden.
        if (MaxCount > MyCellList.Count)
        {
            MaxCount = MyCellList.Count;
        }

        for (int i = 0; i < ShowCellRt.Count; i++)
        {
            if (i < MaxCount)
            {
                if (!ShowCellRt[i].gameObject.activeSelf)
                {
                    ShowCellRt[i].gameObject.SetActive(true);
                }
                // Moving each active cell to the end in pool order lays them out in data order.
                ShowCellRt[i].SetAsLastSibling();
                RefreshCellFunc(MyCellList[i], ShowCellRt[i]);
            }
            else
            {
                if (ShowCellRt[i].gameObject.activeSelf)
                {
                    ShowCellRt[i].gameObject.SetActive(false);
                }
            }
        }

        // With OldCellCount at 0, ShowCellLoop re-arms the AddCellFunc request as soon as the list
        // has any items.
        OldCellCount = 0;
        IsStartLoop = true;
    }

    /// <summary>
    /// 加速滚动
    /// </summary>
    /// <param name="StopPos">结束坐标</param>
    public void SpeedinessStart(float StopPos, Action callback = null)
    {
        speedCallback = callback;
        ScrollRt.inertia = false;
        SpeedinessPos = StopPos;
        if (ContentRtAnchoredPos > StopPos)
        {
            // Speed is distance over RollTime but never below MinSpeed: with RollTime 1, a
            // 3000-unit gap runs at 5000 (MinSpeed) and a 12000-unit gap at 12000. The upward
            // branch uses the same rule.
            RollSpeed = ((ContentRtAnchoredPos - StopPos) / RollTime) < MinSpeed ? MinSpeed : ((ContentRtAnchoredPos - StopPos) / RollTime);
            IsSpeedinessDown = true;
        }
        else if (ContentRtAnchoredPos < StopPos)
        {
            RollSpeed = ((StopPos - ContentRtAnchoredPos) / RollTime) < MinSpeed ? MinSpeed : ((StopPos - ContentRtAnchoredPos) / RollTime);
            IsSpeedinessUp = true;
        }
    }

    /// <summary>
    /// 快速移动到底部
    /// </summary>
    public void SpeedinessToBottom()
    {
        float height;
        // When the whole list fits in the pool the content holds every cell, so its preferred size
        // minus this object's rect size is taken as the bottom position; nothing scrolls if that
        // is not positive.
        if (RowNum * ColumnNum >= MyCellList.Count)
        {
            if (MyDirection == Direction.Vertical)
            {
                height = (base.transform as RectTransform).rect.height;
            }
            else
            {
                height = (base.transform as RectTransform).rect.width;
            }
            float allHeight = GetPreferredSize(ContentRt);


            if (allHeight - height > 0F)
            {
                SpeedinessStart(allHeight - height);
            }
        }
        else
        {
            // A longer list has no known end position, so the target is float.MaxValue and
            // ShowCellLoop ends the scroll once the pool reaches the last items and ScrollV2.y is
            // at or below 0.
            ScrollRt.inertia = false;
            SpeedinessPos = float.MaxValue;
            RollSpeed = ToBottomSpeed;
            IsSpeedinessUp = true;
        }
    }

    /// <summary>
    /// 停止加速滚动
    /// </summary>
    public void SpeedinessStop()
    {
        // Any pending callback is fired and cleared, so a scroll cancelled by a touch still
        // reports completion.
        IsSpeedinessUp = false;
        IsSpeedinessDown = false;
        if (speedCallback != null)
        {
            speedCallback();
            speedCallback = null;
        }
    }

    /// <summary>
    /// 滚动方向
    /// </summary>
    public void OnScroll(Vector2 v2)
    {
        // Only stores the value; it is read during the next BaseUpdate.
        ScrollV2 = v2;
    }

    /// <summary>
    /// 清除数据
    /// </summary>
    public void CleanCell()
    {
        // Stops auto-scroll without firing speedCallback; with IsStartLoop false, BaseUpdate does
        // nothing until InitUILoop runs again.
        IsSpeedinessUp = false;
        IsSpeedinessDown = false;
        IsStartLoop = false;
        if (UseSetRectTrans)
        {
            ContentRtAnchoredPos = 0F;
        }
        TopCubeSize = 0;
        BottomCubeSize = 0;
    }

    /// <summary>
    /// 循环调用
    /// </summary>
    protected void BaseUpdate()
    {
        if (!IsStartLoop)
        {
            return;
        }
        // Auto-scroll moves the content first so the recycling pass sees this frame's position.
        SpeedinessLoop();
        ShowCellLoop();
    }

    /// <summary>
    /// 视野循环
    /// </summary>
    private void ShowCellLoop()
    {
        // Growth of the list past the count recorded at the last AddCellFunc call re-arms that
        // call.
        if (MyCellList.Count > OldCellCount)
        {
            if (!IsAdd)
            {
                IsAdd = true;
            }
        }
        
        // Advances while the content is past the first row by more than half the next row: with
        // 100-unit rows, TopCubeSize 0 and TopHeight 0 this triggers above 150, and after one
        // advance TopCubeSize is 100, so the next triggers above 250. The count test keeps index
        // ColumnNum in range.
        while (ShowCellRt.Count > 2 * ColumnNum && ContentRtAnchoredPos - TopCubeSize - TopHeight > GetPreferredSize(ShowCellRt[0]) + GetPreferredSize(ShowCellRt[ColumnNum]) / 2F)
        {
            // Advances only while items remain beyond the window: with a pool of 10, ColumnNum 2
            // and 30 items, CellPointer stops at 20, showing items 20 to 29.
            if (CellPointer + MaxCount < MyCellList.Count)
            {
                CellPointer += ColumnNum;
                ShowCellLoop(true);
               
                // Rebinds the row just moved to the end with the next ColumnNum items and hides
                // cells past the list end; ascending order with SetAsLastSibling keeps them in
                // data order.
                for (int i = MaxCount - ColumnNum; i < MaxCount; i++)
                {
                    if (CellPointer + i < MyCellList.Count)
                    {
                        if (!ShowCellRt[i].gameObject.activeSelf)
                        {
                            ShowCellRt[i].gameObject.SetActive(true);
                        }
                        RefreshCellFunc(MyCellList[CellPointer + i], ShowCellRt[i]);
                        ShowCellRt[i].SetAsLastSibling();
                        //强制更新子对象布局，保证宽度计算准确
                        LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[i]);
                    }
                    else
                    {
                        if (ShowCellRt[i].gameObject.activeSelf)
                        {
                            ShowCellRt[i].gameObject.SetActive(false);
                        }
                    }
                }
                // The new last row now shows real items, so the bottom spacer gives up one row's
                // size, clamped at 0.
                BottomCubeSize = BottomCubeSize - GetPreferredSize(ShowCellRt[MaxCount - ColumnNum]) > 0F ? BottomCubeSize - GetPreferredSize(ShowCellRt[MaxCount - ColumnNum]) : 0F;
            }
            else
            {
                // At the end of the data, AddCellFunc is asked once for more items; IsAdd blocks
                // repeats until the list grows.
                if (IsAdd)
                {
                    IsAdd = false;
                    OldCellCount = MyCellList.Count;
                    AddCellFunc(MyCellList);
                }
                if (IsSpeedinessUp)
                {
                    // An open-ended scroll to the bottom ends here once the last value given to
                    // OnScroll has y at or below 0.
                    if (ScrollV2.y <= 0F)
                    {
                        IsSpeedinessUp = false;
                        if (speedCallback != null)
                        {
                            speedCallback();
                            speedCallback = null;
                        }
                    }
                }
                break;
            }

        }

        // Steps back while the content is less than half the first row past the top spacer: with
        // 100-unit rows and TopCubeSize 100 this triggers below 150, leaving a band before the
        // forward test at 250 so rows do not swap back and forth each frame.
        while (ShowCellRt.Count > 0 && ContentRtAnchoredPos - TopCubeSize - TopHeight < GetPreferredSize(ShowCellRt[0]) / 2F)
        {			
			if (CellPointer > 0)
            {
                CellPointer -= ColumnNum;
                ShowCellLoop(false);
                // Counting down with SetAsFirstSibling leaves index 0 first, so the restored row
                // is in data order.
                for (int i = ColumnNum - 1; i >= 0; i = i - 1)
                {
                    if (!ShowCellRt[i].gameObject.activeSelf)
                    {
                        ShowCellRt[i].gameObject.SetActive(true);
                    }
                    RefreshCellFunc(MyCellList[CellPointer + i], ShowCellRt[i]);
                    ShowCellRt[i].SetAsFirstSibling();

                    //强制更新子对象布局，保证宽度计算准确
                    LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[i]);
                }
                // The restored first row takes the place of one row of top spacer, clamped at 0.
                TopCubeSize = TopCubeSize - GetPreferredSize(ShowCellRt[0]) > 0F ? TopCubeSize - GetPreferredSize(ShowCellRt[0]) : 0F;
            }
            else
            {
                // At item 0, a downward auto-scroll ends here once the content is at or before
                // position 0.
                if (ContentRtAnchoredPos <= 0F)
                {
                    IsSpeedinessDown = false;
                    if (speedCallback != null)
                    {
                        speedCallback();
                        speedCallback = null;
                    }
                }
                break;
            }  
			
        }
    }

    /// <summary>
    /// 上移或下移格子
    /// </summary>
    private void ShowCellLoop(bool IsUp)
    {
        // Rotates the pool by one row of ColumnNum cells without rebinding; the caller rebinds the
        // moved row. Up moves the first row to the end and adds its size to the top spacer; down
        // moves the last row to the front and adds its size to the bottom spacer. Only the first
        // MaxCount entries take part.
        if (IsUp)
        {
            RectTransform[] TopRt = new RectTransform[ColumnNum];
            for (int i = 0; i < ColumnNum; i++)
            {
                TopRt[i] = ShowCellRt[i];
            }
            for (int i = 0; i <= MaxCount - ColumnNum - 1; i++)
            {
                ShowCellRt[i] = ShowCellRt[i + ColumnNum];
            }
            for (int i = 0; i < ColumnNum; i++)
            {
                ShowCellRt[MaxCount - ColumnNum + i] = TopRt[i];
            }
            TopCubeSize = TopCubeSize + GetPreferredSize(TopRt[0]);
        }
        else
        {
            RectTransform[] BottomRt = new RectTransform[ColumnNum];
            for (int i = 0; i < ColumnNum; i++)
            {
                BottomRt[i] = ShowCellRt[MaxCount - ColumnNum + i];
            }
            for (int i = MaxCount - 1; i >= ColumnNum; i = i - 1)
            {
                ShowCellRt[i] = ShowCellRt[i - ColumnNum];
            }
            for (int i = ColumnNum - 1; i >= 0; i = i - 1)
            {
                ShowCellRt[i] = BottomRt[i];
            }
            BottomCubeSize = BottomCubeSize + GetPreferredSize(BottomRt[0]);
        }
    }

    /// <summary>
    /// 获取高度
    /// </summary>
    /// <param name="RtArray">物体</param>
    /// <returns>高度</returns>
    private float GetPreferredSize(params RectTransform[] RtArray)
    {
        float Size = 0F;
        foreach (RectTransform Rt in RtArray)
        {
            // A vertical list sums preferred heights and a horizontal one preferred widths; with
            // no arguments the result is 0.
            Size += MyDirection == Direction.Vertical ? LayoutUtility.GetPreferredHeight(Rt) : LayoutUtility.GetPreferredWidth(Rt);
        }

        return Size;
    }

    /// <summary>
    /// 加速度
    /// </summary>
    private void SpeedinessLoop()
    {
        if (IsSpeedinessUp)
        {
            // Moves RollSpeed × deltaTime per frame, e.g. 5000 × 0.02 = 100 units, then clamps at
            // SpeedinessPos and fires the callback once it is passed.
            ContentRtAnchoredPos += RollSpeed * Time.deltaTime;
            if (ContentRtAnchoredPos > SpeedinessPos)
            {
                ContentRtAnchoredPos = SpeedinessPos;
                IsSpeedinessUp = false;
                if (speedCallback != null)
                {
                    speedCallback();
                    speedCallback = null;
                }
            }
        }
        else
        {
            if (IsSpeedinessDown)
            {
                ContentRtAnchoredPos -= RollSpeed * Time.deltaTime;
                if (ContentRtAnchoredPos < SpeedinessPos)
                {
                    ContentRtAnchoredPos = SpeedinessPos;
                    IsSpeedinessDown = false;
                    if (speedCallback != null)
                    {
                        speedCallback();
                        speedCallback = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// InitGrid builds one pool cell and is called RowNum × ColumnNum times in Start;
    /// RefreshCellFunc binds one item to a cell; AddCellFunc receives the list itself when the
    /// window reaches its end.
    /// </summary>
    protected abstract RectTransform InitGrid();

    protected abstract void RefreshCellFunc(T CellData, RectTransform rect);

    protected abstract RectTransform CreateCellFunc(T CellData, RectTransform ParentRt, RectTransform LowCellRt);

    protected abstract void CleanCellFunc(RectTransform ParentRt);

    protected abstract void AddCellFunc(List<T> CellList);

    /// <summary>
    /// 扩展接口用于传触发函数
    /// </summary>
    /// <param name="eventData"></param>
    public virtual void OnPointerDown(PointerEventData eventData)
    {
        // A touch cancels any auto-scroll and fires its pending callback.
        SpeedinessStop();
    }

    /// <summary>
    /// 拖拽开始
    /// </summary>
    /// <param name="eventData"></param>
    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        SpeedinessStop();
        // Restores the inertia that InitUILoop or an auto-scroll turned off, so the drag can
        // fling.
        if (!ScrollRt.inertia)
        {
            ScrollRt.inertia = true;
        }
    }

    /// <summary>
    /// 拖拽
    /// </summary>
    /// <param name="eventData"></param>
    public virtual void OnDrag(PointerEventData eventData)
    {

    }

    /// <summary>
    /// 拖拽结束
    /// </summary>
    /// <param name="eventData"></param>
    public virtual void OnEndDrag(PointerEventData eventData)
    {
        if (!ScrollRt.inertia)
        {
            ScrollRt.inertia = true;
        }
    }

}
