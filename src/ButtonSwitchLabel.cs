/*
 * Swaps two visuals while a pointer is held on the object: pressedGo shows on pointer down,
 * defaultGo returns on pointer up, and Awake starts in the default state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class ButtonSwitchLabel : MonoBehaviour
, IPointerDownHandler
, IPointerUpHandler
{
    public GameObject defaultGo;
    public GameObject pressedGo;

    public void OnPointerDown(PointerEventData eventData)
    {
        defaultGo.SetActive(false);
        pressedGo.SetActive(true);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        defaultGo.SetActive(true);
        pressedGo.SetActive(false);
    }

    void Awake()
    {
        defaultGo.SetActive(true);
        pressedGo.SetActive(false);
    }
}
