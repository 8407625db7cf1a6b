// Stand-in for UnityEngine.UI.Image and RawImage: they hold their picture and fill values.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic, ILayoutSource
    {
        Sprite m_Sprite;
        float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
        public float alphaHitTestMinimumThreshold { get; set; }

        // Sizes the rect to the sprite's pixel size.
        public void SetNativeSize()
        {
            if (m_Sprite == null || rectTransform == null) return;
            Rect r = m_Sprite.rect;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(r.width, r.height);
        }

        // Preferred size: the sprite's pixel size.
        float ILayoutSource.GetMin(int axis) { return 0f; }
        float ILayoutSource.GetPreferred(int axis) { return m_Sprite == null ? 0f : axis == 0 ? m_Sprite.rect.width : m_Sprite.rect.height; }
        int ILayoutSource.priority { get { return 0; } }
    }

    public class RawImage : MaskableGraphic
    {
        Texture m_Texture;

        public Texture texture { get { return m_Texture; } set { if (m_Texture == value) return; m_Texture = value; SetAllDirty(); } }

        // Sizes the rect to the texture's pixel size.
        public void SetNativeSize()
        {
            if (m_Texture == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(m_Texture.width, m_Texture.height);
        }
    }
}
