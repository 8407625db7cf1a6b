/*
 * Splits a drag between an outer and an inner scroll view by direction. The first drag event
 * measures the angle from straight up and enables only the view whose axis matches. That choice
 * holds until the drag ends, when both views are re-enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using XLua;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

[ReflectionUse, Hotfix(HotfixFlag.Stateless)]
public class ArticleScrollCtrl : ScrollDirectionCtrl
{
    [SerializeField]
    private ArticleSlider articleSlider;

    private bool isInit;

    public override void OnBeginDrag(PointerEventData eventData)
    {
        isInit = false;
        outsideSr.OnBeginDrag(eventData);
    }

    public override void OnDrag(PointerEventData eventData)
    {
        outsideSr.OnDrag(eventData);
        if (!isInit)
        {
            // With judgeAngle 30, a sideways drag at 90 degrees falls between 30 and 150 and
            // counts as horizontal.
            float angle = Vector2.Angle(eventData.delta, Vector2.up);
            if (Mathf.Abs(angle) > judgeAngle && Mathf.Abs(angle) < 180 - judgeAngle)
            {
                outsideSr.enabled = isOutVertical ? false : true;
                insideSr.enabled = isOutVertical ? true : false;
            }
            else
            {
                outsideSr.enabled = isOutVertical ? true : false;
                insideSr.enabled = isOutVertical ? false : true;
            }
            isInit = true;
            // The slider takes drags only when the inner view won the direction test.
            articleSlider.isEnableDrag = insideSr.enabled; 
        }
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        isInit = false;
        outsideSr.enabled = true;
        insideSr.enabled = true;
        outsideSr.OnEndDrag(eventData);
    }
}
