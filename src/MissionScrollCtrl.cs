/*
 * Relays drag events from the scroll view to the MissionSlider. The start of every drag is
 * forwarded, but the end only when the base control's isOut flag was set before its own end-drag
 * handling ran.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class MissionScrollCtrl : ScrollDirectionCtrl
{
    public MissionSlider missionSlider;

    public override void OnBeginDrag(PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);
        missionSlider.OnBeginDrag(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        var isOutBack = isOut;
        base.OnEndDrag(eventData);
        if (isOutBack)
        {
            missionSlider.OnEndDrag(eventData);
        }
    }
}
