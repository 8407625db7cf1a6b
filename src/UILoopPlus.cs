/*
 * Keeps a scrolling list of any length on screen with a pool of at most RowNum × ColumnNum cell
 * objects inside ContentRt. Two LayoutElement spacers, TopCube before the cells and BottomCube
 * after them, have preferred sizes that stand in for rows that are not built. A subclass supplies
 * cell creation, cleanup and a request-more-data hook, calls InitUILoop with the data, and must
 * then call BaseUpdate every frame; BaseUpdate does nothing before InitUILoop or after CleanCell.
 * Each frame, SpeedinessLoop first moves the content toward a scripted target, then ShowCellLoop
 * recycles whole rows between the ends of the pool. Recycling shifts CellPointer (the data index
 * of ShowCellRt[0]) by ColumnNum and moves spacer size between TopCube and BottomCube. AddLoop and
 * RemoveCell edit the data list and the pool together, and the pointer and drag handlers hand
 * control back to the ScrollRect when the user touches the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XLua;

/// <summary>
/// UILoop版本 Plus
/// </summary>
[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public abstract class UILoopPlus<T> : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// 列表方向
    /// </summary>
    private enum Direction
    {
        //横向列表
        Horizontal,
        //竖向列表
        Vertical
    }
    /// <summary>
    /// 列表方向
    /// </summary>
    [SerializeField]
    private Direction MyDirection= Direction.Vertical;

    /// <summary>
    /// 行数
    /// </summary>
    public int RowNum;

    /// <summary>
    /// 列数
    /// </summary>
    public int ColumnNum;

    /// <summary>
    /// 宽展列
    /// </summary>
    public int WideColumnNum;

    /// <summary>
    /// 头部高度
    /// </summary>
    public float TopHeight;

    /// <summary>
    /// 弹簧回弹速度
    /// </summary>
    private float RollSpeed;

    /// <summary>
    /// 最大数量
    /// </summary>
    private int MaxCount;

    /// <summary>
    /// 滚动轴
    /// </summary>
    [SerializeField]
    public ScrollRect ScrollRt;

    /// <summary>
    /// 内容轴
    /// </summary>
    [SerializeField]
    public RectTransform ContentRt;

    /// <summary>
    /// 顶部布局元素
    /// </summary>
    [SerializeField]
    private LayoutElement TopCube;

    /// <summary>
    /// 底部布局元素
    /// </summary>
    [SerializeField]
    private LayoutElement BottomCube;

    /// <summary>
    /// 数据列表
    /// </summary>
    private List<T> MyCellList;

    /// <summary>
    /// 当前展示对象
    /// </summary>
    private List<RectTransform> ShowCellRt;

    /// <summary>
    /// 当前指向对象
    /// </summary>
    private int CellPointer;

    /// <summary>
    /// 是否开始循环
    /// </summary>
    private bool IsStartLoop;

    /// <summary>
    /// 是否滚动至头部
    /// </summary>
    private bool IsSpeedinessUp;

    /// <summary>
    /// 是否滚动至尾部
    /// </summary>
    private bool IsSpeedinessDown;

    /// <summary>
    /// 是否有添加方法
    /// </summary>
    private bool IsAdd = true;

    /// <summary>
    /// 原有正文数量
    /// </summary>
    private int OldCellCount;

    /// <summary>
    /// 滚动目标
    /// </summary>
    private float SpeedinessPos;

    /// <summary>
    /// 滚动方向
    /// </summary>
    private Vector2 ScrollV2 = Vector2.one;

    /// <summary>
    /// 是否重置内容位置
    /// </summary>
    public bool UseSetRectTrans = true;

    /// <summary>
    /// 产生单体函数
    /// </summary>
    /// <param name="CellData">数据值</param>
    /// <param name="ParentRt">父级对象</param>
    /// <param name="LowCellRt">同行低层</param>
    /// <returns></returns>
    protected abstract RectTransform CreateCellFunc(T CellData, RectTransform ParentRt, RectTransform LowCellRt);

    /// <summary>
    /// 清除短函数
    /// </summary>
    /// <param name="ParentRt">父级对象</param>
    protected abstract void CleanCellFunc(RectTransform ParentRt);

    /// <summary>
    /// 添加内容监听
    /// </summary>
    /// <param name="CellList">全部数据</param>
    protected abstract void AddCellFunc(List<T> CellList);

    /// <summary>
    /// 回弹速度
    /// </summary>
    public float RollTime = 1.0f;

    /// <summary>
    /// 回弹最低速度
    /// </summary>
    public float MinSpeed = 5000;

    /// <summary>
    /// 快速到底部速度
    /// </summary>
    public float ToBottomSpeed = 100000;

    /// <summary>
    /// 滚动偏移位置
    /// </summary>
    protected float ContentRtAnchoredPos
    {
        // Gives a single scroll offset that grows as the list moves forward in either direction:
        // vertical lists read y directly, and horizontal lists negate x because their content
        // moves left. For example, a horizontal content at anchoredPosition.x = -300 reads as 300.
        get
        {
            if (MyDirection == Direction.Vertical)
            {
                return ContentRt.anchoredPosition.y;
            }
            else
            {
                return -ContentRt.anchoredPosition.x;
            }
        }
        // Writes back only the axis of the current direction and leaves the other coordinate
        // unchanged. Horizontal lists are negated again, so setting 300 puts x at -300.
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
    /// 前寸内容布局大小
    /// </summary>
    private float TopCubeSize
    {
        // Preferred length of the leading spacer along the scroll axis; it stands in for the rows
        // scrolled past before the pool, so the pooled cells keep their place in the layout.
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

    /// <summary>
    /// 后十布局大小
    /// </summary>
    private float BottomCubeSize
    {
        // Preferred length of the trailing spacer along the scroll axis; ShowCellLoop and
        // RemoveInList add to it and subtract from it as rows move.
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
    /// 开始
    /// </summary>
    private void Start()
    {
        // Falls back to a ScrollRect on the same GameObject when none was assigned;
        // SpeedinessStart and the drag handlers use ScrollRt.
        if (ScrollRt == null)
        {
            ScrollRt = gameObject.GetComponent<ScrollRect>();
        }
    }

    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="CellList">全部数据</param>
    protected void InitUILoop(List<T> CellList)
    {
        // Resets the offset and both spacers before building, so a list that is set up again after
        // scrolling starts at its head with no leftover spacing; with UseSetRectTrans off, the
        // current offset is kept.
        if (UseSetRectTrans) ContentRtAnchoredPos = 0;
        TopCubeSize = 0;
        BottomCubeSize = 0;
        MyCellList = CellList;
        // The pool holds at most RowNum × ColumnNum cells and shrinks to the data count when there
        // is less data; 4 rows × 3 columns with 7 items builds 7 cells.
        MaxCount = RowNum * ColumnNum;
        CellPointer = 0;
        //如果可添加格数大于数据格数则添加格数为数据格数
        if (MaxCount > MyCellList.Count)
        {
            MaxCount = MyCellList.Count;
        }
        ShowCellRt = new List<RectTransform>();
        for (int i = 0; i < MaxCount; i++)
        {
            // Passes null as the object to reuse, so every pooled cell is built new; ShowCellRt[i]
            // then holds data index CellPointer + i.
            ShowCellRt.Add(CreateCellFunc(MyCellList[i], ContentRt, null));
        }
        // ShowCellLoop compares later data counts against OldCellCount when deciding whether
        // AddCellFunc may be called again.
        OldCellCount = 0;
        IsStartLoop = true;
    }

    /// <summary>
    /// 添加补充方法
    /// </summary>
    /// <param name="Data">数据</param>
    /// <returns></returns>
    protected List<T> AddLoop(T Data)
    {
        // With no list yet, the first item starts the loop through InitUILoop, which builds a pool
        // of one cell.
        if (MyCellList == null)
        {
            List<T> L1 = new List<T>();
            L1.Add(Data);
            InitUILoop(L1);
            return MyCellList;
        }
        else
        {
            MyCellList.Add(Data);
            // A cell is built for the new item only while the pool is below RowNum × ColumnNum.
            // Once the pool is full, the item stays as data until scrolling reaches it. Inserting
            // at MaxCount - 1 places the new cell right after the last active cell.
            if ((RowNum * ColumnNum) > MaxCount)
            {
                MaxCount++;
                ShowCellRt.Insert(MaxCount - 1, CreateCellFunc(Data, ContentRt, null));
            }
            return MyCellList;
        }
    }

    /// <summary>
    /// 滚动引导
    /// </summary>
    /// <param name="StopPos">停止位置</param>
    public void SpeedinessStart(float StopPos)
    {
        // Turns off ScrollRect inertia so leftover drag momentum does not fight the scripted
        // motion; OnBeginDrag and OnEndDrag turn it back on.
        ScrollRt.inertia = false;
        //设置目标位置
        SpeedinessPos = StopPos;
        //动态调整速度 
        if (ContentRtAnchoredPos > StopPos)
        {
            // Speed is the distance divided by RollTime, but never below MinSpeed, so short moves
            // still finish quickly. From 2000 to 500 with RollTime 1 gives 1500, which is raised
            // to 5000 and reaches the target in 0.3 s. When the offset already equals StopPos,
            // neither flag is set.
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
    /// 快速滚动至底部
    /// </summary>
    public void SpeedinessToBottom()
    {
        float TranspantHeight;
        // When all data fits in the pool, nothing is recycled, so the end is the content's
        // preferred length minus the viewport length; 1800 − 1000 gives a target of 800. Nothing
        // moves if the content is no longer than the viewport.
        if (RowNum * ColumnNum >= MyCellList.Count)
        {
            TranspantHeight = MyDirection == Direction.Vertical ? (transform as RectTransform).rect.height : (transform as RectTransform).rect.width;
            float HideHeight = GetPreferredSize(ContentRt);
            if ((HideHeight - TranspantHeight) > 0)
            {
                SpeedinessStart(HideHeight - TranspantHeight);
            }
            return;
        }
        // When rows are recycled, the real end is not known, so the target is float.MaxValue at
        // ToBottomSpeed. The motion stops in ShowCellLoop once no more data can be shown and
        // ScrollV2.y is not positive, or it stops on a touch.
        ScrollRt.inertia = false;
        SpeedinessPos = float.MaxValue;
        RollSpeed = ToBottomSpeed;
        IsSpeedinessUp = true;
    }

    /// <summary>
    /// 停止滚动
    /// </summary>
    public void SpeedinessStop()
    {
        // Clearing both flags makes SpeedinessLoop leave the position alone from the next frame
        // on; inertia stays as it was until a drag begins.
        IsSpeedinessUp = false;
        IsSpeedinessDown = false;
    }

    /// <summary>
    /// 滚动的操作方法
    /// </summary>
    /// <param name="v2">方向</param>
    public void OnScroll(Vector2 v2)
    {
        // Only the y component is read, in ShowCellLoop, to decide whether a run to the bottom may
        // end.
        ScrollV2 = v2;
    }

    /// <summary>
    /// 移除单个动态加载正文
    /// </summary>
    /// <param name="ReCellRt">被移除的正文脚本</param>
    /// <returns></returns>
    protected List<T> RemoveCell(RectTransform ReCellRt)
    {
        //查询要被移除的对象是否在已加载的列表里，
        int index = 0;
        // Searches only the first MaxCount entries, which are the active pooled cells; ending with
        // index equal to MaxCount means the object is not in the pool.
        for (index = 0; index < MaxCount; index++)
        {
            if (ReCellRt == ShowCellRt[index])
            {
                break;
            }
        }
        if (index == MaxCount)//不在已加载列表里
        {
            return RemoveNoList(ReCellRt);
        }
        else
        {
            return RemoveInList(ReCellRt, index);
        }
    }

    /// <summary>
    /// 已加载列表移除
    /// </summary>
    /// <param name="ReCellRt">被移除的正文脚本</param>
    /// <param name="Index">已加载列表里的index</param>
    /// <returns></returns>
    private List<T> RemoveInList(RectTransform ReCellRt, int Index)
    {
        //如果可向下加载，可行移动
        if ((CellPointer + MaxCount) < MyCellList.Count)
        {
            //已加载的数据比, 已加载行数对象向上移动 
            for (int i = Index; i < (MaxCount - 1); i++)
            {
                // First case, when data exists past the pool: the cells after the removed one
                // shift forward and the item at CellPointer + Index is removed. The freed object
                // is then reused for the next item at the tail. BottomCube first gains the removed
                // cell's size and then loses the new cell's size, so the content length changes
                // only by their difference.
                ShowCellRt[i] = ShowCellRt[i + 1];
            }
            //原数据移出正文
            MyCellList.RemoveAt(CellPointer + Index);


            //位置偏移
            BottomCubeSize += GetPreferredSize(ReCellRt);


            //补足到最后
            ShowCellRt[(MaxCount - 1)] = CreateCellFunc(MyCellList[CellPointer + MaxCount - 1], ContentRt, ReCellRt);
            // Making the reused cell the last sibling keeps it after the other cells in layout
            // order; the immediate rebuild makes its preferred size current before it is
            // subtracted from BottomCube.
            ShowCellRt[(MaxCount - 1)].SetAsLastSibling();
            LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[(MaxCount - 1)]);
            //位置偏移
            BottomCubeSize -= GetPreferredSize(ShowCellRt[MaxCount - 1]);



        }
        else if (CellPointer > 0)
        {
            //已加载的数据比, 已加载行数对象向下移动 
            for (int i = Index; i > 0; i--)
            {
                // Second case, when the pool reaches the end of the data but not its start: the
                // cells before the removed one shift back, and the freed object is refilled with
                // the item just before the pool, at CellPointer - 1.
                ShowCellRt[i] = ShowCellRt[i - 1];
            }
            //原数据移出正文
            MyCellList.RemoveAt(CellPointer + Index);

            //位置偏移
            TopCubeSize += GetPreferredSize(ReCellRt);

            //补到第一个
            ShowCellRt[0] = CreateCellFunc(MyCellList[CellPointer - 1], ContentRt, ReCellRt);
            // TopCube gives up the new first cell's size and CellPointer then drops by one. This
            // can leave CellPointer off a multiple of ColumnNum, which ShowCellLoop corrects once
            // it goes below zero.
            ShowCellRt[0].SetAsFirstSibling();
            LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[0]);

            //位置偏移
            TopCubeSize -= GetPreferredSize(ShowCellRt[0]);


            //指向位置下移
            CellPointer -= 1;
        }
        //不可补足行
        else
        {
            //已加载的数据比, 已加载行数对象向上移动 
            for (int i = Index; i < (MaxCount - 1); i++)
            {
                // Third case, when all remaining data is already in the pool: the cells after the
                // removed one shift forward, and the removed object is parked, inactive, just past
                // the active cells.
                ShowCellRt[i] = ShowCellRt[i + 1];
            }
            //原数据移出正文
            MyCellList.RemoveAt(CellPointer + Index);
            //不再展示的最后位置嵌入此次移除对象
            ShowCellRt[(MaxCount - 1)] = ReCellRt;
            //动态对象始终让他在最后，防止遮盖其他对象
            ShowCellRt[(MaxCount - 1)].SetAsLastSibling();

            //关闭被移除的对象
            ShowCellRt[(MaxCount - 1)].gameObject.SetActive(false);
            // The pool shrinks by one while ShowCellRt keeps the parked entry, so its Count can
            // exceed MaxCount; AddLoop inserts new cells before such entries.
            MaxCount -= 1;
        }
        return MyCellList;
    }

    /// <summary>
    /// 不在已加载列表里，无需动态加载补足
    /// </summary>
    /// <param name="ReCellRt">被移除的正文脚本</param>
    /// <returns></returns>
    private List<T> RemoveNoList(RectTransform ReCellRt)
    {
        //若被移除的对象位置在前部分补齐
        if (TopCubeSize >= GetPreferredSize(ReCellRt))
        {
            // The side of the pool is inferred from spacer sizes. If TopCube is at least as large
            // as the removed cell, TopCube shrinks; otherwise BottomCube shrinks if it can. If
            // neither spacer is large enough, neither changes.
            TopCubeSize -= GetPreferredSize(ReCellRt);
        }
        //若被移除的对象位置在后部分补齐
        else if (BottomCubeSize >= GetPreferredSize(ReCellRt))
        {
            BottomCubeSize -= GetPreferredSize(ReCellRt);
        }

        //如果是在原数据集合里就移除
        T ThisData = ReCellRt.GetComponent<T>();
        // The data item is looked up as a component of type T on the removed object and removed by
        // value; when no such component is found, the data list stays as it was.
        if (ThisData != null)
        {
            MyCellList.Remove(ThisData);
        }

        return MyCellList;
    }

    /// <summary>
    /// 清除方法
    /// </summary>
    public void CleanCell()
    {
        // The subclass's cleanup runs first, and clearing IsStartLoop then stops BaseUpdate until
        // InitUILoop runs again. MyCellList and ShowCellRt are left as they are.
        CleanCellFunc(ContentRt);
        IsStartLoop = false;
        if (UseSetRectTrans) ContentRtAnchoredPos = 0;
        TopCubeSize = 0;
        BottomCubeSize = 0;
    }

    /// <summary>
    /// 每帧调用方法
    /// </summary>
    protected void BaseUpdate()
    {
        // Moving the content first and recycling second lets this frame's scripted motion be
        // matched by new rows in the same frame.
        if (!IsStartLoop)
        {
            return;
        }
        SpeedinessLoop();
        ShowCellLoop();
    }

    /// <summary>
    /// 动态加载正文
    /// </summary>
    private void ShowCellLoop()
    {
        //数据有新增则允许再次请求添加
        if (MyCellList.Count > OldCellCount && !IsAdd)
        {
            // AddCellFunc is asked for more data once each time the data runs out; the request is
            // re-armed only after the list grows past the count recorded when the request was
            // made.
            IsAdd = true;
        }

        //循环增加新行
        while (ShowCellRt.Count > (2 * ColumnNum) && ContentRtAnchoredPos - TopCubeSize - TopHeight > GetPreferredSize(ShowCellRt[0], ShowCellRt[ColumnNum], ShowCellRt[2 * ColumnNum]))
        {
            //如果有数据可添加
            if ((CellPointer + MaxCount) < MyCellList.Count)
            {
                //正文数据前后差ColumnNum，时间添加
                CellPointer += ColumnNum;

                //已展示前面少数行数，并设置格子对象往下移动
                ShowCellLoop(true);




                //添加展示对象数据，在下次循环的时候0对象为新添加的，位置保存在之前数据
                for (int i = MaxCount - ColumnNum; i < MaxCount; i++)
                {
                    // Reached when the offset, less TopCube and TopHeight, exceeds the length of
                    // the first three rows (each measured on its first cell) and data remains past
                    // the pool; ShowCellLoop(true) has already rotated the first row to the tail.
                    // Slots past the data end are destroyed: with 10 items, 3 columns and a pool
                    // of 9, moving from pointer 0 to 3 fills slot 6 with item 9 and destroys slots
                    // 7 and 8.
                    if (CellPointer + i < MyCellList.Count)
                    {
                        // Passes the recycled object as the cell to reuse so the subclass can bind
                        // it to the new data; the rebuild makes its size readable at once.
                        ShowCellRt[i] = CreateCellFunc(MyCellList[CellPointer + i], ContentRt, ShowCellRt[i]);
                        ShowCellRt[i].SetAsLastSibling();
                        LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[i]);
                    }
                    //不足行数的补空
                    else
                    {
                        UnityEngine.Object.Destroy(ShowCellRt[i].gameObject);
                    }
                }
                // BottomCube shrinks by the new row's length, measured on its first cell, and is
                // clamped at zero.
                BottomCubeSize = (BottomCubeSize - GetPreferredSize(ShowCellRt[MaxCount - ColumnNum]) > 0) ? (BottomCubeSize - GetPreferredSize(ShowCellRt[MaxCount - ColumnNum])) : 0;
            }
            else//没有行可添加
            {
                // No data remains past the pool, so the subclass is asked once for more and the
                // loop stops for this frame.
                if(IsAdd)
                {
                    IsAdd = false;
                    OldCellCount = MyCellList.Count;
                    AddCellFunc(MyCellList);
                }
                // A run toward the bottom ends here, at the last available row, unless ScrollV2.y
                // is positive.
                if (IsSpeedinessUp && ScrollV2.y <= 0)
                {
                    IsSpeedinessUp = false;
                }
                break;
            }
        }

        //循环补齐新行
        while (ShowCellRt.Count > 0 && ContentRtAnchoredPos - TopCubeSize - TopHeight < GetPreferredSize(ShowCellRt[0]))
        {
            //如果有数据可添加
            if (CellPointer > 0)
            {
                //正文数据前后差ColumnNum，时间添加
                CellPointer -= ColumnNum;
                //已展示格子整体往后移，设置格子对象往下移动
                ShowCellLoop(false);
                // Reached when the offset, less TopCube and TopHeight, is shorter than the first
                // row and rows exist before the pool; ShowCellLoop(false) has already rotated the
                // last row to the front. A pointer below zero means it was not a row multiple: 2
                // with 3 columns gives -1. It is then clamped to 0, and every slot from ColumnNum
                // on is bound to data index i so the pool matches the data from its start.
                if (CellPointer < 0)
                {
                    CellPointer = 0;
                    for (int i = MaxCount - 1; i >= ColumnNum; i--)
                    {
                        ShowCellRt[i] = CreateCellFunc(MyCellList[i], ContentRt, ShowCellRt[i]);
                        LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[i]);
                    }
                }
                //添加展示对象数据，在下次循环的时候0对象为新添加的，位置保存在之前数据
                for (int i = (ColumnNum - 1); i >= 0; i--)
                {
                    // Slots are filled from the last column back, and each is made the first
                    // sibling, so the finished row ends up in column order at the front.
                    ShowCellRt[i] = CreateCellFunc(MyCellList[CellPointer + i], ContentRt, ShowCellRt[i]);
                    ShowCellRt[i].SetAsFirstSibling();
                    LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[i]);
                }
                // TopCube gives up the new first row's length, clamped at zero; together with the
                // growth of BottomCube in ShowCellLoop(false), this keeps the content length about
                // steady.
                TopCubeSize = (TopCubeSize - GetPreferredSize(ShowCellRt[0]) > 0) ? (TopCubeSize - GetPreferredSize(ShowCellRt[0])) : 0;
            }
            else
            {
                // At the first row, a run toward the head ends once the offset is at zero or
                // below.
                if (ContentRtAnchoredPos <= 0)
                {
                    IsSpeedinessDown = false;
                }

                break;
            }
        }


    }

    /// <summary>
    /// 已展示格子整体移动(一行)，设置格子对象移动
    /// </summary>
    /// <param name="IsUp">ture为向上移动,flase为向下移动</param>
    private void ShowCellLoop(bool IsUp)
    {
        //是往上移动
        if (IsUp)
        {
            //保存最初ColumnNum行数据
            RectTransform[] Cell = new RectTransform[ColumnNum];
            // Moves the pool forward by one row: the first ColumnNum entries are saved, the rest
            // shift down by ColumnNum, and the saved entries go to the tail to be refilled. With 3
            // columns and a pool of 9, slots 3–8 move to 0–5 and the old 0–2 become 6–8. TopCube
            // grows by the length of the departing row.
            for (int i = 0; i < ColumnNum; i++)
            {
                Cell[i] = ShowCellRt[i];
            }
            //往后挪数据
            for (int i = 0; i <= (MaxCount - ColumnNum - 1); i++)
            {
                ShowCellRt[i] = ShowCellRt[i + ColumnNum];
            }
            //原左上数据补上后面
            for (int i = 0; i < ColumnNum; i++)
            {
                ShowCellRt[MaxCount - ColumnNum + i] = Cell[i];
            }
            TopCubeSize += GetPreferredSize(Cell[0]);
        }
        else//是往下移动
        {
            //保存最后ColumnNum行数据
            RectTransform[] Cell = new RectTransform[ColumnNum];
            // Rotates the other way: the last row moves to the front to be refilled, and
            // BottomCube grows by its length so the space it filled is kept.
            for (int i = 0; i < ColumnNum; i++)
            {
                Cell[i] = ShowCellRt[MaxCount - ColumnNum + i];
            }
            //往前挪数据
            for (int i = (MaxCount - 1); i >= ColumnNum; i--)
            {
                ShowCellRt[i] = ShowCellRt[i - ColumnNum];
            }
            //原右下数据补上前面
            for (int i = (ColumnNum - 1); i >= 0; i--)
            {
                ShowCellRt[i] = Cell[i];
            }
            BottomCubeSize += GetPreferredSize(Cell[0]);
        }
    }

    /// <summary>
    /// 计算展示对象数组的尺寸
    /// </summary>
    /// <param name="RtArray">对象数组</param>
    /// <returns></returns>
    private float GetPreferredSize(params RectTransform[] RtArray)
    {
        // Sums preferred heights for vertical lists or preferred widths for horizontal ones; with
        // no arguments, the result is 0.
        float TotalSize = 0;
        foreach (RectTransform ThisRt in RtArray)
        {
            TotalSize += MyDirection == Direction.Vertical ? LayoutUtility.GetPreferredHeight(ThisRt) : LayoutUtility.GetPreferredWidth(ThisRt);
        }
        return TotalSize;
    }

    /// <summary>
    /// 快速跳转滚动
    /// </summary>
    private void SpeedinessLoop()
    {
        // Moves by RollSpeed × deltaTime each frame and clamps at SpeedinessPos; at 5000 per
        // second and 0.02 s per frame, the offset changes by 100 each frame. The upward flag is
        // checked first if both are set.
        if (IsSpeedinessUp)
        {
            ContentRtAnchoredPos += RollSpeed * Time.deltaTime;
            if (ContentRtAnchoredPos > SpeedinessPos)
            {
                ContentRtAnchoredPos = SpeedinessPos;
                IsSpeedinessUp = false;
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

    /// <summary>
    /// 选中操作
    /// </summary>
    /// <param name="eventData">事件</param>
    public virtual void OnPointerDown(PointerEventData eventData)
    {
        // A touch stops any scripted motion so the user takes over.
        SpeedinessStop();
    }

    /// <summary>
    /// 拖拽操作
    /// </summary>
    /// <param name="eventData"></param>
    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        SpeedinessStop();
        // Restores the inertia that SpeedinessStart and SpeedinessToBottom turn off, so the drag
        // ends with normal ScrollRect momentum.
        if (!ScrollRt.inertia)
        {
            ScrollRt.inertia = true;
        }
    }

    /// <summary>
    /// 拖拽操作
    /// </summary>
    /// <param name="eventData"></param>
    public virtual void OnDrag(PointerEventData eventData)
    {

    }

    /// <summary>
    /// 拖拽结束操作
    /// </summary>
    /// <param name="eventData"></param>
    public virtual void OnEndDrag(PointerEventData eventData)
    {
        // Inertia is restored again when the drag ends, in case a scripted scroll turned it off
        // during the drag.
        if (!ScrollRt.inertia)
        {
            ScrollRt.inertia = true;
        }
    }
}
