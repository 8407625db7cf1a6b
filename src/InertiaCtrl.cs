/*
 * Turns the ScrollRect's inertia back on whenever a drag ends, if something had switched it off.
 */
using UnityEngine.EventSystems;

public class InertiaCtrl : UnityEngine.MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    UnityEngine.UI.ScrollRect scrollRect;

    void Start ()
    {
        scrollRect = this.gameObject.GetComponent<UnityEngine.UI.ScrollRect> ();
    }

    /// <summary>
    /// Empty; it exists to satisfy the drag interface.
    /// </summary>
    public void OnBeginDrag (PointerEventData eventData)
    {
    }

    public void OnDrag (PointerEventData eventData)
    {
    }

    public void OnEndDrag (PointerEventData eventData)
    {
        if (!scrollRect.inertia)
        {
            scrollRect.inertia = true;
        }
    }
}
