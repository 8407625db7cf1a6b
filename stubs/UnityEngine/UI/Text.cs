// Stand-in for UnityEngine.UI.Text and its TextGenerator (UILineInfo, UICharInfo): text is laid out with rough glyph widths, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct UILineInfo
    {
        public int startCharIdx;
    }

    public struct UICharInfo
    {
        public Vector2 cursorPos;
        internal float charWidth;
    }

    // Lays out a text in lines, with the font's glyph advances (without a font: half the size, the full size for CJK).
    public class TextGenerator
    {
        readonly List<UILineInfo> m_Lines = new List<UILineInfo>();
        readonly List<UICharInfo> m_Chars = new List<UICharInfo>();

        public IList<UILineInfo> lines { get { return m_Lines; } }
        public IList<UICharInfo> characters { get { return m_Chars; } }
        public int lineCount { get { return m_Lines.Count; } }

        static float GlyphWidth(Font font, char c, int fontSize)
        {
            CharacterInfo info;
            if (font != null && font.GetCharacterInfo(c, out info, fontSize)) return info.advance;
            return c < 0x2E80 ? fontSize * 0.5f : fontSize;
        }

        // Wraps at maxWidth (no wrapping when maxWidth <= 0); the top-left of the first line is at origin.
        internal void Populate(string text, Font font, int fontSize, float maxWidth, Vector2 origin)
        {
            m_Lines.Clear();
            m_Chars.Clear();
            text = text ?? "";
            if (font != null) font.RequestCharactersInTexture(text, fontSize);
            float lineHeight = fontSize;
            float x = 0f;
            int line = 0;
            m_Lines.Add(new UILineInfo { startCharIdx = 0 });
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                float w = c == '\n' ? 0f : GlyphWidth(font, c, fontSize);
                if (maxWidth > 0f && x > 0f && x + w > maxWidth && c != '\n')
                {
                    line++;
                    x = 0f;
                    m_Lines.Add(new UILineInfo { startCharIdx = i });
                }
                m_Chars.Add(new UICharInfo { cursorPos = new Vector2(origin.x + x, origin.y - line * lineHeight), charWidth = w });
                x += w;
                if (c == '\n')
                {
                    line++;
                    x = 0f;
                    m_Lines.Add(new UILineInfo { startCharIdx = i + 1 });
                }
            }
        }

        internal float Width()
        {
            float max = 0f;
            for (int l = 0; l < m_Lines.Count; l++)
            {
                int start = m_Lines[l].startCharIdx, end = l + 1 < m_Lines.Count ? m_Lines[l + 1].startCharIdx : m_Chars.Count;
                float w = 0f;
                for (int i = start; i < end; i++) w += m_Chars[i].charWidth;
                if (w > max) max = w;
            }
            return max;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic, ILayoutSource
    {
        string m_Text = "";
        readonly TextGenerator m_Generator = new TextGenerator();

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; SetVerticesDirty(); } }
        // As a Text made in the editor, it starts with the built-in font.
        static Font s_BuiltinFont;
        public Font font { get; set; } = s_BuiltinFont ??= new Font { name = "Arial" };
        public int fontSize { get; set; } = 14;

        // The layout of the current text in the current rect.
        public TextGenerator cachedTextGenerator
        {
            get
            {
                Rect r = rectTransform != null ? rectTransform.rect : new Rect(0f, 0f, 0f, 0f);
                m_Generator.Populate(m_Text, font, fontSize, r.width, new Vector2(r.xMin, r.yMax));
                return m_Generator;
            }
        }

        // Preferred size: the width of the unwrapped text, the height of the text wrapped at the current width.
        float ILayoutSource.GetMin(int axis) { return 0f; }
        float ILayoutSource.GetPreferred(int axis)
        {
            if (axis == 1) return cachedTextGenerator.lineCount * fontSize;
            var g = new TextGenerator();
            g.Populate(m_Text, font, fontSize, 0f, Vector2.zero);
            return g.Width();
        }
        int ILayoutSource.priority { get { return 0; } }
    }
}
