/*
 * Positions a label for one slot at its config position times posScale, or moves it vertically to
 * follow a world point seen by a camera rendering to a texture.
 */
using UnityEngine;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
[ReflectionUse]
public class HouseViewLabel : MonoBehaviour
{
	public void Init(int index, Vector2 pos2, float posScale)
	{
		this.m_index = index;
		this.m_originPosition = pos2 * posScale;
		this.resetBasePosition();
	}

	/// <summary>
	/// Accepts a selection state but changes nothing.
	/// </summary>
	public void UpdateImage(bool selected)
	{
	}

	public void adjustBasePosition(Vector3 newPosition, Camera cam)
	{
		// Same mapping as the bubble: viewport y 0.25 with texture height 800 gives -200.
		Vector3 vector = cam.WorldToViewportPoint(newPosition);
		((RectTransform)base.transform).anchoredPosition = new Vector2(this.m_originPosition.x, (vector.y - 0.5f) * (float)cam.targetTexture.height);
	}

	public void resetBasePosition()
	{
		((RectTransform)base.transform).anchoredPosition = this.m_originPosition;
	}

	public int m_index;

	private UGUISpriteAnimation uguiSpriteAnimation;

	private Vector2 m_originPosition;
}
