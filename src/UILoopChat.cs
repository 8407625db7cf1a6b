/*
 * Keeps a chat-style scroll list of items of type T, showing at most RowNum × ColumnNum cell views
 * at once and recycling them as the content scrolls. Two LayoutElement spacers stand in for the
 * items above and below the shown window. CellPointer marks which list item sits in the first
 * shown slot, and ShowCellLoop moves whole rows between the ends of ShowCellRt, shifting their
 * sizes between the spacers and asking the subclass to rebind cells through CreateCellFunc. A
 * subclass fills the list with InitUILoop, AddLoop or InsertLoop and drives it by calling
 * BaseUpdate, which first advances any automatic scroll started by SpeedinessStart or
 * SpeedinessToBottom. Touch and drag events cancel automatic scrolling and turn ScrollRect inertia
 * back on.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public abstract class UILoopChat<T> : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// RowNum times ColumnNum caps how many cell views exist, and each recycling step moves
    /// ColumnNum cells, which is one row.
    /// </summary>
    public int RowNum;
    public int ColumnNum;
    public int WideColumnNum;//加宽格子列数，不小于ColumnNum
    /// <summary>
    /// Subtracted from the scroll position before it is compared with row sizes, so rows start
    /// recycling only after scrolling past this extra length as well.
    /// </summary>
    public float TopHeight;
    //可见区域上方高度
    public float RollTime = 1;
    /// <summary>
    /// Lower bound for the speed SpeedinessStart computes, so short distances still scroll quickly.
    /// </summary>
    public float MinSpeed = 5000;
    public float ToBottomSpeed = 100000;
    //滚动速度
    private float RollSpeed;

    /// <summary>
    /// Number of ShowCellRt slots in use. It grows through AddLoop and InsertLoop up to RowNum ×
    /// ColumnNum and drops by one when a removal cannot pull in another item.
    /// </summary>
    private int MaxCount = 0;
    //最大同时显示数量
    [SerializeField] private Direction MyDirection = Direction.Vertical;
    [SerializeField] public ScrollRect ScrollRt;
    [SerializeField] public RectTransform ContentRt;

    /// <summary>
    /// The top spacer's size is the summed size of the rows recycled off the top, and the bottom
    /// spacer's is that of the hidden rows below, so the content keeps its full scroll length.
    /// </summary>
    [SerializeField] private LayoutElement TopCube;
    [SerializeField] private LayoutElement BottomCube;

    private enum Direction
    {
        Horizontal = 0,
        Vertical = 1,
    }

    private List<T> MyCellList;
    private List<RectTransform> ShowCellRt;

    /// <summary>
    /// Index in MyCellList of the item bound to ShowCellRt[0]; slot i shows item CellPointer + i.
    /// </summary>
    private int CellPointer;

    private bool IsStartLoop = false;
    private bool IsSpeedinessUp = false;
    private bool IsSpeedinessDown = false;

    /// <summary>
    /// Count recorded when AddCellFunc was last called. IsAdd only turns true again once the list
    /// has grown past this, so the callback fires once per growth.
    /// </summary>
    private int OldCellCount = 0;
    private bool IsAdd = true;
    //当前最低格子坐标
    private float SpeedinessPos = 0;

    /// <summary>
    /// Last value passed to OnScroll; only its y is read, to end a to-bottom scroll.
    /// </summary>
    private Vector2 ScrollV2 = Vector2.one;

    //只用ContentRt.anchoredPosition，改用SetRectTrans制作的UI可以修改为false
    public bool UseSetRectTrans = true;

    /// <summary>
    /// The scroll-axis component of the content position, negated, so the recycling code can treat
    /// growing values as moving past the top spacer. The setter keeps the other axis unchanged.
    /// </summary>
    protected float ContentRtAnchoredPos
    {
        get
        {
            return MyDirection == Direction.Vertical ? -ContentRt.anchoredPosition.y : -ContentRt.anchoredPosition.x;
        }
        set
        {
            if (MyDirection == Direction.Vertical)
            {
                ContentRt.anchoredPosition = new Vector2(ContentRt.anchoredPosition.x, -value);
            }
            else
            {
                ContentRt.anchoredPosition = new Vector2(-value, ContentRt.anchoredPosition.y);
            }
        }
    }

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

    private void Start()
    {
        if (ScrollRt == null)
        {
            ScrollRt = this.gameObject.GetComponent<ScrollRect>();
        }
    }

    /// <summary>
    /// Resets position and spacers and binds the first MaxCount items to new cells. An empty list
    /// gives MaxCount 0 and no cells.
    /// </summary>
    protected void InitUILoop(List<T> CellList)
    {
        if (UseSetRectTrans)
        {
            ContentRtAnchoredPos = 0;
        }

        TopCubeSize = 0;
        BottomCubeSize = 0;

        MyCellList = CellList;

        // For example, RowNum 6, ColumnNum 1 and 3 items give MaxCount 3.
        MaxCount = RowNum * ColumnNum;
        CellPointer = 0;

        if (MaxCount > MyCellList.Count)
        {
            MaxCount = MyCellList.Count;
        }

        ShowCellRt = new List<RectTransform>();
        for (int i = 0; i < MaxCount; i++)
        {
            ShowCellRt.Add(CreateCellFunc(MyCellList[i], ContentRt, null));
        }

        OldCellCount = 0;

        // BaseUpdate does nothing until this is set.
        IsStartLoop = true;
    }

    /// <summary>
    /// Appends an item, or starts the list with it if none exists yet. A cell is created only while
    /// capacity remains; otherwise the item waits beyond the window.
    /// </summary>
    protected List<T> AddLoop(T Data)
    {
        if (MyCellList == null)
        {
            List<T> CellList = new List<T>();
            CellList.Add(Data);
            InitUILoop(CellList);

            return MyCellList;
        }

        MyCellList.Add(Data);
        if (RowNum * ColumnNum > MaxCount)
        {
            MaxCount++;
            ShowCellRt.Add(CreateCellFunc(Data, ContentRt, null));
        }

        return MyCellList;
    }

    /// <summary>
    /// Speed is distance over RollTime, raised to at least MinSpeed. For example, moving from 1200
    /// to 200 with RollTime 1 gives 1000, which is raised to 5000 units per second downward. Equal
    /// positions start nothing.
    /// </summary>
    public void SpeedinessStart(float StopPos)
    {
        // ScrollRect inertia is switched off here so it cannot keep moving the content against the
        // automatic scroll; the drag handlers turn it back on.
        ScrollRt.inertia = false;
        SpeedinessPos = StopPos;

        if (ContentRtAnchoredPos > StopPos)
        {
            RollSpeed = ((ContentRtAnchoredPos - StopPos) / RollTime) < MinSpeed ? MinSpeed : (ContentRtAnchoredPos - StopPos) / RollTime;
            IsSpeedinessDown = true;
        }
        else if (ContentRtAnchoredPos < StopPos)
        {
            RollSpeed = ((StopPos - ContentRtAnchoredPos) / RollTime) < MinSpeed ? MinSpeed : (StopPos - ContentRtAnchoredPos) / RollTime;
            IsSpeedinessUp = true;
        }
    }

    public void SpeedinessToBottom()
    {
        // When every item already has a cell, the target is the content size minus the viewport
        // size taken from this object's rect. Content shorter than the viewport gives no scroll.
        if (RowNum * ColumnNum >= MyCellList.Count)
        {
            float dif = (MyDirection == Direction.Vertical ? (transform as RectTransform).rect.height : (transform as RectTransform).rect.width);
            float ContentSize = GetPreferredSize(ContentRt);
            if (ContentSize - dif > 0)
            {
                SpeedinessStart(ContentSize - dif);
            }
            return;
        }
        ScrollRt.inertia = false;
        // The target cannot be reached here. The scroll ends in ShowCellLoop, once no data is left
        // below the window and ScrollV2.y is at or below zero.
        SpeedinessPos = float.MaxValue;
        RollSpeed = ToBottomSpeed;
        IsSpeedinessUp = true;
    }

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
    /// Searches only the first MaxCount slots, so a hidden cell parked past them takes the
    /// RemoveNoList path.
    /// </summary>
    protected List<T> RemoveCell(RectTransform ReCellRt)
    {
        //防止MaxCount不正确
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
        return RemoveInList(ReCellRt, i);
    }

    /// <summary>
    /// Removes the item at CellPointer + Index and reuses its cell, preferring to pull in the next
    /// item below the window, then the item just above it, and otherwise shrinking the window.
    /// </summary>
    private List<T> RemoveInList(RectTransform ReCellRt, int Index)
    {
        //往下删除
        if (CellPointer + MaxCount < MyCellList.Count)
        {
            for (int i = Index; i < MaxCount - 1; i++)
            {
                ShowCellRt[i] = ShowCellRt[i + 1];
            }

            MyCellList.RemoveAt(CellPointer + Index);

            // The spacer gains the removed cell's size and loses the new one's. For example,
            // removing 80 and showing 120 changes the spacer by -40, leaving the total content
            // length as it was.
            BottomCubeSize += GetPreferredSize(ReCellRt);
            ShowCellRt[MaxCount - 1] = CreateCellFunc(MyCellList[CellPointer + MaxCount - 1], ContentRt, ReCellRt);
            ShowCellRt[MaxCount - 1].SetAsLastSibling();

            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[MaxCount - 1]);//强制更新变化位置

            BottomCubeSize -= GetPreferredSize(ShowCellRt[MaxCount - 1]);
        }//往上删除
        else if (CellPointer > 0)
        {
            for (int i = Index; i > 0; i--)
            {
                ShowCellRt[i] = ShowCellRt[i - 1];
            }

            // The item pulled in at CellPointer - 1 lies before the removed index, so its position
            // is not shifted by RemoveAt.
            MyCellList.RemoveAt(CellPointer + Index);

            TopCubeSize += GetPreferredSize(ReCellRt);
            ShowCellRt[0] = CreateCellFunc(MyCellList[CellPointer - 1], ContentRt, ReCellRt);
            ShowCellRt[0].SetAsFirstSibling();

            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[0]);//强制更新变化位置

            TopCubeSize -= GetPreferredSize(ShowCellRt[0]);

            CellPointer--;
        }//不需要生成格子
        else
        {
            for (int i = Index; i < MaxCount - 1; i++)
            {
                ShowCellRt[i] = ShowCellRt[i + 1];
            }

            MyCellList.RemoveAt(CellPointer + Index);

            // With no item to pull in, the freed cell is parked in the slot past the new MaxCount
            // and hidden.
            ShowCellRt[MaxCount - 1] = ReCellRt;

            ShowCellRt[MaxCount - 1].SetAsLastSibling();
            ShowCellRt[MaxCount - 1].gameObject.SetActive(false);
            MaxCount--;
        }
        return MyCellList;
    }
    //不存在或暂时不存在的ReCellRt，用于删除Cell
    private List<T> RemoveNoList(RectTransform ReCellRt)
    {
        // The cell is outside the window, so its size is taken from whichever spacer can hold it,
        // the top first.
        if (TopCubeSize >= GetPreferredSize(ReCellRt))
        {
            TopCubeSize -= GetPreferredSize(ReCellRt);
        }
        else if (BottomCubeSize >= GetPreferredSize(ReCellRt))
        {
            BottomCubeSize -= GetPreferredSize(ReCellRt);
        }

        // Only an item that is a component of type T on the cell can be found in the list and
        // removed.
        T tmp = ReCellRt.GetComponent<T>();
        if (tmp != null)
        {
            MyCellList.Remove(tmp);
        }
        return MyCellList;
    }

    /// <summary>
    /// Only the spacers, the position and the loop flag are reset here; the item list and
    /// ShowCellRt are left as they are.
    /// </summary>
    public void CleanCell()
    {
        CleanCellFunc(ContentRt);

        IsStartLoop = false;

        //只用ContentRt.anchoredPosition，改用SetRectTrans制作的UI可以修改为false
        if (UseSetRectTrans)
        {
            ContentRtAnchoredPos = 0;
        }

        TopCubeSize = 0;
        BottomCubeSize = 0;
    }

    /// <summary>
    /// Nothing in this class calls this, so automatic scrolling and recycling run only while it is
    /// called.
    /// </summary>
    protected void BaseUpdate()
    {
         if (!IsStartLoop)
         {
             return;
         }

         SpeedinessLoop();
         ShowCellLoop();
    }

    private void ShowCellLoop()
    {
        // Re-arms AddCellFunc once the list has grown since the last call.
        if (MyCellList.Count > OldCellCount && !IsAdd)
        {
            IsAdd = true;
        }

        //顶部删除
        while (ShowCellRt.Count > 2 * ColumnNum && ContentRtAnchoredPos - TopCubeSize - TopHeight > GetPreferredSize(ShowCellRt[0], ShowCellRt[ColumnNum]))
        {
            // Top recycling runs once the position passes the top spacer, TopHeight and two rows,
            // measured from slot 0 and slot ColumnNum. It needs more than two rows of cells and
            // more data below the window.
            if (CellPointer + MaxCount < MyCellList.Count)
            {
                CellPointer += ColumnNum;
                ShowCellLoop(true);

                // The rotated row is rebound to the next items; a slot past the end of the data
                // has its object destroyed instead.
                for (int i = MaxCount - ColumnNum; i < MaxCount; i++)
                {
                    if (CellPointer + i < MyCellList.Count)
                    {
                        ShowCellRt[i] = CreateCellFunc(MyCellList[CellPointer + i], ContentRt, ShowCellRt[i]);
                        ShowCellRt[i].SetAsFirstSibling();
                        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[i]);//强制更新变化位置
                    }
                    else
                    {
                        Destroy(ShowCellRt[i].gameObject);
                    }
                }
                // The bottom spacer shrinks by the size of the newly filled row and is
                // clamped at zero so a size mismatch cannot make it negative.
                BottomCubeSize = BottomCubeSize - GetPreferredSize(ShowCellRt[MaxCount - ColumnNum]) > 0 ? BottomCubeSize - GetPreferredSize(ShowCellRt[MaxCount - ColumnNum]) : 0;
            }//触发下滑回调
            else
            {
                // No data is left below, so the subclass is asked once for more items.
                if (IsAdd)
                {
                    IsAdd = false;
                    OldCellCount = MyCellList.Count;
                    AddCellFunc(MyCellList);
                }
                //增加无新数据时结束滚动
                if (IsSpeedinessUp && ScrollV2.y <= 0f)
                {
                    IsSpeedinessUp = false;
                }
                break;
            }
        }

        //底部删除
        while (ShowCellRt.Count > 0 && ContentRtAnchoredPos - TopCubeSize - TopHeight < GetPreferredSize(ShowCellRt[0]))
        {
            // Bottom recycling runs while the position is still within the first shown row,
            // stepping back one row at a time until CellPointer is zero.
            if (CellPointer > 0)
            {
                CellPointer -= ColumnNum;
                ShowCellLoop(false);
                // A pointer that is not a multiple of ColumnNum can go negative. For example, 1
                // minus 2 gives -1, which is clamped to 0, and every slot from ColumnNum on is
                // rebound so that slot i shows item i.
                if (CellPointer < 0)
                {
                    CellPointer = 0;
                    for (int i = MaxCount - 1; i >= ColumnNum; i--)
                    {
                        ShowCellRt[i] = CreateCellFunc(MyCellList[i], ContentRt, ShowCellRt[i]);
                        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[i]);
                    }
                }

                // The rotated row is rebound to the items just before the window, and the top
                // spacer loses that row's size, clamped at zero.
                for (int i = ColumnNum - 1; i >= 0; i--)
                {
                    ShowCellRt[i] = CreateCellFunc(MyCellList[CellPointer + i], ContentRt, ShowCellRt[i]);
                    ShowCellRt[i].SetAsLastSibling();
                    UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(ShowCellRt[i]);//强制更新变化位置
                }
                TopCubeSize = TopCubeSize - GetPreferredSize(ShowCellRt[0]) > 0 ? TopCubeSize - GetPreferredSize(ShowCellRt[0]) : 0;
            }
            else
            {
                // Reaching the first item ends a downward automatic scroll only once the position
                // is at or below zero.
                if (ContentRtAnchoredPos <= 0f)
                {
                    IsSpeedinessDown = false;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Rotates the slot list by one row: up moves the first row to the end and adds its size to the
    /// top spacer, down moves the last row to the front and adds its size to the bottom spacer.
    /// Rebinding is left to the caller.
    /// </summary>
    private void ShowCellLoop(bool IsUp)
    {
        if (IsUp)
        {
            RectTransform[] CellRtArray = new RectTransform[ColumnNum];
            for (int i = 0; i < ColumnNum; i++)
            {
                CellRtArray[i] = ShowCellRt[i];
            }

            for (int i = 0; i <= MaxCount - ColumnNum - 1; i++)
            {
                ShowCellRt[i] = ShowCellRt[i + ColumnNum];
            }

            for (int i = 0; i < ColumnNum; i++)
            {
                ShowCellRt[MaxCount - ColumnNum + i] = CellRtArray[i];
            }

            TopCubeSize += GetPreferredSize(CellRtArray[0]);
        }
        else
        {
            RectTransform[] CellRtArray = new RectTransform[ColumnNum];
            for (int i = 0; i < ColumnNum; i++)
            {
                CellRtArray[i] = ShowCellRt[MaxCount - ColumnNum + i];
            }

            for (int i = MaxCount - 1; i >= ColumnNum; i--)
            {
                ShowCellRt[i] = ShowCellRt[i - ColumnNum];
            }

            for (int i = ColumnNum - 1; i >= 0; i--)
            {
                ShowCellRt[i] = CellRtArray[i];
            }

            BottomCubeSize += GetPreferredSize(CellRtArray[0]);
        }
    }

    //获取高度总和或宽度总和
    private float GetPreferredSize(params RectTransform[] RtArray)
    {
        // Passing one cell per row sums row sizes rather than cell sizes, which is why callers
        // pass slots 0 and ColumnNum for two rows.
        float GetSize = 0;

        foreach (RectTransform i in RtArray)
        {
            GetSize += MyDirection == Direction.Vertical ? LayoutUtility.GetPreferredHeight(i) : LayoutUtility.GetPreferredWidth(i);
        }

        return GetSize;
    }

    /// <summary>
    /// Moves RollSpeed × deltaTime per frame toward SpeedinessPos and snaps to the target on
    /// overshoot, which ends the scroll.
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
    /// Puts an item at the head of the list. While capacity remains it gets a new cell in slot 0;
    /// otherwise CellPointer moves up by one so the shown cells keep their bound items.
    /// </summary>
    protected List<T> InsertLoop(T Data)
    {
        if (MyCellList == null)
        {
            List<T> CellList = new List<T>();
            CellList.Add(Data);
            InitUILoop(CellList);

            return MyCellList;
        }

        MyCellList.Insert(0, Data);
        if (ShowCellRt.Count < RowNum * ColumnNum)
        {
            ShowCellRt.Insert(0, CreateCellFunc(Data, ContentRt));
            MaxCount++;

            ShowCellRt[0].SetAsLastSibling();
        }
        else
        {
            CellPointer++;
        }

        return MyCellList;
    }

    //触屏停止自动滚动
    public virtual void OnPointerDown(PointerEventData eventData)
    {
        // Any touch cancels automatic scrolling in both directions.
        SpeedinessStop();
    }

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        // Drag input takes over from automatic scrolling, and inertia switched off by
        // SpeedinessStart is restored.
        SpeedinessStop();

        if (!ScrollRt.inertia)
        {
            ScrollRt.inertia = true;
        }
    }

    public virtual void OnDrag(PointerEventData eventData)
    {

    }

    public virtual void OnEndDrag(PointerEventData eventData)
    {
        if (!ScrollRt.inertia)
        {
            ScrollRt.inertia = true;
        }
    }

#region Method Abstract
    // Abstract function should be implement
    protected abstract RectTransform CreateCellFunc(T CellData, RectTransform ParentRt, RectTransform LowCellRt = null);
    /// <summary>
    /// Called from CleanCell to clear the cell views under the content.
    /// </summary>
    protected abstract void CleanCellFunc(RectTransform ParentRt);
    /// <summary>
    /// Receives the live item list, so items added to it appear through the normal recycling.
    /// </summary>
    protected abstract void AddCellFunc(List<T> CellList);
#endregion
}
