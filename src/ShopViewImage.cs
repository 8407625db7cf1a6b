/*
 * Turns a click on the rendered scene image into a 3D pick and selects, focuses or clears a slot
 * on the owning view. Init must supply the view before any click arrives.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;
using XLua;

[XLua.ReflectionUse]
[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
public class ShopViewImage : MonoBehaviour, IPointerClickHandler
{
    private ShopViewCore view;

    public void Init(ShopViewCore view)
    {
        this.view = view;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        RectTransform rt = transform as RectTransform;
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, eventData.pressEventCamera, out localPoint);
        Camera cam = view.sceneCamera;
        // Dividing the local point by the rect size and adding the pivot gives viewport 0..1.
        // Example: pivot 0.5, width 1000, local x 250 gives 0.75.
        Ray ray = cam.ViewportPointToRay(new Vector3(localPoint.x / rt.rect.size.x + rt.pivot.x, localPoint.y / rt.rect.size.y + rt.pivot.y, 0f));
        ModelObject modelObj = null;
        RaycastHit hit;
        // Casts up to 100 units on all layers, counting trigger colliders as hits.
        if (Physics.Raycast(ray, out hit, 100, -1, QueryTriggerInteraction.Collide))
        {
            modelObj = hit.collider.GetComponent<ModelObject>();
        }

        if (modelObj != null)
        {
            // Clicking a new model's slot selects it and scrolls to its furniture. Clicking the
            // current one calls SelectModel(0) instead.
            if (view.CurrentSlot != modelObj.slot)
            {
                view.SelectSlot(modelObj.slot);
                view.ScrollToFurniture(modelObj.id);
            }
            else
            {
                view.SelectModel(0);
            }
        }
        else if (view.CurrentSlot > 0)
        {
            MusicTool.Instance.PlaySound();
            view.SelectSlot(0);
        }
    }
}
