/*
 * Lets one drag serve a nested pair of scroll views. Every drag event is forwarded to the outer
 * ScrollRect, and each drag step's direction decides which ScrollRect stays enabled. Ending the
 * drag re-enables both.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XLua;

/// <summary>
/// 操作for:宣言式回答里正文父嵌子横滑都生效的脚本
/// </summary>
[Hotfix]
[ReflectionUse]
public class ScrollDirectionCtrl : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{

    public ScrollRect outsideSr;
    public ScrollRect insideSr;

    //如果滑动角度大于此范围就认为是横向滑动
    public float judgeAngle = 45;

    //判定用 外侧滚动条是垂直
    public bool isOutVertical = true;
    //判定用 isOut表示手指在点击外侧滚动条
    protected bool isOut;

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        outsideSr.OnBeginDrag(eventData);
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
        outsideSr.OnDrag(eventData);
        // Vector2.Angle is unsigned, 0 to 180, so left and right both give 90; with judgeAngle 45,
        // angles between 45 and 135 count as sideways.
        float angle = Vector2.Angle(eventData.delta, Vector2.up);
        //Up 0; Right 90; Down 180; Left 270
        //根据角度判定横纵滑动
        if (Mathf.Abs(angle) > judgeAngle && Mathf.Abs(angle) < 180 - judgeAngle)
        {
            // A sideways step disables a vertical outer view and enables the inner one;
            // isOutVertical false swaps the roles.
            outsideSr.enabled = isOutVertical ? false : true;
            insideSr.enabled = isOutVertical ? true : false;
        }
        else
        {
            outsideSr.enabled = isOutVertical ? true : false;
            insideSr.enabled = isOutVertical ? false : true;
        }
        if (outsideSr.enabled) isOut = true;
    }

    public virtual void OnEndDrag(PointerEventData eventData)
    {
        isOut = false;
        outsideSr.enabled = true;
        insideSr.enabled = true;
        outsideSr.OnEndDrag(eventData);
    }
}
