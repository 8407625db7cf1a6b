/*
 * Drives a paged slider that shows a long data list with a fixed pool of recycled cells. A
 * direction-normalized content offset is snapped to multiples of sliderDistance by SliderJudge,
 * reached either from a drag release (using a per-frame pointer speed measured in Update) or from
 * MovePrevious/MoveNext, and each snap tween ends in ShowCellLoop. ShowCellLoop moves pooled cells
 * between the two ends while two spacer LayoutElements grow or shrink by one page, so the visible
 * layout does not jump. InitSlider must run before any move, drag or ratio display, since it binds
 * the list and builds the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using UnityEngine.EventSystems;
using XLua;

[Hotfix]
[ReflectionUse]
public abstract class SliderControl<T> : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Gates AddCellFunc so it runs once per arrival at the end of the data; ShowCellLoop re-arms
    /// it only after dataList.Count rises above oldCellCount.
    /// </summary>
    private bool isAdd = true;// 按钮产生的Cell 只产生一次
    public RectTransform contentRt;// 启用ContentSizeFitter 用于计算显示个数
    public RectTransform parentRt;// 父物体 Cell的父物体,卡片需要父物体来添加
    /// <summary>
    /// Pool size, min(dataList.Count, cellCount), fixed in InitSlider; the pool shows
    /// dataList[cellPointer] through dataList[cellPointer + actualCount - 1].
    /// </summary>
    private int actualCount;// 实际产生的数量 与dataList.Count做比较

    #region TopCube BottomCube
    /// <summary>
    /// Spacer before the first pooled cell; its size along the slide axis grows by one
    /// sliderDistance for each cell recycled from the front.
    /// </summary>
    public LayoutElement topCube;
    public LayoutElement bottomCube;
    #endregion

    #region PageSlider
    /// <summary>
    /// 滑动方向的枚举
    /// </summary>
    public enum Direction { Horizontal_L, Horizontal_R, Vertical_T, Vertical_B }
    public Direction direction;
    public int cellCount;
    /// <summary>
    /// Index in dataList of the item shown by showCellRt[0].
    /// </summary>
    private int cellPointer = 0;    //cell指针
    public bool isShowRatio = false;
    /// <summary>
    /// Size of one page along the slide axis; page N sits at offset N * sliderDistance.
    /// </summary>
    public float sliderDistance = 1920;
    /// <summary>
    /// Pointer speed, in pixels per second, beyond which a release moves a page in the flick's
    /// direction however short the drag was.
    /// </summary>
    public float speedLimit = 4000;
    /// <summary>
    /// Picks the sign of the mouse x delta: when true, moving the pointer left gives a positive
    /// speed, which SliderJudge turns into a move toward higher pages.
    /// </summary>
    public bool isAnchorsLeft = true;
    public bool isEnableDrag = true;
    private float startPos;  //滑动开始的位置
    private float startTime;//滑动开始的时间
    public int Page { get; private set; }   //页数
    private int oldCellCount;   //旧的cellCount
    #endregion

    #region Data/Cell
    protected List<T> dataList; //数据List
    protected RectTransform[] showCellRt;   //实际生成的Cell数组
    #endregion

    #region Compute 用来计算滑动速率
    private int pageMax;
    /// <summary>
    /// Last measured pointer speed; each SliderJudge that passes the isEnableDrag check resets it
    /// to 0, so a later button press is judged by distance alone.
    /// </summary>
    private float speed;
    private float oldPos;
    private float oldTime;
    private bool isTouch;
    #endregion

    #region Anchoredpos Getter Setter
    /// <summary>
    /// ContentRt anchoredPosition换向概念
    /// </summary>
    private float ContentRtAnchoredPos
    {
        // Returns the offset along the slide direction, sign-flipped where needed so that
        // advancing through pages always gives a growing value.
        get
        {
            if (direction == Direction.Vertical_T)
                return contentRt.anchoredPosition.y;
            else if (direction == Direction.Vertical_B)
                return -contentRt.anchoredPosition.y;
            else if (direction == Direction.Horizontal_L)
                return -contentRt.anchoredPosition.x;
            else
                return contentRt.anchoredPosition.x;
        }
        // Stores the absolute value on the side the direction uses, so a negative input lands
        // where its positive would; e.g. Horizontal_L with 1920 sets anchoredPosition.x to -1920.
        set
        {
            if (direction == Direction.Vertical_T)
                contentRt.anchoredPosition = new Vector2(contentRt.anchoredPosition.x, Mathf.Abs(value));
            else if (direction == Direction.Vertical_B)
                contentRt.anchoredPosition = new Vector2(contentRt.anchoredPosition.x, -Mathf.Abs(value));
            else if (direction == Direction.Horizontal_L)
                contentRt.anchoredPosition = new Vector2(-Mathf.Abs(value), contentRt.anchoredPosition.y);
            else
                contentRt.anchoredPosition = new Vector2(Mathf.Abs(value), contentRt.anchoredPosition.y);
        }
    }
    /// <summary>
    /// Uses the spacer's preferred height for vertical directions and preferred width for
    /// horizontal ones; BottomCubeSize does the same for the other spacer.
    /// </summary>
    private float TopCubeSize
    {
        get
        {
            if (direction == Direction.Vertical_T || direction == Direction.Vertical_B)
                return topCube.preferredHeight;
            else
                return topCube.preferredWidth;
        }
        set
        {
            if (direction == Direction.Vertical_T || direction == Direction.Vertical_B)
                topCube.preferredHeight = value;
            else
                topCube.preferredWidth = value;
        }
    }
    private float BottomCubeSize
    {
        get
        {
            if (direction == Direction.Vertical_T || direction == Direction.Vertical_B)
                return bottomCube.preferredHeight;
            else
                return bottomCube.preferredWidth;
        }
        set
        {
            if (direction == Direction.Vertical_T || direction == Direction.Vertical_B)
                bottomCube.preferredHeight = value;
            else
                bottomCube.preferredWidth = value;
        }
    }
    public void InitSlider(List<T> dataList, int pageMax)
    {
        ContentRtAnchoredPos = 0;
        TopCubeSize = 0;
        BottomCubeSize = 0;
        cellPointer = 0;
        this.pageMax = pageMax;
        Page = 0;
        isAdd = true;
        oldCellCount = 0;
        this.dataList = dataList;
        // Reports page 0 to the subclass before any cell exists.
        ChangePage(Page, pageMax);
        // E.g. 3 items with cellCount 5 give a pool of 3; 50 items give 5.
        actualCount = dataList.Count < cellCount ? dataList.Count : cellCount;
        showCellRt = new RectTransform[actualCount];
        for (int i = 0; i < actualCount; i++)
        {
            // A null reusable cell tells CreateCellFunc to make a new one.
            showCellRt[i] = CreateCellFunc(dataList[i], parentRt, null, dataList.Count);
            // For Vertical_T and Horizontal_L each new cell goes after its siblings, for the other
            // directions before them; the recycling methods follow the same rule.
            if (direction == Direction.Vertical_T || direction == Direction.Horizontal_L)
            {
                showCellRt[i].SetAsLastSibling();//根据向上添加还是向下添加判断当前产生的Cell在Canvas显示顺序中相对于父物体的位置
            }
            else
            {
                showCellRt[i].SetAsFirstSibling();//根据向上添加还是向下添加判断当前产生的Cell在Canvas显示顺序中相对于父物体的位置
            }
        }
    }
    #endregion
    #region PressFunc
    /// <summary>
    /// 上一个按钮
    /// </summary>
    public void MovePrevious(float speed)
    {
        // The speed argument is used as the tween duration in seconds. Start equals end, so the
        // overshoot clamp never applies; with no live pointer speed the target rounds, e.g. offset
        // 3840 with distance 1920 gives 1930 / 1920, page 1.
        SliderJudge(1, ContentRtAnchoredPos - sliderDistance + 10, ContentRtAnchoredPos - sliderDistance + 10, speed);
    }
    /// <summary>
    /// 下一个按钮
    /// </summary>
    public void MoveNext(float speed)
    {
        SliderJudge(1, ContentRtAnchoredPos + sliderDistance - 10, ContentRtAnchoredPos + sliderDistance - 10, speed);
    }
    #endregion

    #region Drag
    /// <summary>
    /// Records pointer and content start for the release judgement and starts the per-frame speed
    /// sampling in Update.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        oldPos = Input.mousePosition.x;
        oldTime = Time.time;
        isTouch = true;
        startPos = ContentRtAnchoredPos;
        startTime = Time.time;
    }

    /// <summary>
    /// Left empty; Unity's event system sends begin and end drag only to an object that also
    /// handles IDragHandler.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        isTouch = false;
        // If no frame sampled a speed, it is derived from the last recorded mouse x and time; the
        // time check avoids dividing by zero.
        if (speed == 0 & Time.time - oldTime != 0)
        {
            if (isAnchorsLeft)
            {
                speed = (oldPos - Input.mousePosition.x) / (Time.time - oldTime);
            }
            else
            {
                speed = (Input.mousePosition.x - oldPos) / (Time.time - oldTime);
            }
        }
        //根据按键按下后到按键松开后的时间，按键按下时anchoredPosition值，按键松开时的anchoredPosition值进行判断是否需要分页
        SliderJudge(Time.time - startTime, startPos, ContentRtAnchoredPos, 0.4f);//滑动changPagetime设置为0.4秒
    }
    #endregion

    /// <summary>
    /// 滑动函数具体实现
    /// </summary>
    private void SliderJudge(float time, float startPos, float endPos, float pagSpeed)
    {
        // Also blocks MovePrevious and MoveNext, since both come through here.
        if (!isEnableDrag) return;
        // Only a forward pull longer than one page is cut back, to one page less 10 past the
        // start; a backward pull is not limited here.
        if (endPos - startPos > sliderDistance)//超过上限则回弹一格
        {
            endPos = startPos + sliderDistance - 10;
        }
        // E.g. distance 1920 and end 2300: 1.198 ceils to page 2; at exactly 1920 the nudge to 1.1
        // makes a fast forward flick still advance to page 2.
        if (speed > speedLimit)// 计算速率是否达到换页
        {
            float page = endPos / sliderDistance;// 当前位置占页数
            if (page % 1 < 0.0001f || page % 1 > 0.9999f)// 容错 防止页数是 100.000004 这种
            {
                page = page + 0.1f;
            }
            this.speed = 0;
            Page = Mathf.CeilToInt(page);// 页数向上取整
        }
        else if (speed < -speedLimit)// 同上
        {
            float page = endPos / sliderDistance;
            if (page % 1 < 0.0001f || page % 1 > 0.9999f)
            {
                page = page - 0.1f;
            }
            this.speed = 0;
            Page = Mathf.FloorToInt(page);// 页数向下取整
        }
        else// 按距离换页
        {
            // E.g. 2900 / 1920 = 1.51 rounds to page 2.
            Page = Mathf.RoundToInt(endPos / sliderDistance);//四舍五入 页数
            this.speed = 0;
        }
        // If the page or the end offset falls outside pages 0 to pageMax - 1, no page change or
        // tween happens and the content stays where it is.
        if (Page >= 0 && Page <= pageMax - 1 && endPos >= 0 && endPos <= sliderDistance * (pageMax - 1))// 容错判断 避免越界
        {
            ChangePage(Page, pageMax);//显示对应页数小数点
            // Cell recycling waits until the tween reaches the page's exact offset.
            DOTween.To(() => { return ContentRtAnchoredPos; }, x => ContentRtAnchoredPos = x, (sliderDistance) * Page, pagSpeed)
            .OnComplete(() =>
            {
                ShowCellLoop();//给按钮时 Tween结束后调用显示Cell来判断是否需要显示数据以及循环  
            });
        }
    }

    /// <summary>
    /// 显示Cell 计算是否换位
    /// </summary>
    protected void ShowCellLoop()
    {
        if (dataList.Count > oldCellCount & !isAdd)//如果数据数大于之前数量 则能Add
        {
            isAdd = true;
        }
        // Offset minus TopCubeSize is how far the view is past the first pooled cell. E.g.
        // distance 1920, spacer 0, offset 3840: 3840 > 2880 recycles one cell, the spacer becomes
        // 1920, and 1920 ends the loop, leaving one page of cells before the current one.
        while (ContentRtAnchoredPos - TopCubeSize > sliderDistance * 1.5f)//Cell在顶端 并且向下
        {
            if (cellPointer + actualCount < dataList.Count)//并且当前Cell不是最后一个Cell
            {
                TopToBottom();//从顶端移到末尾
            }
            else
            {
                // At the end of the data AddCellFunc runs at most once until the list grows; the
                // loop stops either way.
                if (isAdd)//执行一次后就取消Add权限
                {
                    isAdd = false;
                    oldCellCount = dataList.Count;//如果需要Add 保存旧cellCount
                    AddCellFunc(dataList);//给增加的数据添加Cell 加载最新cell
                }
                break;
            }
        }
        // Under half a page, the back cell moves to the front while earlier items remain.
        while (ContentRtAnchoredPos - TopCubeSize < sliderDistance * 0.5f)//当Cell 下滑时候
        {
            if (cellPointer > 0)
            {
                BottomToTop();//Cell上移至顶端
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Cell顶端移到底端
    /// </summary>
    private void TopToBottom()
    {
        // Rotates the pool left by one, then rebinds the old front RectTransform to
        // dataList[cellPointer + actualCount].
        RectTransform topRt = showCellRt[0];//保存顶端Cell
        for (int i = 0; i <= actualCount - 2; i++)//所有Cell下移
        {
            showCellRt[i] = showCellRt[i + 1];
        }
        showCellRt[actualCount - 1] = topRt;//顶端复制给底端
        // The front spacer takes over the freed page so the remaining cells keep their positions.
        TopCubeSize += sliderDistance;//TopCube增加 用于控制顶部Cell数量
        showCellRt[actualCount - 1] = CreateCellFunc(dataList[cellPointer + actualCount], parentRt, showCellRt[actualCount - 1], dataList.Count);//用底端节点来生成顶端cell,继承模板并且可调用基类方法用于创建和销毁Cell
        if (direction == Direction.Vertical_T || direction == Direction.Horizontal_L)
        {
            showCellRt[actualCount - 1].SetAsLastSibling();//根据向上添加还是向下添加判断当前产生的Cell在Canvas显示顺序中相对于父物体的位置
        }
        else
        {
            showCellRt[actualCount - 1].SetAsFirstSibling();//根据向上添加还是向下添加判断当前产生的Cell在Canvas显示顺序中相对于父物体的位置
        }
        BottomCubeSize = (BottomCubeSize - sliderDistance > 0) ? BottomCubeSize - sliderDistance : 0;//删除顶端 底端cube数量要减小 底端cube先要判断底端cube位置Cell是否够删除
        cellPointer++;
    }

    /// <summary>
    /// Cell底端移至顶端
    /// </summary>
    private void BottomToTop()
    {
        // Mirror of TopToBottom: rotates right and rebinds the old back cell to
        // dataList[cellPointer - 1].
        RectTransform bottomRt = showCellRt[actualCount - 1];
        for (int i = actualCount - 1; i >= 1; i--)//取得末尾Cell
        {
            showCellRt[i] = showCellRt[i - 1];
        }
        showCellRt[0] = bottomRt;//上移
        BottomCubeSize += sliderDistance;
        showCellRt[0] = CreateCellFunc(dataList[cellPointer - 1], parentRt, showCellRt[0], dataList.Count);//用顶端节点来生成底端cell,继承模板并且可调用基类方法用于创建和销毁Cell
        if (direction == Direction.Vertical_T || direction == Direction.Horizontal_L)
        {
            showCellRt[0].SetAsFirstSibling();//根据向上添加还是向下添加判断当前产生的Cell在Canvas显示顺序中相对于父物体的位置
        }
        else
        {
            showCellRt[0].SetAsLastSibling();//根据向上添加还是向下添加判断当前产生的Cell在Canvas显示顺序中相对于父物体的位置
        }
        TopCubeSize = (TopCubeSize - sliderDistance > 0) ? TopCubeSize - sliderDistance : 0;
        cellPointer--;
    }

    /// <summary>
    /// While a drag is active, measures mouse x change per frame in pixels per second and keeps
    /// position and time for the next frame and for OnEndDrag.
    /// </summary>
    private void ComputationSpeed()
    {
        if (isTouch)
        {
            if (isAnchorsLeft)
            {
                speed = (oldPos - Input.mousePosition.x) / Time.deltaTime;
            }
            else
            {
                speed = (Input.mousePosition.x - oldPos) / Time.deltaTime;
            }
            oldPos = Input.mousePosition.x;
            oldTime = Time.time;
        }
    }
    private void Update()
    {
        if (isShowRatio)
        {
            // Integer division and modulo: offset 2400 with distance 1920 gives pageSmall 1 and
            // ratioBig 480 / 1920 = 0.25, reported as ChangeRatio(1, 2, 0.75, 0.25).
            int pageSmall = (int)ContentRtAnchoredPos / (int)sliderDistance;
            float ratioBig = (int)ContentRtAnchoredPos % (int)sliderDistance / sliderDistance;
            ChangeRatio(pageSmall, pageSmall + 1, 1 - ratioBig, ratioBig);
        }
        ComputationSpeed();//判断速率
    }

    /// <summary>
    /// Must return the cell's RectTransform, which replaces the pool entry; lowCellRt is null for
    /// new cells and the recycled cell otherwise, and all is dataList.Count.
    /// </summary>
    protected abstract RectTransform CreateCellFunc(T cellData, RectTransform parentRt, RectTransform lowCellRt, int all);//创建CellFun
    protected abstract void CleanCellFunc(RectTransform parentRt);//清除Cell
    protected abstract void AddCellFunc(List<T> cellList);//增加数据后调用的方法
    /// <summary>
    /// Receives the snapped page and pageMax before each tween.
    /// </summary>
    protected abstract void ChangePage(int page, int max);//更换页数
    protected abstract void ChangeRatio(int pageSmall, int pageBig, float ratioSmall, float ratioBig);//更换页数比例计算
}
