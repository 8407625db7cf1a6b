/*
 * Shows a long data list in a ScrollRect while keeping at most RowNum*ColumnNum cell objects
 * alive, reusing them as the view scrolls. Two spacer LayoutElements, TopCube and BottomCube, hold
 * the combined preferred length of rows that are off screen, so the content keeps its length while
 * cells are rebound. CellPointer is the data index bound to ShowCellRt[0]. The subclass supplies
 * cell creation, clearing and data loading, calls InitUILoop or AddLoop first, and then calls
 * BaseUpdate every frame. BaseUpdate applies any automatic scroll before recycling rows, so the
 * recycling sees the new position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XLua;

/// <summary>
/// Generic base that the XLua hotfix attributes mark for Lua-side patching and reflection.
/// </summary>
[XLua.Hotfix(XLua.HotfixFlag.Stateless), XLua.ReflectionUse]
public abstract class UILoopPass<T> : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    //Cell横竖个数
    public int RowNum;
    public int ColumnNum;
    /// <summary>
    /// Chooses which axis every size and position helper below reads and writes.
    /// </summary>
    private enum Direction{Horizontal, Vertical}
    public int WideColumnNum;//横着的Cell数
    /// <summary>
    /// Extra offset subtracted from the scroll position in both recycling thresholds in
    /// ShowCellLoop.
    /// </summary>
    public float TopHeight;//滚动距离顶部的高
    //回滚时间、最低滚动速度
    public float RollTime = 1;
    private float RollSpeed;
    /// <summary>
    /// Lower bound on RollSpeed in SpeedinessStart, so short distances do not crawl.
    /// </summary>
    public float MinSpeed = 5000;
    /// <summary>
    /// Fixed speed used by SpeedinessToBottom when the target is float.MaxValue.
    /// </summary>
    public float ToBottomSpeed = 100000;
    //最多显示cell数量
    private int MaxCount;

    [SerializeField]
    public ScrollRect ScrollRt;
    [SerializeField]
    public RectTransform ContentRt;

    [SerializeField]
    private LayoutElement TopCube;
    /// <summary>
    /// Scroll position along the active axis, with the horizontal value negated so that a larger
    /// number always means further into the list.
    /// </summary>
    protected float ContentRtAnchoredPos
    {
        get
        {
            if (MyDirection == Direction.Vertical)
                return ContentRt.anchoredPosition.y;
            return -ContentRt.anchoredPosition.x;
        }
        set
        {
            if (MyDirection == Direction.Vertical)
                ContentRt.anchoredPosition = new Vector2(ContentRt.anchoredPosition.x, value);
            else
                ContentRt.anchoredPosition = new Vector2(-value, ContentRt.anchoredPosition.y);
        }
    }
    /// <summary>
    /// Preferred length of the leading spacer along the active axis; it stands in for rows before
    /// CellPointer.
    /// </summary>
    public float TopCubeSize
    {
        get
        {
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

    [SerializeField]
    private LayoutElement BottomCube;
    /// <summary>
    /// Preferred length of the trailing spacer; it stands in for rows after the shown window.
    /// </summary>
    public float BottomCubeSize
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

    [SerializeField]
    private Direction MyDirection;
    //所有Cell
    private List<T> MyCellList;
    //正在显示Cell
    private List<RectTransform> ShowCellRt;
    /// <summary>
    /// Data index of the first shown cell; ShowCellRt[i] shows MyCellList[CellPointer + i].
    /// </summary>
    private int CellPointer;
    /// <summary>
    /// BaseUpdate does nothing until InitUILoop sets this, and CleanCell clears it again.
    /// </summary>
    public bool IsStartLoop = false;
    //是否增加Cell数据
    private bool IsAdd = true;
    //当前是否到底部回滚
    private bool IsSpeedinessUp = false;
    private bool IsSpeedinessDown = false;

    /// <summary>
    /// List count recorded when AddCellFunc was last called; a larger count re-arms IsAdd.
    /// </summary>
    private int OldCellCount = 0;
    /// <summary>
    /// Last direction passed to OnScroll; only y is read, to stop a fast scroll at the list end.
    /// </summary>
    Vector2 ScrollV2 = Vector2.one;
    private float SpeedinessPos;
    /// <summary>
    /// Lua区的方法
    /// </summary>
    /// <param name="CellData">Cell的数据结构</param>
    /// <param name="ParentRt">Cell的父容器</param>
    /// <param name="LowCellRt">Cell对象在没有显示前的数据缓存</param>
    /// <returns>待显示的Cell对象</returns>
    protected abstract RectTransform CreateCellFunc(T CellData, RectTransform ParentRt, RectTransform LowCellRt);
    /// <summary>
    /// Lua区方法-清空数据列表
    /// </summary>
    /// <param name="ParentRt"></param>
    protected abstract void CleanCellFunc(RectTransform ParentRt);
    /// <summary>
    /// 增加数据
    /// </summary>
    /// <param name="CellList"></param>
    protected abstract void AddCellFunc(List<T> CellList);
    //--调用方法end--

    void Start()
    {
        if (ScrollRt == null)
            ScrollRt = gameObject.GetComponent<ScrollRect>();
    }

    public bool UseSetRectTrans = true;
    //初始化，传进来一个Cell列表-只显示RowNum*ColumnNum个Cell，没有的时候返回null
    protected void InitUILoop(List<T> CellList)
    {
        // Resets the scroll position and both spacers, so a re-init starts from the top with no
        // stale filler.
        if (UseSetRectTrans) ContentRtAnchoredPos = 0;
        TopCubeSize = 0;
        BottomCubeSize = 0;

        MyCellList = CellList;
        // Window size is capped by the data count, e.g. RowNum 2, ColumnNum 5 and 7 items gives
        // MaxCount 7.
        MaxCount = RowNum * ColumnNum;
        CellPointer = 0;
        if (MaxCount > MyCellList.Count)
            MaxCount = MyCellList.Count;
        ShowCellRt = new List<RectTransform>();
        for (int i = 0; i < MaxCount; i++)
        {
            // A null LowCellRt tells CreateCellFunc there is no old cell object to reuse.
            ShowCellRt.Add(CreateCellFunc(MyCellList[i], ContentRt, null));
        }
        OldCellCount = 0;
        IsStartLoop = true;
    }
    //增加Cell-Lua调用
    protected List<T> AddLoop(T Data)
    {
        // The first add with no list initialises the loop with a one-item list.
        if (MyCellList == null)
        {
            List<T> _list = new List<T>();
            _list.Add(Data);
            InitUILoop(_list);
            return MyCellList;
        }
        MyCellList.Add(Data);
        // Grows the window only while it is not full; otherwise the new item stays off screen
        // until scrolling reaches it.
        if (RowNum * ColumnNum > MaxCount)
        {
            MaxCount ++;
            ShowCellRt.Insert(MaxCount - 1, CreateCellFunc(Data, ContentRt, null));
        }
        return MyCellList;
    }
    //滚动回指定位置
    public void SpeedinessStart(float StopPos)
    {
        ScrollRt.inertia = false;
        SpeedinessPos = StopPos;
        if (ContentRtAnchoredPos > StopPos)
        {
            // Speed is distance over RollTime, raised to MinSpeed if slower, e.g. from 3000 to
            // 1000 with RollTime 1 gives 2000, raised to 5000, so the move takes about 0.4 s.
            // Inertia is turned off so it does not fight the scripted motion.
            RollSpeed = (ContentRtAnchoredPos - StopPos) / RollTime < MinSpeed ? MinSpeed : (ContentRtAnchoredPos - StopPos) / RollTime;
            IsSpeedinessDown = true;
        }
        else if (ContentRtAnchoredPos < StopPos)
        {
            RollSpeed = (StopPos - ContentRtAnchoredPos) / RollTime < MinSpeed ? MinSpeed : (StopPos - ContentRtAnchoredPos) / RollTime;
            IsSpeedinessUp = true;
        }
    }
    //回到底部
    public void SpeedinessToBottom()
    {
        // When every item fits in the window, the content length minus the viewport length is an
        // exact end position.
        if (RowNum * ColumnNum >= MyCellList.Count)
        {
            float Height = MyDirection == Direction.Vertical ? ((RectTransform)transform).rect.height : ((RectTransform)transform).rect.width;
            float TotalHeight = GetPreferredSize(ContentRt);
            if (TotalHeight - Height > 0)
                SpeedinessStart(TotalHeight - Height);
        }
        else
        {
            // Otherwise the end is unknown, so the scroll runs at ToBottomSpeed toward
            // float.MaxValue. It ends in ShowCellLoop when the data runs out and ScrollV2.y is
            // zero or less, or on pointer input.
            ScrollRt.inertia = false;
            SpeedinessPos = float.MaxValue;
            RollSpeed = ToBottomSpeed;
            IsSpeedinessUp = true;
        }
    }
    //停止快速滚动
    public void SpeedinessStop()
    {
        IsSpeedinessUp = false;
        IsSpeedinessDown = false;
    }
    //记录 ScrollRect.inertia==true时，UI滚动的方向速度 x,y是横纵-1~1的小数
    public void OnScroll(Vector2 v2)
    {
        ScrollV2 = v2;
    }

    //REMOVE_START-------------REMOVE_START-------------REMOVE_START-------------
    //移除方法 - 会根据当前显示的下一个cell来自动补充
    protected List<T> RemoveCell(RectTransform ReCellRt)
    {
        // Searches only the first MaxCount entries, because a hidden cell left by RemoveInList can
        // sit past MaxCount.
        int i = 0;
        for (; i < MaxCount; i++)
        {
            if (ReCellRt == ShowCellRt[i])
            {
                break;
            }
        }
        if (i == MaxCount)
        {
            return RemoveNoList(ReCellRt);
        }
        else
            return RemoveInList(ReCellRt, i);
    }
    private List<T> RemoveInList(RectTransform ReCellRt, int Index)
    {
        // There is data after the window, so the next item is pulled in at the end. The removed
        // object is reused for it.
        if (CellPointer + MaxCount < MyCellList.Count)
        {
            for (int i = Index; i < MaxCount - 1; i++)
            {
                ShowCellRt[i] = ShowCellRt[i + 1];
            }
            MyCellList.RemoveAt(CellPointer + Index);
            // The spacer gains the removed cell and loses the new cell, so the total content
            // length stays as it was and the view does not jump.
            BottomCubeSize += GetPreferredSize(ReCellRt);
            // After RemoveAt, index CellPointer + MaxCount - 1 is the first item that was outside
            // the window.
            ShowCellRt[MaxCount - 1] = CreateCellFunc(MyCellList[CellPointer + MaxCount - 1], ContentRt, ReCellRt);
            ShowCellRt[MaxCount - 1].SetAsLastSibling();
            LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[MaxCount - 1]);
            BottomCubeSize -= GetPreferredSize(ShowCellRt[MaxCount - 1]);
        }
        else if (CellPointer > 0)
        {
            for (int i = Index; i > 0; i--)
            {
                ShowCellRt[i] = ShowCellRt[i - 1];
            }
            // This item sits at or after CellPointer, so CellPointer - 1 still points at the same
            // earlier item after the removal.
            MyCellList.RemoveAt(CellPointer + Index);
            TopCubeSize += GetPreferredSize(ReCellRt);
            ShowCellRt[0] = CreateCellFunc(MyCellList[CellPointer - 1], ContentRt, ReCellRt);
            ShowCellRt[0].SetAsFirstSibling();
            LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[0]);
            TopCubeSize -= GetPreferredSize(ShowCellRt[0]);
            CellPointer--;
        }
        else
        {
            for (int i = Index; i < MaxCount - 1; i++)
            {
                ShowCellRt[i] = ShowCellRt[i + 1];
            }
            MyCellList.RemoveAt(CellPointer + Index);
            ShowCellRt[MaxCount - 1] = ReCellRt;
            ShowCellRt[MaxCount - 1].SetAsLastSibling();
            ShowCellRt[MaxCount - 1].gameObject.SetActive(false);
            MaxCount--;
        }

        return MyCellList;
    }
    private List<T> RemoveNoList(RectTransform ReCellRt)
    {
        //确认Cell是席位于底部还是顶部
        if (TopCubeSize >= GetPreferredSize(ReCellRt))
        {
            TopCubeSize -= GetPreferredSize(ReCellRt);
        }
        else if (BottomCubeSize >= GetPreferredSize(ReCellRt))
        {
            BottomCubeSize -= GetPreferredSize(ReCellRt);
        }
        // The data entry is found through GetComponent<T> on the cell object and removed by
        // equality.
        T ReCell = ReCellRt.GetComponent<T>();
        if (ReCell != null)
        {
            MyCellList.Remove(ReCell);
        }
        return MyCellList;
    }
    //清空Cell
    public void CleanCell()
    {
        // CleanCellFunc does the actual clearing; this method only resets the scroll state and
        // spacers.
        CleanCellFunc(ContentRt);
        IsStartLoop = false;
        if (UseSetRectTrans) ContentRtAnchoredPos = 0;
        TopCubeSize = 0;
        BottomCubeSize = 0;
    }
    //REMOVE_END-------------REMOVE_END-------------REMOVE_END-------------

    //Update里面调用的方法
    protected void BaseUpdate()
    {
        if (!IsStartLoop) return;
        SpeedinessLoop();
        ShowCellLoop();
    }
    private void ShowCellLoop()
    {
        if (MyCellList.Count > OldCellCount && !IsAdd)
            IsAdd = true;

        // Forward recycling: runs while the view is more than two first-cell lengths past the top
        // spacer and TopHeight. For example, with cells of 100 it runs past 200, so one spare row
        // stays above the view.
        while (ShowCellRt.Count > 2 * RowNum && ContentRtAnchoredPos - TopCubeSize - TopHeight > GetPreferredSize(ShowCellRt[0]) * 2)
        {
            if (CellPointer + MaxCount < MyCellList.Count)
            {
                // Moves the first row of RowNum cells to the end; the rotation adds its length to
                // the top spacer.
                CellPointer += RowNum;
                ShowCellLoop(true);
                for (int i = MaxCount - RowNum; i < MaxCount; i++)
                {
                    // In a partial last row, cells with no data are destroyed.
                    if (CellPointer + i < MyCellList.Count)
                    {
                        ShowCellRt[i] = CreateCellFunc(MyCellList[CellPointer + i], ContentRt, ShowCellRt[i]);
                        ShowCellRt[i].SetAsLastSibling();
                        LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[i]);
                    }
                    else
                    {
                        Destroy(ShowCellRt[i].gameObject);
                    }
                }
                // The new last row's length comes out of the bottom spacer, clamped at 0.
                BottomCubeSize = BottomCubeSize - GetPreferredSize(ShowCellRt[MaxCount - RowNum]) > 0 ? BottomCubeSize - GetPreferredSize(ShowCellRt[MaxCount - RowNum]) : 0;
            }
            else
            {
                //底部增加Cell数据 - 直接向列表中增加数据
                if (IsAdd)
                {
                    IsAdd = false;
                    OldCellCount =  MyCellList.Count;
                    AddCellFunc(MyCellList);
                }
                //解决快速滚动的列表滚到底部由于反弹效果会导致一直回滚-判断如果下滑速度为0，停止滚动
                if (IsSpeedinessUp && ScrollV2.y <= 0)
                {
                    IsSpeedinessUp = false;
                }
                break;
            }
        }

        // Backward recycling: runs while less than one first-cell length of content is above the
        // view.
        while (ShowCellRt.Count > 0 && ContentRtAnchoredPos - TopCubeSize - TopHeight < GetPreferredSize(ShowCellRt[0]))
        {
            if (CellPointer > 0)
            {
                CellPointer -= RowNum;
                ShowCellLoop(false);
                // Stepping back by RowNum can go below 0 when the rows are not aligned to index 0,
                // e.g. after removals. The pointer is clamped, and the other rows are rebound to
                // items RowNum onward.
                if (CellPointer < 0)
                {
                    CellPointer = 0;
                    for (int i = MaxCount - 1; i >= RowNum; i--)
                    {
                        ShowCellRt[i] = CreateCellFunc(MyCellList[i], ContentRt, ShowCellRt[i]);
                        LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[i]);
                    }
                }
                for (int i = RowNum - 1; i >= 0; i--)
                {
                    ShowCellRt[i] = CreateCellFunc(MyCellList[CellPointer + i], ContentRt, ShowCellRt[i]);
                    ShowCellRt[i].SetAsFirstSibling();
                    LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[i]);
                }
                // The new first row's length comes out of the top spacer, clamped at 0.
                TopCubeSize = TopCubeSize - GetPreferredSize(ShowCellRt[0]) > 0 ? TopCubeSize - GetPreferredSize(ShowCellRt[0]) : 0;
            }
            else
            {
                //解决快速滚动的列表滚到顶部由于反弹效果会导致一直回滚-判断如果回拉拉力变为0，停止滚动
                if (ContentRtAnchoredPos <= 0)
                {
                    IsSpeedinessDown = false;
                }
                break;
            }
        }
    }
    //可以根据需求修改循环的排序
    private void ShowCellLoop(bool IsUp)
    {
        if (IsUp)
        {
            // Rotates the first RowNum entries to the end without rebinding them; the caller
            // rebinds them after CellPointer has moved.
            RectTransform[] TopMaxIndex = new RectTransform[RowNum];
            for (int i = 0; i < RowNum; i++)
            {
                TopMaxIndex[i] = ShowCellRt[i];
            }
            for (int i = 0; i <= MaxCount - RowNum - 1; i++)
            {
                ShowCellRt[i] = ShowCellRt[i + RowNum];
            }
            for (int i = 0; i < RowNum; i++)
            {
                ShowCellRt[MaxCount - RowNum + i] = TopMaxIndex[i];
            }
			// Only the first cell's length is added, so each row is taken to be as long as its
			// first cell.
			TopCubeSize += GetPreferredSize(TopMaxIndex[0]);
        }
        else
        {
            // Rotates the last RowNum entries to the front and moves the row's length into the
            // bottom spacer.
            RectTransform[] DownMinIndex = new RectTransform[RowNum];
            for (int i = 0; i < RowNum; i++)
            {
                DownMinIndex[i] = ShowCellRt[MaxCount - RowNum + i];
            }
            for (int i = MaxCount - 1; i >= RowNum; i--)
            {
                ShowCellRt[i] = ShowCellRt[i - RowNum];
            }
            for (int i = RowNum - 1; i >= 0; i--)
            {
                ShowCellRt[i] = DownMinIndex[i];
            }
            BottomCubeSize += GetPreferredSize(DownMinIndex[0]);
        }
    }

    //返回Cell对象的宽高尺寸
    private float GetPreferredSize(params RectTransform[] RtArray)
    {
        // Sums preferred heights for vertical lists or widths for horizontal ones; with no
        // arguments it returns 0.
        float PreferredSize = 0;
        foreach (RectTransform rt in RtArray)
        {
            PreferredSize += MyDirection == Direction.Vertical ? LayoutUtility.GetPreferredHeight(rt) : LayoutUtility.GetPreferredWidth(rt);
        }
        return PreferredSize;
    }
    //快速滚动
    private void SpeedinessLoop()
    {
        if (IsSpeedinessUp)
        {
            // Moves by RollSpeed * deltaTime each frame and snaps to SpeedinessPos once it is
            // passed, which ends the scroll.
            ContentRtAnchoredPos = ContentRtAnchoredPos + RollSpeed * Time.deltaTime;
            if (ContentRtAnchoredPos > SpeedinessPos)
            {
                ContentRtAnchoredPos = SpeedinessPos;
                IsSpeedinessUp = false;
            }
        }
        else if (IsSpeedinessDown)
        {
            ContentRtAnchoredPos = ContentRtAnchoredPos - RollSpeed * Time.deltaTime;
            if (ContentRtAnchoredPos < SpeedinessPos)
            {
                ContentRtAnchoredPos = SpeedinessPos;
                IsSpeedinessDown = false;
            }
        }
    }

    //----------ScrollRect.inertia = false 补充代码-开始
    public virtual void OnPointerDown(PointerEventData eventData)
    {
        // Any touch cancels an automatic scroll.
        SpeedinessStop();
    }
    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        SpeedinessStop();
        // Turns inertia back on after SpeedinessStart or SpeedinessToBottom turned it off, so
        // manual drags glide again.
        if (ScrollRt.inertia == false)
        {
            ScrollRt.inertia = true;
        }
    }
    public virtual void OnDrag(PointerEventData eventData)
    {
    }
    public virtual void OnEndDrag(PointerEventData eventData)
    {
        if (ScrollRt.inertia == false)
        {
            ScrollRt.inertia = true;
        }
    }
    //----------补充代码-结束
}
