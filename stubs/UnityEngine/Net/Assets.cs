// Stand-in for Unity's asset classes RenderTexture, Sprite, Material, Font (with CharacterInfo, FontStyle) and AudioClip.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // A render target; nothing is drawn into it.
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; }
        public int antiAliasing { get; set; } = 1;
        public static RenderTexture active { get; set; }
    }

    public sealed class Sprite : Object
    {
        internal Sprite() { }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
            => new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" };
    }

    public class Material : Object
    {
        internal Material() { }
        public int renderQueue { get; set; } = 2000;
    }

    public sealed class AudioClip : Object
    {
        internal AudioClip() { }
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public struct CharacterInfo
    {
        public int advance;
    }

    // No glyphs are rasterized: a requested character's advance is estimated from its kind
    // (wide East Asian characters take the full size, narrow Latin ones a fraction of it).
    public sealed class Font : Object
    {
        readonly HashSet<(char, int, FontStyle)> m_Requested = new HashSet<(char, int, FontStyle)>();

        internal Font() { }

        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal)
        {
            if (characters == null) return;
            foreach (char c in characters) m_Requested.Add((c, size, style));
        }

        // As in Unity, false (and an empty info) for a character not requested at that size and style.
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
        {
            info = default;
            if (!m_Requested.Contains((ch, size, style))) return false;
            int px = size > 0 ? size : 14;
            info.advance = (int)Math.Round(px * Width(ch));
            return true;
        }

        static float Width(char c)
        {
            if (c >= 0x1100 && (c <= 0x115F || (c >= 0x2E80 && c <= 0xA4CF) || (c >= 0xAC00 && c <= 0xD7A3) || (c >= 0xF900 && c <= 0xFAFF) || (c >= 0xFE30 && c <= 0xFE4F) || (c >= 0xFF00 && c <= 0xFF60) || (c >= 0xFFE0 && c <= 0xFFE6))) return 1f;
            if ("ijl.,:;!|'`".IndexOf(c) >= 0) return 0.25f;
            if (c == ' ' || "frtI()[]".IndexOf(c) >= 0) return 0.33f;
            if ("mwMW@".IndexOf(c) >= 0) return 0.85f;
            if (char.IsUpper(c)) return 0.65f;
            return 0.55f;
        }
    }
}
