/*
 * Reloads the hot group when a drag ends with the content pulled down past 100 units.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HotDragScr:MonoBehaviour,IEndDragHandler{
	[SerializeField] HotGroupScr hotGroupScr;
	[SerializeField] RectTransform content;
	
	public void OnEndDrag(PointerEventData data){
		if(content.anchoredPosition.y<-100){
			hotGroupScr.Init();
		}
	}
}
