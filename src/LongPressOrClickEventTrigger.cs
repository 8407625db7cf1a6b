/*
 * Tells a long press from a click. Holding longer than durationThreshold fires onLongPress, which
 * then repeats every timeInterval while held. A release with no long press fires onClick.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class LongPressOrClickEventTrigger : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerClickHandler
{
    private bool isPointerDown = false;
    private bool longPressTriggered = false;
    private float timePressStarted;
    private float actualTimeInterval;
    [SerializeField] private float durationThreshold = 1.0f;
    [SerializeField] private float timeInterval = 0.1f;
    [SerializeField] UnityEvent onLongPress = new UnityEvent();
    [SerializeField] UnityEvent onClick = new UnityEvent();

    private void Update()
    {
        if (isPointerDown)
        {
            // With the defaults, a press at 0 s fires just after 1.0 s and then about every 0.1 s;
            // the first check uses durationThreshold and later ones use timeInterval.
            if (Time.time - timePressStarted > actualTimeInterval)
            {
                actualTimeInterval = timeInterval;
                timePressStarted = Time.time;
                longPressTriggered = true;
                onLongPress.Invoke();
            }
        }
    }

    #region IPointerHandlers

    public void OnPointerDown(PointerEventData eventData)
    {
        actualTimeInterval = durationThreshold;
        timePressStarted = Time.time;
        isPointerDown = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isPointerDown = false;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isPointerDown = false;
        longPressTriggered = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A click that ends a long press is swallowed; the flag is then cleared for the next
        // press.
        if (!longPressTriggered)
        {
            onClick.Invoke();
        }

        longPressTriggered = false;
    }

    #endregion IPointerHandlers
}
