//=============================================================
//传入item的数据集信息（所以item都要含有该信息数据。如FurnitureMeta）
//传入item的uiRes
//可设置布局行数或列数
//横向或纵向
//=============================================================

using System.Collections.Generic;
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XLua;

/// <summary>
/// Shows a long data list in a scrolling UI while keeping only a fixed pool of cell RectTransforms,
/// which it rebinds to new data as the content scrolls. InitUILoop fills the pool with up to RowNum
/// * ColumnNum cells, and the subclass supplies CreateCellFunc, CleanCellFunc and AddCellFunc. The
/// subclass must call BaseUpdate every frame. Each frame, BaseUpdate first applies any automatic
/// scroll, then compares the scroll position with the last frame's value. When a boundary cell
/// comes into view, a whole row of ColumnNum cells moves from one end of the pool to the other.
/// TopCube and BottomCube spacers grow or shrink to stand in for the rows that are not shown. The
/// speediness methods scroll the content toward a target with ScrollRect inertia turned off; a
/// pointer press or drag start cancels that scroll, and the end of a drag turns inertia back on.
/// </summary>
[Hotfix]
[ReflectionUse]
public abstract class ShopUILoopPlus<T> : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Chooses the axis that ContentRtAnchoredPos, the spacer sizes and GetPreferredSize all read.
    /// </summary>
    private enum Direction
    {
        Horizontal,//横向
        Vertical//纵向
    }

    /// <summary>
    /// InitUILoop overwrites this with 4, so an inspector value has no effect once the list starts;
    /// the pool size is RowNum * ColumnNum.
    /// </summary>
    public int RowNum;//行数
    /// <summary>
    /// Each recycle step moves exactly this many cells and advances or rewinds CellPointer by the
    /// same amount.
    /// </summary>
    public int ColumnNum;//每行Item数量
    public int WideColumnNum;//宽Item数量
    public float TopHeight;//顶部高度

    /// <summary>
    /// SpeedinessStart divides the distance by this to get a speed, so a smaller value gives a
    /// faster automatic scroll.
    /// </summary>
    public float RollTime = 1;//自动归位时滚动时间
    public float MinSpeed = 5000;//滚动最小速度
    private float RollSpeed = 0;//滚动速度
    /// <summary>
    /// Used instead of a computed speed when the data list is longer than the pool and the target
    /// end is not known.
    /// </summary>
    public float ToBottomSpeed = 100000;//滚动到最底部速度
    /// <summary>
    /// Pooled cells in use, never more than the data count when InitUILoop sets it. AddLoop raises
    /// it and the last branch of RemoveInList lowers it.
    /// </summary>
    private int MaxCount;//记录当前区域内可显示的最大Cell数量

    [SerializeField]
    private UnityEngine.UI.ScrollRect ScrollRt;//滑动列表

    [SerializeField]
    private RectTransform ContentRt;//显示Cell的容器

    [SerializeField]
    private LayoutElement TopCube;//顶上立方体基础适配

    [SerializeField]
    private LayoutElement BottomCube;//底部立方体基础适配

    [SerializeField]
    private Direction MyDirection = Direction.Vertical;//滚动条方向
    
    /// <summary>
    /// Holds the caller's own list reference, so AddLoop and the remove methods change that same
    /// list.
    /// </summary>
    private List<T> MyCellList;//记录数据
    /// <summary>
    /// Kept in on-screen order; slot i normally shows MyCellList[CellPointer + i].
    /// </summary>
    private List<RectTransform> ShowCellRt;//记录实例化过的显示Cell列表
    /// <summary>
    /// Data index of the item in ShowCellRt[0].
    /// </summary>
    private int CellPointer;//起始Cell指针索引
    /// <summary>
    /// Lets AddCellFunc fire only once each time the end is reached; ShowCellLoop re-arms it when
    /// the list has grown past OldCellCount.
    /// </summary>
    private bool IsAdd = true;//增加Loop

    private bool IsStartLoop;//开始LoopUI
    private bool IsSpeedinessUp;//加速到上方
    private bool IsSpeedinessDown;//加速到下方
    /// <summary>
    /// Data count recorded when AddCellFunc was last called.
    /// </summary>
    private int OldCellCount;//旧列表Cell数量

    /// <summary>
    /// Target of the automatic scroll; SpeedinessLoop clamps to it and then clears the flag.
    /// </summary>
    private float SpeedinessPos;//速度移动停止位置
    /// <summary>
    /// Only its y is read, in updateDown, to end an open-ended scroll toward the bottom.
    /// </summary>
    private Vector2 ScrollV2 = Vector2.one;
    public bool UseSetRectTrans = true;

    private int SCROLLED_NUM = 5;

    /// <summary>
    /// Scroll distance along the active axis. Vertical uses y as is and horizontal negates x, so a
    /// larger value means further toward the end on both axes.
    /// </summary>
    protected float ContentRtAnchoredPos
    {
        get
        {
            return MyDirection == Direction.Vertical ? ContentRt.anchoredPosition.y : -ContentRt.anchoredPosition.x;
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
    /// Spacer before the first pooled cell that takes the place of rows recycled off the start.
    /// </summary>
    private float TopCubeSize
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

    /// <summary>
    /// Spacer after the last pooled cell that takes the place of rows not yet shown at the end.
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
    /// Falls back to a ScrollRect on the same GameObject when none was assigned.
    /// </summary>
    private void Start()
    {
        if (ScrollRt == null)
        {
            ScrollRt = this.gameObject.GetComponent<ScrollRect>();
        }
    }

    /// <summary>
    /// 重置当前列表
    /// </summary>
    /// <param name="CellList"></param>
    protected void InitUILoop(List<T> CellList)
    {
        // The content is moved back to the start only when UseSetRectTrans is set; otherwise the
        // current position is kept.
        if (UseSetRectTrans)
        {
            ContentRtAnchoredPos = 0;
        }

        TopCubeSize = 0f;
        BottomCubeSize = 0f;
        // With ColumnNum 3 and 20 items, MaxCount becomes 12; with 5 items, the clamp below makes
        // it 5.
        RowNum = 4;
        MyCellList = CellList;

        MaxCount = RowNum * ColumnNum;
        CellPointer = 0;



        if (MaxCount > MyCellList.Count)
        {
            MaxCount = MyCellList.Count;
        }

        ShowCellRt = new List<RectTransform>();
        // Publishes the pool size through a static field on NewArrivalsView.
        NewArrivalsView.initTotalNum = MaxCount;
        //实例化预设体，放进ShowCellRt列表里
        for (int i = 0; i < MaxCount; i++)
        {
            // The first MaxCount items get newly created cells, since no LowCellRt is passed to
            // reuse.
            ShowCellRt.Add(CreateCellFunc(MyCellList[i], ContentRt));
        }

        OldCellCount = 0;
        IsStartLoop = true;
        // With an empty list the loop is still marked as started, but the edge markers are not
        // read.
        if (ShowCellRt.Count == 0)
        {
            return;
        }
        // Reads the world y of children named "t" and "b" found three parents above the first
        // cell.
        topChangePos = ShowCellRt[0].transform.parent.parent.parent.Find("t").transform.position.y;
        bottomChangePos = ShowCellRt[0].transform.parent.parent.parent.Find("b").transform.position.y;
        // The static show positions lie 300 units above the top marker and 300 below the bottom
        // one, truncated to int.
        topImgShowPos = (int)topChangePos + 300;
        bottomImgShowPos = (int)bottomChangePos - 300;
    }

    /// <summary>
    /// 是否全部加载完成
    /// </summary>
    /// <returns></returns>
    protected bool IsLoadEnd(int sum)
    {
        // True once the given count reaches the number of pooled cells.
        if (sum >= MaxCount)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true when the list has fewer than five entries or fewer than five of them report
    /// IsFurnitureShelf.
    /// </summary>
    private bool checkShowCount(List<FurnitureMeta> list)
    {
        if (list.Count < 5)
        {
            return true;
        }

        var shelfNum = 0;
        foreach (var item in list)
        {
            if (item.IsFurnitureShelf())
            {
                shelfNum++;
            }
        }
        if (shelfNum < 5)
        {
            return true;
        }
        return false;
    }


    /// <summary>
    /// 于List后方增加Cell，并且原就有List，则会往后添加
    /// </summary>
    /// <param name="Data"></param>
    protected List<T> AddLoop(T Data)
    {
        // The first add builds a one-item list and runs the full InitUILoop.
        if (MyCellList == null)
        {
            List<T> CellList = new List<T>();
            CellList.Add(Data);
            InitUILoop(CellList);
            return MyCellList;
        }

        MyCellList.Add(Data);
        // A cell is filled only while the window is not yet full, reusing a hidden one when present;
        // after that, new items are shown only through recycling.
        if (RowNum * ColumnNum > MaxCount)
        {
            // A slot past MaxCount holds a cell that RemoveInList hid, so that cell is rebound and
            // shown again instead of a new one being made.
            if (ShowCellRt.Count > MaxCount)
            {
                ShowCellRt[MaxCount] = CreateCellFunc(Data, ContentRt, ShowCellRt[MaxCount]);
                ShowCellRt[MaxCount].gameObject.SetActive(true);
            }
            else
            {
                ShowCellRt.Add(CreateCellFunc(Data, ContentRt));
            }
            MaxCount++;
        }

        return MyCellList;
    }

    /// <summary>
    /// 加速移动，如没必要不调用，除加速移动需要调用SpeedinessStop
    /// </summary>
    /// <param name="StopPos"></param>
    public void SpeedinessStart(float StopPos)
    {

        // Inertia is turned off so the ScrollRect does not add its own movement; OnEndDrag turns
        // it back on.
        ScrollRt.inertia = false;
        SpeedinessPos = StopPos;
        // Speed is distance / RollTime, but at least MinSpeed. At 300 with a target of 0 and
        // RollTime 1, 300 is raised to 5000. An equal position sets neither flag.
        if (ContentRtAnchoredPos > StopPos)
        {
            RollSpeed = (ContentRtAnchoredPos - StopPos) / RollTime < MinSpeed ? MinSpeed : (ContentRtAnchoredPos - StopPos) / RollTime;
            IsSpeedinessDown = true;
        }
        else
        {
            if (ContentRtAnchoredPos < StopPos)
            {
                RollSpeed = (StopPos - ContentRtAnchoredPos) / RollTime < MinSpeed ? MinSpeed : (StopPos - ContentRtAnchoredPos) / RollTime;
                IsSpeedinessUp = true;
            }
        }
    }

    public void SpeedinessToBottom()
    {
        // When the whole list fits in the pool, the end is exact: content size minus viewport
        // size, used only if positive.
        if (RowNum * ColumnNum >= MyCellList.Count)
        {
            float RectTransformHeight;
            if (MyDirection == Direction.Vertical)
            {
                RectTransformHeight = (base.transform as RectTransform).rect.height;
            }
            else
            {
                RectTransformHeight = (base.transform as RectTransform).rect.width;
            }
            float height = GetPreferredSize(new RectTransform[] { ContentRt });
            if (height - RectTransformHeight > 0)
            {
                SpeedinessStart(height - RectTransformHeight);
            }
        }
        else
        {
            // Otherwise the scroll runs toward the end with no fixed target; updateDown clears it
            // once no data remains and ScrollV2.y is at most 0.
            ScrollRt.inertia = false;
            SpeedinessPos = float.MaxValue;
            RollSpeed = ToBottomSpeed;
            IsSpeedinessUp = true;
        }
    }

    /// <summary>
    /// 停止指定方向加速移动
    /// </summary>
    public void SpeedinessStop()
    {
        IsSpeedinessUp = false;
        IsSpeedinessDown = false;
    }


    /// <summary>
    /// Stores the given vector for updateDown.
    /// </summary>
    public void OnScroll(Vector2 v2)
    {
        ScrollV2 = v2;
    }

    /// <summary>
    /// 删除显示和数据Cell
    /// </summary>
    /// <param name="ReCellRt"></param>
    /// <returns></returns>
    protected List<T> RemoveCell(RectTransform ReCellRt)
    {
        // Linear search over the active pool only; if nothing matches, the cell is outside the
        // pooled range.
        int Index = 0;
        for (; Index < MaxCount; Index++)
        {
            if (ReCellRt == ShowCellRt[Index])
            {
                break;
            }
        }
        if (Index == MaxCount)
        {
            return RemoveNoList(ReCellRt);
        }
        return RemoveInList(ReCellRt, Index);
    }

    /// <summary>
    /// 于List存在删除
    /// </summary>
    /// <param name="ReCellRt"></param>
    /// <param name="Index"></param>
    /// <returns></returns>
    private List<T> RemoveInList(RectTransform ReCellRt, int Index)
    {
        // Data remains after the pool: later cells move up one slot and the removed cell is reused
        // for the next item at the end. The bottom spacer gains the old cell's size and loses the
        // new one's.
        if (CellPointer + MaxCount < MyCellList.Count)
        {
            for (int i = Index; i < MaxCount - 1; i++)
            {
                ShowCellRt[i] = ShowCellRt[i + 1];
            }
            // The data index is CellPointer + Index, because slot Index showed that item.
            MyCellList.RemoveAt(CellPointer + Index);
            BottomCubeSize += GetPreferredSize(new RectTransform[] { ReCellRt });
            ShowCellRt[MaxCount - 1] = CreateCellFunc(MyCellList[CellPointer + MaxCount - 1], ContentRt, ReCellRt);
            ShowCellRt[MaxCount - 1].SetAsLastSibling();
            LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[MaxCount - 1]);
            BottomCubeSize -= GetPreferredSize(new RectTransform[] { ShowCellRt[MaxCount - 1] });
        }
        else
        {
            // Nothing after the pool but items before it: earlier cells move down, the removed
            // cell takes the item before CellPointer at the top, and CellPointer drops by one, not
            // by ColumnNum.
            if (CellPointer > 0)
            {
                for (int i = Index; i > 0; i--)
                {
                    ShowCellRt[i] = ShowCellRt[i - 1];
                }
                MyCellList.RemoveAt(CellPointer + Index);
                TopCubeSize += GetPreferredSize(new RectTransform[] { ReCellRt });
                ShowCellRt[0] = CreateCellFunc(MyCellList[CellPointer - 1], ContentRt, ReCellRt);
                ShowCellRt[0].SetAsFirstSibling();
                LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[0]);
                TopCubeSize -= GetPreferredSize(new RectTransform[] { ShowCellRt[0] });
                CellPointer--;
            }
            else
            {
                // The whole list is in the pool: the removed cell is parked hidden at slot
                // MaxCount - 1, and AddLoop can reuse it later.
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
        }

        return MyCellList;
    }

    /// <summary>
    /// 未于List存在删除
    /// </summary>
    /// <param name="ReCellRt"></param>
    /// <returns></returns>
    private List<T> RemoveNoList(RectTransform ReCellRt)
    {
        // Takes the removed cell's size from whichever spacer can absorb it, trying the top spacer
        // first.
        if (TopCubeSize >= GetPreferredSize(new RectTransform[] { ReCellRt }))
        {
            TopCubeSize -= GetPreferredSize(new RectTransform[] { ReCellRt });
        }
        else if (BottomCubeSize >= GetPreferredSize(new RectTransform[] { ReCellRt }))
        {
            BottomCubeSize -= GetPreferredSize(new RectTransform[] { ReCellRt });
        }
        // Looks up T as a component on the cell; when found, the first equal entry is removed from
        // the data.
        var data = ReCellRt.GetComponent<T>();
        if (data != null)
        {
            MyCellList.Remove(data);
        }
        return MyCellList;
    }

    /// <summary>
    /// 清理Cell
    /// </summary>
    public void CleanCell()
    {
        // The subclass clears the container and the loop stops. MyCellList and ShowCellRt stay as
        // they are, and InitUILoop is needed to start again.
        CleanCellFunc(ContentRt);
        IsStartLoop = false;
        if (UseSetRectTrans)
        {
            ContentRtAnchoredPos = 0;
        }
        TopCubeSize = 0;
        BottomCubeSize = 0;
    }

    protected void BaseUpdate()
    {
        // Does nothing until InitUILoop has run, or while the static NewArrivalsView.isClose is
        // set.
        if (!IsStartLoop || NewArrivalsView.isClose) { return; }

        // The automatic scroll runs first, so recycling sees this frame's position.
        SpeedinessLoop();
        ShowCellLoop();
    }
    private void ShowCellLoop()
    {
        // Re-arms AddCellFunc once the data list has grown since the last call.
        if (MyCellList.Count > OldCellCount && !IsAdd)
        {
            IsAdd = true;
        }
        // A stored position of exactly 0 counts as unset, so that frame only records the position.
        // Going from 100 to 140 gives direction 1, which calls updateDown.
        if (lastPos == 0)
        {
            lastPos = ContentRtAnchoredPos;
        }
        else
        {
            if (ContentRtAnchoredPos > lastPos)
            {
                scrollDirection = 1;
            }
            else if (ContentRtAnchoredPos < lastPos)
            {
                scrollDirection = -1;
            }
            else
            {
                scrollDirection = 0;
            }

            lastPos = ContentRtAnchoredPos;
        }
        if (scrollDirection == 1)
        {
            updateDown();
        }
        else if (scrollDirection == -1)
        {
            updateUp();
        }
    }
    /// <summary>
    /// Position from the previous frame and its sign of change: 1 toward the end, -1 toward the
    /// start, 0 still.
    /// </summary>
    float lastPos;
    int scrollDirection;
    private float topChangePos = 0f;
    private float bottomChangePos = 0f;
    /// <summary>
    /// Static, so every instance and every closed type of this generic shares one value.
    /// </summary>
    public static int topImgShowPos = 0;
    public static int bottomImgShowPos = 0;
    private void updateDown()
    {
        if (ShowCellRt.Count > 0)
        {
            // The last visible cell's screen y plus half its height is compared with minus half
            // the screen height (horizontally, its x minus half its width with half the screen
            // width); while that edge is inside the bound, one row of ColumnNum is
            // recycled to the bottom.
            var pos = ShowCellRt[MaxCount - 1].transform.position;
            if (MyDirection == Direction.Vertical
                ? pos.y + GetPreferredSize(new RectTransform[] { ShowCellRt[MaxCount - 1] }) / 2 > (-Screen.height / 2)
                : pos.x - GetPreferredSize(new RectTransform[] { ShowCellRt[MaxCount - 1] }) / 2 < (Screen.width / 2))
            {
                // Example: ColumnNum 3, MaxCount 12 and CellPointer 0 become CellPointer 3; the
                // top row rotates to slots 9 to 11, which then show items 12 to 14.
                if (CellPointer + MaxCount < MyCellList.Count)
                {
                    CellPointer = CellPointer + ColumnNum;
                    ShowCellLoop(true);
                    int CellOffset = 0;
                    for (int i = MaxCount - ColumnNum; i < MaxCount; i++)
                    {
                        if (CellPointer + i < MyCellList.Count)
                        {
                            ShowCellRt[i] = CreateCellFunc(MyCellList[CellOffset = (CellPointer + i)], ContentRt, ShowCellRt[i]);
                            ShowCellRt[i].SetAsLastSibling();
                            LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[i]);
                        }
                        else
                        {
                            // When the data runs out partway through the row, the GameObjects of
                            // the remaining slots are destroyed.
                            UnityEngine.Object.Destroy(ShowCellRt[i].gameObject);
                        }
                    }

                    // The recycled bottom row shrinks the bottom spacer once by the
                    // height of the first cell in that row, clamped at zero so the spacer
                    // never goes negative.
                    BottomCubeSize = (BottomCubeSize - GetPreferredSize(new RectTransform[] { ShowCellRt[MaxCount - ColumnNum] })) > 0 ? (BottomCubeSize - GetPreferredSize(new RectTransform[] { ShowCellRt[MaxCount - ColumnNum] })) : 0;
                }
                else
                {
                    // At the end of the data, the subclass is asked once for more items, for
                    // example so it can append them through AddLoop.
                    if (IsAdd)
                    {
                        IsAdd = false;
                        OldCellCount = MyCellList.Count;
                        AddCellFunc(MyCellList);
                    }
                    // This ends an open-ended scroll started by SpeedinessToBottom.
                    if (IsSpeedinessUp && ScrollV2.y <= 0)
                    {
                        IsSpeedinessUp = false;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Mirrors updateDown: once the first cell's far edge passes the top or left bound, a row from
    /// the end is rebound to the items before CellPointer.
    /// </summary>
    private void updateUp()
    {

        if (ShowCellRt.Count > 0)
        {
            var pos = ShowCellRt[0].transform.position;
            if (MyDirection == Direction.Vertical
                ? pos.y - GetPreferredSize(new RectTransform[] { ShowCellRt[0] }) / 2 < (Screen.height / 2)
                : pos.x + GetPreferredSize(new RectTransform[] { ShowCellRt[0] }) / 2 > (-Screen.width / 2))
            {
                if (CellPointer > 0)
                {
                    // A negative result means CellPointer was not a multiple of ColumnNum, which
                    // can follow the one-step decrement in RemoveInList. It is clamped to 0, and
                    // slots ColumnNum onward are rebound straight to the items at their own index.
                    CellPointer = CellPointer - ColumnNum;
                    ShowCellLoop(false);
                    if (CellPointer < 0)
                    {
                        CellPointer = 0;
                        for (int i = MaxCount - 1; i >= ColumnNum; i--)
                        {
                            ShowCellRt[i] = CreateCellFunc(MyCellList[i], ContentRt, ShowCellRt[i]);
                            LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[i]);
                        }
                    }
                    int CellOffset = 0;
                    // Goes backward with SetAsFirstSibling, so the row ends in ascending slot
                    // order at the front of the siblings.
                    for (int i = ColumnNum - 1; i >= 0; i--)
                    {
                        ShowCellRt[i] = CreateCellFunc(MyCellList[CellOffset = (CellPointer + i)], ContentRt, ShowCellRt[i]);
                        ShowCellRt[i].SetAsFirstSibling();
                        LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[i]);
                    }
                    // Shrinks the top spacer by the new first cell's size, clamped at zero.
                    TopCubeSize = (TopCubeSize - GetPreferredSize(new RectTransform[] { ShowCellRt[0] })) > 0 ? (TopCubeSize - GetPreferredSize(new RectTransform[] { ShowCellRt[0] })) : 0;
                }
                else
                {
                    // At the start of the list, a scroll toward the start ends once the position
                    // is at or below 0.
                    if (ContentRtAnchoredPos <= 0)
                    {
                        IsSpeedinessDown = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rotates the pool by one row in the list only; callers fix sibling order. Moving toward the
    /// end adds the first moved cell's size to the top spacer, and moving toward the start adds it
    /// to the bottom one.
    /// </summary>
    private void ShowCellLoop(bool IsUp)
    {
        if (IsUp)
        {
            var temCell = new RectTransform[ColumnNum];
            //取最上方的几个
            for (int i = 0; i < ColumnNum; i++)
            {
                temCell[i] = ShowCellRt[i];
            }
            //其余的相应往前移几个
            for (int i = 0; i <= MaxCount - ColumnNum - 1; i++)
            {
                ShowCellRt[i] = ShowCellRt[i + ColumnNum];
            }
            //最底部的几个换成原最上方的几个cell
            for (int i = 0; i < ColumnNum; i++)
            {
                ShowCellRt[MaxCount - ColumnNum + i] = temCell[i];
            }
            TopCubeSize += GetPreferredSize(new RectTransform[] { temCell[0] });
        }
        else
        {
            var temCell = new RectTransform[ColumnNum];
            //取最下方的几个
            for (int i = 0; i < ColumnNum; i++)
            {
                temCell[i] = ShowCellRt[MaxCount - ColumnNum + i];
            }
            //其余的顶部起始相应往下跳几个
            for (int i = MaxCount - 1; i >= ColumnNum; i--)
            {
                ShowCellRt[i] = ShowCellRt[i - ColumnNum];
            }
            //最上方的几个换成原最底部的几个cell
            for (int i = ColumnNum - 1; i >= 0; i--)
            {
                ShowCellRt[i] = temCell[i];
            }
            BottomCubeSize += GetPreferredSize(new RectTransform[] { temCell[0] });
        }
    }

    /// <summary>
    /// Adds up preferred height or width, depending on the direction, so one cell counts as one row
    /// of extent.
    /// </summary>
    private float GetPreferredSize(RectTransform[] RtArray)
    {
        float height = 0;
        foreach (var rt in RtArray)
        {
            height += MyDirection == Direction.Vertical ? LayoutUtility.GetPreferredHeight(rt) : LayoutUtility.GetPreferredWidth(rt);
        }
        return height;
    }

    /// <summary>
    /// Moves at RollSpeed per second, independent of frame rate; 5000 with a 0.02-second frame is
    /// 100 units. The scroll stops when it passes the target.
    /// </summary>
    private void SpeedinessLoop()
    {

        if (IsSpeedinessUp)
        {
            ContentRtAnchoredPos += RollSpeed * Time.deltaTime;
            if (ContentRtAnchoredPos > SpeedinessPos)
            {
                ContentRtAnchoredPos = SpeedinessPos;
                IsSpeedinessUp = false;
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
                }
            }
        }
    }

    /// <summary>
    /// 创建Cell的功能
    /// </summary>
    /// <param name="CellData">数据</param>
    /// <param name="ParentRt">需要放的节点</param>
    /// <param name="LowCellRt">需要移除的对象</param>
    /// <returns></returns>
    protected abstract RectTransform CreateCellFunc(T CellData, RectTransform ParentRt, RectTransform LowCellRt = null);

    /// <summary>
    /// 清理Cell的功能
    /// </summary>
    /// <param name="ParentRt"></param>
    protected abstract void CleanCellFunc(RectTransform ParentRt);

    /// <summary>
    /// 当滚动到最底部时触发,进行新一轮数据的增加
    /// </summary>
    /// <param name="CellList"></param>
    protected abstract void AddCellFunc(List<T> CellList);

    /// <summary>
    /// Any touch cancels an automatic scroll, so the user takes over right away.
    /// </summary>
    public virtual void OnPointerDown(PointerEventData eventData)
    {
        SpeedinessStop();
    }

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        SpeedinessStop();
    }

    public virtual void OnDrag(PointerEventData eventData)
    {

    }

    /// <summary>
    /// Turns back on the inertia that SpeedinessStart or SpeedinessToBottom turned off.
    /// </summary>
    public virtual void OnEndDrag(PointerEventData eventData)
    {
        if (ScrollRt.inertia == false)
        {
            ScrollRt.inertia = true;
        }
    }
}
