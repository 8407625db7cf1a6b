/*
 * Keeps a scrolling list of possibly many data items while showing only a fixed window of RowNum ×
 * ColumnNum cell objects, which it reuses as the content scrolls. MyCellList holds every item,
 * ShowCellRt holds the live cells in order, and CellPointer is the data index of the first live
 * cell. Two spacer layout elements take up the size of the items scrolled off before and after the
 * window, so the scroll extent stays right. A subclass builds and reuses cells through
 * CreateCellFunc, calls InitUILoop (or AddLoop) first, and then calls BaseUpdate each frame, which
 * advances any programmatic fast scroll and then shifts the window by whole rows. Reaching the end
 * of the data asks the subclass for more through AddCellFunc, and pointer and drag events stop
 * fast scrolling and restore inertia.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XLua;

/// <summary>
/// 评论UI复制 复制Comment和UI_LoopComment物体，替换掉Comment上的IEnhancedScroller脚本
/// *绑定Content（LayoutGroup）组件
/// 初始化InitUILoop(List<T>)
/// SpeedinessStart速滚至某处
/// AddLoop添加一个评论，刷新UI
/// </summary>
[ReflectionUse]
[Hotfix(HotfixFlag.Stateless)]
public abstract class UILoopComment<T> : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Rows in the live window; RowNum × ColumnNum is the most cells ever built.
    /// </summary>
    public int RowNum;    //行数
    public int ColumnNum; //列数
    public int WideColumnNum;   //多少格宽的Columnnum
    /// <summary>
    /// Extra leading space ahead of the first cell, subtracted from the scroll offset in both
    /// window-shifting tests.
    /// </summary>
    public float TopHeight = 0;
    /// <summary>
    /// Units per second while fast scrolling, set by SpeedinessStart or SpeedinessToBottom.
    /// </summary>
    float RollSpeed = 0;
    public float RollTime = 1;//速度系数 单位时间内滚动长度 速度计算
    public float MinSpeed = 5000;//最低速度
    /// <summary>
    /// Fixed speed SpeedinessToBottom uses when the data does not all fit in the window.
    /// </summary>
    public float ToBottomSpeed = 100000;
    /// <summary>
    /// Number of live cells in the window, capped at the data count; RemoveInList can lower it, and
    /// AddLoop and AddShowCell raise it.
    /// </summary>
    int MaxCount = 0;//最大显示格数
    [SerializeField]
    private Direction MyDirection = Direction.Vertical;
    /// <summary>
    /// Gates AddCellFunc so it runs once per arrival at the end; ShowCellLoop sets it again only
    /// after MyCellList grows past OldCellCount.
    /// </summary>
    private bool IsAdd = true;
    /// <summary>
    /// Last value passed to OnScroll; its y reaching 0 or below is what ends an open-ended
    /// SpeedinessToBottom.
    /// </summary>
    private Vector2 ScrollV2 = Vector2.one;
    private bool UseSetRectTrans = true;
    [SerializeField]
    public ScrollRect ScrollRt;//Scroll
    [SerializeField]
    public RectTransform ContentRt;//Content
    [SerializeField]
    private LayoutElement TopCube;//顶部空白格
    [SerializeField]
    private LayoutElement BottomCube;//底部空白格
    List<T> MyCellList;//总列表
    List<RectTransform> ShowCellRt;//显示列表
    /// <summary>
    /// Live cell i shows MyCellList[CellPointer + i].
    /// </summary>
    int CellPointer = 0;//显示列表起始位置
    bool IsStartLoop = false;//是否循环
    bool IsSpeedinessUp = false;//速滚标示，速滚向上
    bool IsSpeedinessDown = false;//速滚标示，速滚向下
    int OldCellCount = 0;//老数据存在的格数
    float SpeedinessPos = 0;
    private Action callback;//速滚向上结束回调
    /// <summary>
    /// Scroll offset along the active axis; the horizontal x is negated so that a larger value
    /// means further into the list in both directions.
    /// </summary>
    protected float ContentRtAnchoredPos
    {
        get
        {
            if (MyDirection == Direction.Vertical)
                return ContentRt.anchoredPosition.y;
            else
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
    /// Size along the scroll axis of the leading spacer, standing in for the items scrolled off
    /// before the window.
    /// </summary>
    private float TopCubeSize
    {
        get { return MyDirection == Direction.Vertical ? TopCube.preferredHeight : TopCube.preferredWidth; }
        set
        {
            if (MyDirection == Direction.Vertical)
                TopCube.preferredHeight = value;
            else
                TopCube.preferredWidth = value;
        }
    }
    /// <summary>
    /// Size of the trailing spacer, standing in for the items after the window.
    /// </summary>
    private float BottomCubeSize
    {
        get { return MyDirection == Direction.Vertical ? BottomCube.preferredHeight : BottomCube.preferredWidth; }
        set
        {
            if (MyDirection == Direction.Vertical)
                BottomCube.preferredHeight = value;
            else
                BottomCube.preferredWidth = value;
        }
    }
    private enum Direction
    {
        Horizontal,
        Vertical
    }
    /// <summary>
    /// 创建一个格子
    /// </summary>
    /// <param name="CellData"></param>
    /// <param name="ParentRt"></param>
    /// <param name="LowCellRt">要销毁的RT</param>
    /// <returns></returns>
    protected abstract RectTransform CreateCellFunc(T CellData, RectTransform ParentRt, RectTransform LowCellRt);
    /// <summary>
    /// 回收所有格子
    /// </summary>
    /// <param name="ParentRt"></param>
    protected abstract void CleanCellFunc(RectTransform ParentRt);
    /// <summary>
    /// 每次到底部加载新的需要显示的格子
    /// </summary>
    /// <param name="CellList"></param>
    protected abstract void AddCellFunc(List<T> CellList);

    void Start()
    {
        // Falls back to a ScrollRect on this same object when none was assigned.
        if (ScrollRt == null)
        {
            ScrollRt = gameObject.GetComponent<ScrollRect>();
        }
    }

    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="CellList"></param>
    protected void InitUILoop(List<T> CellList)
    {
        // Resets the scroll offset and both spacers so the window starts at the first item.
        if (UseSetRectTrans)
            ContentRtAnchoredPos = 0;
        TopCubeSize = 0;
        BottomCubeSize = 0;
        // Keeps the caller's list by reference, so later AddLoop and RemoveCell calls change that
        // same list.
        MyCellList = CellList;
        MaxCount = RowNum * ColumnNum;
        CellPointer = 0;
        // Example: RowNum 4 and ColumnNum 2 give a window of 8; with 5 items, MaxCount becomes 5
        // and only 5 cells are built.
        if (MaxCount > MyCellList.Count)
        {
            MaxCount = MyCellList.Count;
        }
        ShowCellRt = new List<RectTransform>();
        //生成格子
        for (int i = 0; i < MaxCount; i++)
        {
            ShowCellRt.Add(CreateCellFunc(MyCellList[i], ContentRt, null));
        }
        OldCellCount = 0;
        IsStartLoop = true;
    }
    /// <summary>
    /// 添加新元素 并且刷新
    /// </summary>
    /// <param name="Data"></param>
    /// <returns></returns>
    protected List<T> AddLoop(T Data)
    {
        // With no list yet, starts one holding just this item and builds its cell through
        // InitUILoop.
        if (MyCellList == null)
        {
            var DataList = new List<T>() { Data };
            InitUILoop(DataList);
            return MyCellList;
        }
        MyCellList.Add(Data);
        // A cell is built only while the window has room; otherwise the item waits in MyCellList
        // until scrolling reaches it. Inserting at MaxCount - 1 puts it ahead of any cells
        // RemoveInList has parked past MaxCount.
        if (RowNum * ColumnNum > MaxCount)
        {
            MaxCount++;
            ShowCellRt.Insert(MaxCount - 1, CreateCellFunc(Data, ContentRt, null));
        }
        return MyCellList;
    }
    /// <summary>
    /// 速滚至某处
    /// </summary>
    /// <param name="StopPos"></param>
    public void SpeedinessStart(float StopPos, Action callback = null)
    {
        this.callback = callback;
        // Inertia stays off while fast scrolling; the drag handlers turn it back on.
        ScrollRt.inertia = false;
        SpeedinessPos = StopPos;
        // Picks the direction by comparing StopPos with the current offset; the speed is the
        // distance over RollTime, floored at MinSpeed. Example: offset 1000, StopPos 200 and
        // RollTime 1 give 800, which is below 5000, so RollSpeed is 5000 and it moves down about
        // 83 units per frame at 60 fps, arriving in about 10 frames. Equal positions start
        // nothing.
        if (ContentRtAnchoredPos > StopPos)
        {
            RollSpeed = (ContentRtAnchoredPos - StopPos) / RollTime < MinSpeed ? MinSpeed : (ContentRtAnchoredPos - StopPos) / RollTime;
            IsSpeedinessDown = true;
        }
        else if (ContentRtAnchoredPos < StopPos)
        {
            RollSpeed = (StopPos - ContentRtAnchoredPos) / RollTime < MinSpeed ? MinSpeed : (StopPos - ContentRtAnchoredPos) / RollTime;
            IsSpeedinessUp = true;
        }
    }
    /// <summary>
    /// 速滚至最低位置
    /// </summary>
    public void SpeedinessToBottom()
    {
        // When the window holds all items, the target is the content's preferred size minus this
        // object's own rect size along the axis, and nothing happens if the content already fits.
        if (RowNum * ColumnNum >= MyCellList.Count)
        {
            var h = MyDirection == Direction.Vertical ? (transform as RectTransform).rect.height : (transform as RectTransform).rect.width;
            var p = GetPreferredSize(ContentRt);
            if (p - h > 0)
            {
                SpeedinessStart(p - h);
            }

        }
        else
        {
            // Otherwise the target can't be reached, so the scroll runs at ToBottomSpeed until
            // ShowCellLoop finds no more data and ScrollV2.y is 0 or below.
            ScrollRt.inertia = false;
            SpeedinessPos = float.MaxValue;
            RollSpeed = ToBottomSpeed;
            IsSpeedinessUp = true;
        }
    }
    /// <summary>
    /// 速滚停止
    /// </summary>
    public void SpeedinessStop()
    {
        IsSpeedinessUp = false;
        IsSpeedinessDown = false;
    }
    public void OnScroll(Vector2 v2)
    {
        ScrollV2 = v2;
    }
    /// <summary>
    /// 刷新UI时删除格子 刷新UI
    /// </summary>
    /// <param name="ReCellRt"></param>
    protected List<T> RemoveCell(RectTransform ReCellRt)
    {
        // Searches only the first MaxCount live cells, so cells parked past MaxCount count as not
        // shown.
        var Index = 0;
        for (; Index < MaxCount; Index++)
        {
            if (ReCellRt == ShowCellRt[Index])
                break;
        }
        if (Index == MaxCount) return RemoveNoList(ReCellRt);
        return RemoveInList(ReCellRt, Index);
    }
    /// <summary>
    /// 刷新UI时移除显示List中的格子
    /// </summary>
    /// <param name="ReCellRt"></param>
    /// <param name="Index"></param>
    private List<T> RemoveInList(RectTransform ReCellRt, int Index)
    {
        //选择移除方式
        if (CellPointer + MaxCount < MyCellList.Count)
        {
            // First case, items exist after the window: later cells shift one slot back, the
            // removed cell is rebuilt with the item that then falls at the window's end, and the
            // trailing spacer changes by the size difference. Example: a removed 120-high cell
            // rebuilt at 80 high grows the bottom spacer by 40.
            for (int i = Index; i < MaxCount - 1; i++)
            {
                ShowCellRt[i] = ShowCellRt[i + 1];
            }
            MyCellList.RemoveAt(CellPointer + Index);
            BottomCubeSize += GetPreferredSize(ReCellRt);
            ShowCellRt[MaxCount - 1] = CreateCellFunc(MyCellList[CellPointer + MaxCount - 1], ContentRt, ReCellRt);
            ShowCellRt[MaxCount - 1].SetAsLastSibling();
            LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[MaxCount - 1]);
            BottomCubeSize -= GetPreferredSize(ShowCellRt[MaxCount - 1]);
        }
        else if (CellPointer > 0)
        {
            // Second case, no item after the window but some before it: earlier cells shift
            // forward, the removed cell is rebuilt with the item just before the window and moved
            // to the front, the leading spacer adjusts, and CellPointer steps back by one.
            for (int i = Index; i > 0; i--)
            {
                ShowCellRt[i] = ShowCellRt[i - 1];
            }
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
            // Third case, every item is shown: the removed cell is parked hidden after the others
            // and MaxCount drops, so it stays in ShowCellRt but outside the live window.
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
    /// <summary>
    /// 刷新UI时移除非显示List中的格子
    /// </summary>
    /// <param name="ReCellRt"></param>
    private List<T> RemoveNoList(RectTransform ReCellRt)
    {
        // The cell is outside the window, so its size is taken from whichever spacer is large
        // enough, the leading one first.
        if (TopCubeSize >= GetPreferredSize(ReCellRt))
        {
            TopCubeSize -= GetPreferredSize(ReCellRt);
        }
        else if (BottomCubeSize >= GetPreferredSize(ReCellRt))
        {
            BottomCubeSize -= GetPreferredSize(ReCellRt);
        }
        // The data item is looked up as a component of type T on the cell; nothing leaves
        // MyCellList if there is none.
        var ReCell = ReCellRt.GetComponent<T>();
        if (ReCell != null)
        {
            MyCellList.Remove(ReCell);
        }
        return MyCellList;
    }
    /// <summary>
    /// 回收循环器
    /// </summary>
    public void CleanCell()
    {
        // Leaves MyCellList and ShowCellRt as they are; a later AddLoop appends to the old list,
        // while InitUILoop replaces both.
        CleanCellFunc(ContentRt);
        IsStartLoop = false;
        if (UseSetRectTrans)
            ContentRtAnchoredPos = 0;
        TopCubeSize = 0;
        BottomCubeSize = 0;
    }
    protected void BaseUpdate()
    {
        // Does nothing until InitUILoop or ChangeStart(true) has run; the fast scroll moves first
        // so the window shift sees this frame's offset.
        if (!IsStartLoop) return;
        SpeedinessLoop();
        ShowCellLoop();
    }
    /// <summary>
    /// 循环器 增加减少显示列表中的格子
    /// </summary>
    private void ShowCellLoop()
    {
        // The data list grew since AddCellFunc last ran, so the next arrival at the end may ask
        // again.
        if (MyCellList.Count > OldCellCount && !IsAdd)
        {
            IsAdd = true;
        }
        //向下移除
        while (ShowCellRt.Count > (2 * ColumnNum) && ContentRtAnchoredPos - TopCubeSize - TopHeight > GetPreferredSize(ShowCellRt[0], ShowCellRt[ColumnNum], ShowCellRt[2 * ColumnNum]))
        {
            // Reached while more than two rows are live and the offset past the leading spacer and
            // TopHeight exceeds the summed sizes of the first cells of the first three rows.
            if (CellPointer + MaxCount < MyCellList.Count)
            {
                CellPointer = CellPointer + ColumnNum;
                // Rotates the first row to the end and adds its size to the leading spacer; those
                // cells are then refilled with the next row of data, and slots past the end of the
                // data are destroyed.
                ShowCellLoop(true);
                for (int i = MaxCount - ColumnNum; i < MaxCount; i++)
                {
                    if (CellPointer + i < MyCellList.Count)
                    {
                        ShowCellRt[i] = CreateCellFunc(MyCellList[CellPointer + i], ContentRt, ShowCellRt[i]);
                        ShowCellRt[i].SetAsLastSibling();
                        LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[i]);
                    }
                    else
                    {
                        UnityEngine.GameObject.Destroy(ShowCellRt[i].gameObject);
                    }
                }

                // The trailing spacer shrinks by the new last row's first cell, clamped at 0.
                BottomCubeSize = BottomCubeSize - GetPreferredSize(ShowCellRt[MaxCount - ColumnNum]) > 0 ? BottomCubeSize - GetPreferredSize(ShowCellRt[MaxCount - ColumnNum]) : 0;
            }
            else
            {
                // At the end of the data, AddCellFunc runs once, and the recorded count keeps
                // IsAdd off until the list grows.
                if (IsAdd)
                {
                    IsAdd = false;
                    OldCellCount = MyCellList.Count;
                    AddCellFunc(MyCellList);
                }

                // Ends an open-ended fast scroll toward the bottom once the scroll position
                // reports the end.
                if (IsSpeedinessUp && ScrollV2.y <= 0)
                {
                    IsSpeedinessUp = false;
                }
                break;
            }
        }
        //向上移除
        while (ShowCellRt.Count > 0 && ContentRtAnchoredPos - TopCubeSize - TopHeight < GetPreferredSize(ShowCellRt[0]))//显示部分不是第一个格子且格子离开屏幕
        {
            // Reached while less than one first-cell size of content lies scrolled off past the
            // leading spacer and TopHeight, so the row before the window is brought in.
            if (CellPointer > 0)
            {
                // A removal can leave CellPointer off row alignment; if it would go below zero it
                // is reset to zero and the other cells are refilled.
                CellPointer = CellPointer - ColumnNum;
                ShowCellLoop(false);
                if (CellPointer < 0)
                {
                    CellPointer = 0;
                    // After the reset to 0, the rows after the first are refilled straight from
                    // MyCellList[i], so live cell i again shows item i.
                    for (int i = MaxCount - 1; i >= ColumnNum; i--)
                    {
                        ShowCellRt[i] = CreateCellFunc(MyCellList[i], ContentRt, ShowCellRt[i]);
                        LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[i]);
                    }
                }
                // Fills the first row from back to front, moving each cell to the first sibling,
                // so cell 0 ends up first among them.
                for (int i = ColumnNum - 1; i >= 0; i--)
                {
                    ShowCellRt[i] = CreateCellFunc(MyCellList[CellPointer + i], ContentRt, ShowCellRt[i]);
                    ShowCellRt[i].SetAsFirstSibling();
                    LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[i]);
                }
                // The leading spacer shrinks by the new first cell's size, clamped at 0.
                TopCubeSize = TopCubeSize - GetPreferredSize(ShowCellRt[0]) > 0 ? TopCubeSize - GetPreferredSize(ShowCellRt[0]) : 0;
            }
            else
            {
                // At the first item, an offset of 0 or less ends a fast scroll toward the top.
                if (ContentRtAnchoredPos <= 0)
                {
                    IsSpeedinessDown = false;
                }
                break;
            }
        }
    }
    /// <summary>
    /// 指向显示数组，第一个和最后一个的格子交换位置
    /// </summary>
    /// <param name="IsUp"></param>
    private void ShowCellLoop(bool IsUp)
    {
        // True moves the first ColumnNum cells to the end of the window; false moves the last
        // ColumnNum cells to the front. Only the first moved cell's size is added to the spacer on
        // the side it left, as one row's size. Example: MaxCount 6 and ColumnNum 2 turn A B C D E
        // F into C D E F A B going up and E F A B C D going down.
        if (IsUp)
        {
            RectTransform[] tempRt = new RectTransform[ColumnNum];
            for (int i = 0; i < ColumnNum; i++)
            {
                tempRt[i] = ShowCellRt[i];
            }
            for (int i = 0; i <= MaxCount - ColumnNum - 1; i++)
            {
                ShowCellRt[i] = ShowCellRt[i + ColumnNum];
            }
            for (int i = 0; i < ColumnNum; i++)
            {
                ShowCellRt[MaxCount - ColumnNum + i] = tempRt[i];
            }
            TopCubeSize += GetPreferredSize(tempRt[0]);
        }
        else
        {
            RectTransform[] tempRt = new RectTransform[ColumnNum];
            for (int i = 0; i < ColumnNum; i++)
            {
                tempRt[i] = ShowCellRt[MaxCount - ColumnNum + i];
            }
            for (int i = MaxCount - 1; i >= ColumnNum; i--)
            {
                ShowCellRt[i] = ShowCellRt[i - ColumnNum];
            }
            for (int i = ColumnNum - 1; i >= 0; i--)
            {
                ShowCellRt[i] = tempRt[i];
            }
            BottomCubeSize += GetPreferredSize(tempRt[0]);
        }
    }
    /// <summary>
    /// 获取格子的高度和或宽度和
    /// </summary>
    /// <param name="RtArray"></param>
    /// <returns></returns>
    private float GetPreferredSize(params RectTransform[] RtArray)
    {
        // Adds up preferred heights, or widths in horizontal mode, as the layout system reports
        // them.
        float height = 0;
        foreach (var Rt in RtArray)
        {
            height += MyDirection == Direction.Vertical ? LayoutUtility.GetPreferredHeight(Rt) : LayoutUtility.GetPreferredWidth(Rt);
        }
        return height;
    }
    /// <summary>
    /// 速滚循环
    /// </summary>
    private void SpeedinessLoop()
    {
        if (IsSpeedinessUp)
        {
            // Moves by RollSpeed scaled with frame time and snaps to the target on overshoot; only
            // this increasing direction invokes the callback.
            ContentRtAnchoredPos += RollSpeed * Time.deltaTime;
            if (ContentRtAnchoredPos > SpeedinessPos)
            {
                ContentRtAnchoredPos = SpeedinessPos;
                IsSpeedinessUp = false;
                if (callback != null)
                    callback();
            }
        }
        else if (IsSpeedinessDown)
        {
            ContentRtAnchoredPos -= RollSpeed * Time.deltaTime;
            if (ContentRtAnchoredPos < SpeedinessPos)
            {
                ContentRtAnchoredPos = SpeedinessPos;
                IsSpeedinessDown = false;
            }
        }

    }

    public int FindLabelIndex(RectTransform rect)
    {
        int index = 0;
        // Gives -1 when the cell is not in ShowCellRt.
        index = ShowCellRt.FindIndex(x => { return x == rect; });
        return index;
    }

    /// <summary>
    /// Replaces the cell at index, or appends past the end, then sets MaxCount to the whole list
    /// count, parked cells included.
    /// </summary>
    public void AddShowCell(RectTransform rect, int index)
    {
        if (index >= ShowCellRt.Count)
        {
            ShowCellRt.Add(rect);
        }
        else
        {
            ShowCellRt.RemoveAt(index);
            ShowCellRt.Insert(index, rect);
        }
        this.MaxCount = ShowCellRt.Count;
    }
    public void ChangeStart(bool isStart)
    {
        IsStartLoop = isStart;
    }
    /// <summary>
    /// Swaps the data list without rebuilding any cell.
    /// </summary>
    public void ChangeMyCell(List<T> dataList)
    {
        MyCellList = dataList;
    }
    public List<RectTransform> GetShowCell()
    {
        return ShowCellRt;
    }
    public GameObject FindPosCell(int index)
    {
        // A negative index, such as -1 from FindLabelIndex, gives null.
        if (index >= 0)
        {
            return ShowCellRt[index].gameObject;
        }
        else
        {
            return null;
        }
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        // A touch cancels any fast scroll.
        SpeedinessStop();
    }

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        SpeedinessStop();
        // Restores the inertia that SpeedinessStart switched off.
        if (!ScrollRt.inertia)
            ScrollRt.inertia = true;
    }
    public virtual void OnDrag(PointerEventData eventData) { }
    public virtual void OnEndDrag(PointerEventData eventData)
    {
        if (!ScrollRt.inertia)
            ScrollRt.inertia = true;
    }

    /// <summary>
    /// Waits in real time, unaffected by Time.timeScale, then invokes callback.
    /// </summary>
    IEnumerator Wait(float second, Action callback)
    {
        yield return new WaitForSecondsRealtime(second);
        callback();
    }
}
