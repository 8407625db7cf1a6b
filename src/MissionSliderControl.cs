/*
 * Pages a content strip one screen at a time along a chosen axis, while a small fixed set of cell
 * views is reused over a longer data list. A drag records where the content started and samples
 * pointer speed each frame. On release, SliderJudge turns the end position and speed into a target
 * page and tweens the content there. ShowCellLoop then moves cells from one end of the window to
 * the other and resizes two spacer elements so the live cells stay under the viewport. Subclasses
 * create cells, append data and react to page and ratio changes. InitSlider must run before any
 * drag or page call.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

/// <summary>
/// 任务UI滑动脚本
/// </summary>
/// <typeparam name="T"></typeparam>
[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
[XLua.ReflectionUse]
public abstract class MissionSliderControl<T> : MonoBehaviour, IBeginDragHandler,IDragHandler,IEndDragHandler
{
    //滑动的距离 你可以修改成你想要的每页的距离
    private float sliderDistance = 1920f;
    //滑动UITrans
    public RectTransform contentRt;
    //滑动框UITrans。
    public RectTransform parentRt;
    //UI上的两个修饰单元（主要是为了保证按每页停留的位置一致）
    //（如果用轴对齐左下，就是LayoutElement顶部，如果用右上，那就是底部。）
    public LayoutElement topCube;
    public LayoutElement bottomCube;
    //UI方位
    public enum Direction {Horizontal_L,Horizontal_R,Vertical_T,Vertical_B};
    /// <summary>
    /// Picks the axis and sign used by ContentRtAnchoredPos and the spacer sizes, and whether new
    /// cells go last or first among siblings.
    /// </summary>
    public Direction direction;
    //预设的滑动单元数量
    public int cellCount;

    //滑动速度超过该值时按速度方向切换页面
    public float speedLimit = 4000f;
    //是否需要比例显示
    public bool isShowRatio;
    //是否左侧轴对齐（决定滑动速度的方向）
    public bool isAnchorsLeft = true;
    #region Slider中心思想：移动出现在列表中间，表面上移动UI，其实移动Content
    /// <summary>
    /// Number of live cell views, min(dataList.Count, cellCount), fixed by InitSlider.
    /// </summary>
    private int actualCount;
    //订阅指针
    private int cellPointer;
    //开始滑动时的UI物体Content的坐标
    private float startPos;
    //开始滑动的时间(用来计算速度)
    private float startTime;
    //当前显示的所有单元
    protected List<T> dataList;
    //实际显示的单元列表
    protected RectTransform[] showCellRt;
    //需要显示的单元数量（刷新时使用）
    private int oldCellCount = 0;
    /// <summary>
    /// Latch so AddCellFunc runs once per end-of-data hit; it re-arms only after dataList.Count
    /// grows past oldCellCount.
    /// </summary>
    private bool isAdd = true;
    #endregion
    #region 控制相关量
    /// <summary>
    /// Zero-based index of the page last settled on, kept in 0..pageMax-1.
    /// </summary>
    public int Page { get; private set; }

    private int pageMax;
    /// <summary>
    /// Signed pointer speed in pixels per second, written while touching and by OnEndDrag, read and
    /// reset to 0 by SliderJudge.
    /// </summary>
    private float speed;
    /// <summary>
    /// Last sampled pointer x and its time, used for the speed estimate.
    /// </summary>
    private float oldPos;
    private float oldTime;
    private bool isTouch;
    /// <summary>
    /// Scroll offset along the axis as a non-negative number; each direction flips the sign so that
    /// moving forward always raises this value.
    /// </summary>
    private float ContentRtAnchoredPos {
        get {
            if (direction == Direction.Vertical_T)
            {
                return contentRt.anchoredPosition.y;
            }
            else if(direction == Direction.Vertical_B)
            {
                return -contentRt.anchoredPosition.y;
            }
            else if(direction == Direction.Horizontal_L)
            {
                return -contentRt.anchoredPosition.x;
            }
            else
            {
                return contentRt.anchoredPosition.x;
            }
           
        }
        // The setter stores Mathf.Abs(value), so a negative offset is written as its positive
        // mirror.
        set {
            if (direction == Direction.Vertical_T)
            {
                contentRt.anchoredPosition = new Vector2(contentRt.anchoredPosition.x, Mathf.Abs(value));
            }
            else if(direction == Direction.Vertical_B)
            {
                contentRt.anchoredPosition = new Vector2(contentRt.anchoredPosition.x, -Mathf.Abs(value));
            }
            else if (direction == Direction.Horizontal_L)
            {
                contentRt.anchoredPosition = new Vector2(-Mathf.Abs(value), contentRt.anchoredPosition.y);
            }
            else
            {
                contentRt.anchoredPosition = new Vector2(Mathf.Abs(value), contentRt.anchoredPosition.y);
            }
        }
    }

   

    /// <summary>
    /// Size of the leading spacer: preferred height on vertical layouts, preferred width on
    /// horizontal ones.
    /// </summary>
    private float TopCubeSize {
        get { return direction == Direction.Vertical_T || direction == Direction.Vertical_B ? topCube.preferredHeight : topCube.preferredWidth; }
        set {
            if (direction == Direction.Vertical_T || direction == Direction.Vertical_B)
            {
                topCube.preferredHeight = value;
            }
            else
            {
                topCube.preferredWidth = value;
            }
        }
    }
    private float BottomCubeSize {
        get { return direction == Direction.Vertical_T || direction == Direction.Vertical_B ? bottomCube.preferredHeight : bottomCube.preferredWidth; }
        set {
            if (direction == Direction.Vertical_T || direction == Direction.Vertical_B)
            {
                bottomCube.preferredHeight = value;
            }
            else
            {
                bottomCube.preferredWidth = value;
            }
        }
    }
    #endregion
    /// <summary>
    /// 调用竖直滑动单元界面API
    /// 显示数据
    /// 默认显示在第一页
    /// </summary>
    /// <param name="dataList">数据</param>
    /// <param name="pageMax">总共页数</param>

    public void InitSlider(List<T> dataList, int pageMax)
    {
        // Page size is taken from the current game width, so each page is one screen wide.
        sliderDistance = RateAdaptation.Instance.GameWidth;
        ContentRtAnchoredPos = 0;
        // Zeroing both spacers and the pointer puts dataList[0] back in the first live cell.
        TopCubeSize = 0;
        BottomCubeSize = 0;
        cellPointer = 0;
        this.pageMax = pageMax;
        Page = 0;
        isAdd = true;
        oldCellCount = 0;
        this.dataList = dataList;
        // The subclass is told about page 0 before any cell is built.
        ChangePage(Page, pageMax);
        actualCount = dataList.Count < cellCount ? dataList.Count : cellCount;
        showCellRt=new RectTransform[actualCount];
       
        for (int i = 0; i < actualCount; i++)
        {
            // A null third argument asks for a new view; later calls pass a view to reuse.
            showCellRt[i] = CreateCellFunc(dataList[i], parentRt, null, dataList.Count,i);
            if (direction == Direction.Vertical_T || direction == Direction.Horizontal_L)
            {
                // Forward-growing layouts append in data order; the reversed directions insert at
                // the front so item 0 still sits at the start edge.
                showCellRt[i].SetAsLastSibling();
            }
            else
            {
                showCellRt[i].SetAsFirstSibling();
            }
        }
    }


    /// <summary>
    /// UI前一页按钮（此按钮随UI更换而方向改变），内建
    /// </summary>
    /// <param name="speed">滑动速度</param>
    public void MovePrevious(float speed)
    {
        // Start and end are equal, so the drag clamp is skipped and speed decides alone. Example
        // with page width 1920 on page 2 (offset 3840) and speed 0: end is 1930, 1930/1920 rounds
        // to 1, so the strip moves to page 1. The 10-pixel inset keeps rounding from landing on
        // the next page.
        SliderJudge(1, ContentRtAnchoredPos - sliderDistance + 10, ContentRtAnchoredPos - sliderDistance + 10, speed);
    }
    /// <summary>
    ///  UI下一页按钮（此按钮随UI更换而方向改变），内建
    /// </summary>
    /// <param name="speed"></param>
    public void MoveNext(float speed)
    {
        // Example on page 0 with width 1920: end is 1910, which rounds to 1, so the strip goes to
        // page 1. The speed argument is passed on as the tween duration.
        SliderJudge(1, ContentRtAnchoredPos + sliderDistance - 10, ContentRtAnchoredPos + sliderDistance - 10, speed);
    }

    /// <summary>
    /// 实现IBeginDragHandler接口 记录开始滑动时的信息。为了辨别滑动前后差值
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        oldPos = Input.mousePosition.x;
        oldTime = Time.time;
        isTouch = true;
        // Start offset and time are captured for SliderJudge at release.
        startPos = ContentRtAnchoredPos;
        startTime = Time.time;
    }
    /// <summary>
    /// 实现接口 属性滑动过程中的辅助性判定
    /// </summary>
    /// <param name="eventData"></param>
    public void OnDrag(PointerEventData eventData) {
       
    }


    /// <summary>
    /// 实现IEndDragHandler接口 滑动结束后的信息输出（是否切换，滑动速度）
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        isTouch = false;
        // A zero speed here means no frame sample was taken during the drag, so one is derived
        // from the last sample to now.
        if (speed == 0 && Time.time - oldTime != 0)
        {
            if (isAnchorsLeft)
            {
                // The speed is measured on horizontal pointer x alone, with its sign set by
                // isAnchorsLeft.
                speed = (oldPos - Input.mousePosition.x) / (Time.time - oldTime);
            }
            else
            {
                speed = (Input.mousePosition.x - oldPos) / (Time.time - oldTime);
            }
        }
        // A drag release always settles over 0.4 seconds.
        SliderJudge(Time.time - startTime, startPos, ContentRtAnchoredPos, 0.4f);

    }

    /// <summary>
    /// 滑动知己UI判断
    /// </summary>
    /// <param name="time">时间</param>
    /// <param name="startPos">起始位置</param>
    /// <param name="endPos">终止位置</param>
    /// <param name="pagSpeed">页面切换速度</param>
    private void SliderJudge(float time,float startPos,float endPos,float pagSpeed)
    {
       
        // A drag can advance at most just under one page: end is clamped to start + width - 10.
        if (endPos - startPos > sliderDistance)
        {
            endPos = startPos + sliderDistance - 10;
        }
        int linshiPage;
        if (speed > speedLimit)
        {
            // A fast forward flick rounds up. Example with width 1920: end 2500 gives 1.30, so the
            // target is page 2. An end of exactly 1920 would give 1.0, so it is nudged to 1.1 and
            // becomes page 2 rather than staying on page 1.
            float linshiPageF = endPos  / sliderDistance;

            if ((linshiPageF % 1) < 0.0001f || (linshiPageF % 1) > 0.9999f)
            {
                linshiPageF = linshiPageF + 0.1f;
            }
            linshiPage = Mathf.CeilToInt(linshiPageF);
        }
        else if (speed < -speedLimit)
        {
            // A fast backward flick rounds down, with the same nudge applied in reverse.
            float linshiPageF = endPos / sliderDistance;
            if ((linshiPageF % 1) < 0.0001f || (linshiPageF % 1) > 0.9999f)
            {
                linshiPageF = linshiPageF - 0.1f;
            }
            linshiPage = Mathf.FloorToInt(linshiPageF);
        }
        else
        {
            // Below the speed limit, the strip goes to whichever page is nearest.
            linshiPage = Mathf.RoundToInt(endPos / sliderDistance);
        }
        // Speed is cleared so that it does not carry into the next gesture or button press.
        speed = 0;
        // If the page or the end offset is outside the strip, Page is left as it was and no tween
        // runs.
        if (linshiPage >= 0 && linshiPage <= (pageMax - 1) && endPos >= 0 && endPos <= (sliderDistance * (pageMax - 1)))
        {
            Page = linshiPage;
            ChangePage(Page, pageMax);

            var tween=DOTween.To(() => ContentRtAnchoredPos, x => ContentRtAnchoredPos = x, (sliderDistance * linshiPage), pagSpeed);
            // Cells are recycled only after the tween ends. The direction flag holds only for a
            // forward drag, and start equals end for button calls.
            tween.OnComplete(() => { ShowCellLoop(startPos < endPos ? true : false); });
        }
    }
    /// <summary>
    /// 虚拟显示
    /// </summary>
    private void ShowCellLoop(bool toRight)
    {
        // If data grew since the last append, AddCellFunc can run again.
        if (dataList.Count > oldCellCount && !isAdd)
        {
            isAdd = true;
        }
        // Keeps about one page of cells before the current one. Example with width 1920 and the
        // top spacer at 0: at offset 3840 (page 2), 3840 > 2880, so one cell moves to the end and
        // the spacer becomes 1920. Then 1920 is not over 2880, so the loop stops.
        while (ContentRtAnchoredPos - TopCubeSize>sliderDistance*1.5f)
        {
            if (cellPointer + actualCount < dataList.Count)
            {
                TopToBottom();
            }
            else
            {
                // When the window already holds the last item, the subclass is asked to append
                // data once rather than recycle.
                if (isAdd)
                {
                    isAdd = false;
                    oldCellCount = dataList.Count;
                    AddCellFunc(dataList);
                }
                break;
            }
        }
        // Pulls cells back to the front when fewer than half a page lies past the top spacer,
        // stopping at the first item.
        while (ContentRtAnchoredPos - TopCubeSize<sliderDistance*0.5f)
        {
          
            if (cellPointer>0)
            {
                BottomToTop();
            }
            else {
               
                break;
            }
        }

        if (toRight && Page < pageMax - 2) {
            // After a forward move, the background texture of the item two pages ahead is queued
            // for loading.
            RemoteTextureManager.Instance.AddSceneBackTask((dataList[Page+2] as MissionMeta).Back, null, (tex) => { });
        }
    }   
    /// <summary>
    /// 上端移动到下端，保证UI的显示
    /// </summary>
    private void TopToBottom()
    {
        RectTransform  temt = showCellRt[0];
        // Rotates the array left so the old first view becomes the last slot, ready to take the
        // next item.
        for (int i = 0; i <= actualCount - 2; i++)
        {
            showCellRt[i] = showCellRt[i + 1];
        }
        showCellRt[actualCount - 1] = temt;
        TopCubeSize += sliderDistance;
        showCellRt[actualCount - 1] = CreateCellFunc(dataList[cellPointer + actualCount], parentRt, showCellRt[actualCount - 1], dataList.Count, cellPointer + actualCount);
        if (direction == Direction.Vertical_T || direction == Direction.Horizontal_L)
        {
            showCellRt[actualCount - 1].SetAsLastSibling();
        }
        else
        {
            showCellRt[actualCount - 1].SetAsFirstSibling();
        }
        // The bottom spacer shrinks by one page but never goes below 0.
        BottomCubeSize = (BottomCubeSize - sliderDistance) > 0 ? (BottomCubeSize - sliderDistance) : 0;
        cellPointer++;
    }
    /// <summary>
    /// 底部单元移动上端
    /// </summary>
    private void BottomToTop()
    {
        RectTransform temt = showCellRt[actualCount - 1];
        // Mirror of TopToBottom: the last view moves to slot 0 and takes the item just before the
        // window.
        for (int i = actualCount - 1; i >= 1; i--)
        {
            showCellRt[i] = showCellRt[i - 1];
        }
        showCellRt[0] = temt;
        BottomCubeSize += sliderDistance;
        showCellRt[0] = CreateCellFunc(dataList[cellPointer - 1], parentRt, showCellRt[0], dataList.Count, cellPointer - 1);
        if (direction == Direction.Vertical_T || direction == Direction.Horizontal_L)
        {
            showCellRt[0].SetAsFirstSibling();
        }
        else
        {
            showCellRt[0].SetAsLastSibling();
        }
        // The top spacer shrinks by one page, clamped at 0, so the view that moved back takes the
        // space it filled.
        TopCubeSize = (TopCubeSize - sliderDistance) > 0 ? (TopCubeSize - sliderDistance) : 0;
        cellPointer--;
    }
    /// <summary>
    /// 计算速度
    /// </summary>
    private void ComputationSpeed()
    {
        if (isTouch)
        {
            if (isAnchorsLeft)
            {
                // Per-frame speed is the x change since the last frame divided by frame time. It
                // is only sampled while a drag is active.
                speed = (oldPos - Input.mousePosition.x) / Time.deltaTime;
            }
            else {
                speed = (Input.mousePosition.x-oldPos)/ Time.deltaTime;
            }
          
            oldPos = Input.mousePosition.x;
            oldTime = Time.time;
        }
    }
    private void Update()
    {
        if (isShowRatio)
        {
            // Splits the offset into a whole page and a fraction using integer maths. Example with
            // width 1920 at offset 2400: page 1 and ratio 480/1920 = 0.25, so ChangeRatio(1, 2,
            // 0.75, 0.25) is called.
            int page = (int)ContentRtAnchoredPos / (int)(sliderDistance);
            float ratio =( (int)ContentRtAnchoredPos % (int)(sliderDistance) )/ sliderDistance;
            ChangeRatio(page, page + 1, 1 - ratio, ratio);
        }
     
        // Speed is sampled after the ratio update on every frame.
        ComputationSpeed();
    }

    /// <summary>
    /// 用于填入生成cell的委托（自适应）
    /// </summary>
    /// <param name="cellData">数据</param>
    /// <param name="parentRt">SliderTrans</param>
    /// <param name="lowCellRt">小标</param>
    /// <param name="all">遍历大小</param>
    /// <param name="idx">index</param>
    /// <returns></returns>
    protected abstract RectTransform CreateCellFunc(T cellData, RectTransform parentRt, RectTransform lowCellRt, int all, int idx);
    /// <summary>
    /// 用于清除所有cell的委托
    /// </summary>
    /// <param name="parentRt">slidertrans</param>
    protected abstract void CleanCellFunc(RectTransform parentRt);
    /// <summary>
    /// 用于动态增加cell的委托
    /// </summary>
    /// <param name="cellList"></param>
    protected abstract void AddCellFunc(List<T> cellList);

    /// <summary>
    /// 用于处理翻页时数据调用的委托
    /// </summary>
    /// <param name="page">当前显示的page</param>
    /// <param name="max">总共多少页</param>
    protected abstract void ChangePage(int page, int max);

    /// <summary>
    /// 便于进度条的相关处理，传递了当前页面所处的比例值
    /// </summary>
    /// <param name="pageSmall">第多少页</param>
    /// <param name="pageBig">第多少页</param>
    /// <param name="ratioSmall">本页面的相关比例值</param>
    /// <param name="ratioBig">下页面的相关比例值</param>
    protected abstract void ChangeRatio(int pageSmall, int pageBig, float ratioSmall, float ratioBig);
}
