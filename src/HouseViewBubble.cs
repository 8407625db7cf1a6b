/*
 * Drives the on-screen bubble for one furniture slot of a mission scene. Init looks the slot up in
 * the scene's first TypeIconMeta, copies the furniture type's name into both texts, scales the
 * bubble by the type's size, and records whether another slot names this index as its premise.
 * UpdateImage then shows at most one of the selected, unselected or loading states, plus the add
 * icon for premise slots. Clicks go to the owning ShopViewCore, which toggles the selection or
 * cancels a model load.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class HouseViewBubble : MonoBehaviour
{
	public void Init(int index, Vector2 pos2, ShopViewCore view, string missionScene, float posScale)
	{
		this.m_index = index;
		this.view = view;
		// Scaled config position, e.g. (100, 40) with posScale 0.5 gives (50, 20);
		// resetBasePosition restores it.
		this.originPosition = pos2 * posScale;
		this.slotMeta = null;
		TypeIconMeta firstScene = TypeIconMeta.GetFirstScene(missionScene);
		// TryGetValue leaves slotMeta null when the scene has no entry for this index, which leads
		// to the else branch.
		firstScene.Slot.TryGetValue(this.m_index, out this.slotMeta);
		if (this.slotMeta != null)
		{
			// Only the first listed type id supplies the name and the size.
			FurnitureTypeMeta furnitureTypeMeta = FurnitureTypeMeta.Get(this.slotMeta.TypesId[0]);
			if (furnitureTypeMeta == null)
			{
				GlobalTools.DebugLog("TypeIconMeta 表填写错误， 找不到对应的家具 : " + this.slotMeta.TypesId[0], (int)LogType.Assert);
			}
			string text = TextContentMeta.GetText(furnitureTypeMeta.NameId);
			this.txtOn.text = text;
			this.txtOff.text = text;
			this.iconScale = furnitureTypeMeta.Size;
			// Multiplies the current local scale, so a size of 1.5 turns a scale of 1 into 1.5.
			this.bubbleTf.localScale *= this.iconScale;
		}
		else
		{
			GlobalTools.DebugLog(string.Format("TypeIconMeta没找到位置 任务:{0} 位置:{1}", missionScene, this.m_index), (int)LogType.Log);
		}
		this.isParent = this.IsParent(firstScene);
		this.resetBasePosition();
	}

	/// <summary>
	/// True when any slot in the scene lists this index as its PremiseIconId.
	/// </summary>
	private bool IsParent(TypeIconMeta meta)
	{
		foreach (TypeIconMeta.TypeIconSlot typeIconSlot in meta.Slot.Values)
		{
			if (typeIconSlot.PremiseIconId == this.m_index)
			{
				return true;
			}
		}
		return false;
	}

	public void UpdateImage(bool selected, bool parentReady, bool loading)
	{
		// Loading hides both text states and the add icon, and nothing shows while parentReady is
		// false.
		this.bubbleOnGo.SetActive(parentReady && selected && !loading);
		this.bubbleOffGo.SetActive(parentReady && !selected && !loading);
		this.addIconGo.SetActive(parentReady && this.isParent && !loading);
		this.loadingGo.SetActive(parentReady && loading);
	}

	public void OnButtonClick()
	{
		MusicTool.Instance.PlaySound();
		if (this.view != null)
		{
			// Clicking the already selected bubble passes -1 to clear the selection.
			if (this.bubbleOnGo.activeSelf || this.bubbleOffGo.activeSelf)
			{
				if (this.view.CurrentSlot != this.m_index)
				{
					this.anim.Play("Bubble_touch");
					this.view.SelectSlot(this.m_index, true);
					return;
				}
				this.view.SelectSlot(-1, true);
				return;
			}
			else if (this.loadingGo.gameObject.activeSelf)
			{
				// A click while only the loading state is visible cancels the model load for this
				// slot.
				this.view.shopViewModel.CancelLoadModel(this.m_index);
			}
		}
	}

	public void PlayAnim()
	{
		this.anim.Play("Bubble");
	}

	public void StopAnim()
	{
		this.anim.Stop("Bubble_touch");
	}

	public void adjustBasePosition(Vector3 newPosition, Camera cam)
	{
		// Keeps the configured x and maps viewport y to pixels from the render texture centre,
		// e.g. y 0.75 with height 1024 gives 256.
		Vector3 vector = cam.WorldToViewportPoint(newPosition);
		((RectTransform)base.transform).anchoredPosition = new Vector2(this.originPosition.x, (vector.y - 0.5f) * (float)cam.targetTexture.height);
	}

	public void resetBasePosition()
	{
		((RectTransform)base.transform).anchoredPosition = this.originPosition;
	}

	public int m_index;

	public Text txtOn;

	public Text txtOff;

	public GameObject bubbleOnGo;

	public GameObject bubbleOffGo;

	public GameObject addIconGo;

	public GameObject loadingGo;

	public RectTransform bubbleTf;

	public Animation anim;

	private ShopViewCore view;

	private bool isParent;

	private float iconScale;

	private Vector2 originPosition;

	private TypeIconMeta.TypeIconSlot slotMeta;
}
