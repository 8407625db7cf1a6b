// Stand-in for UnityEngine.Texture and Texture2D: size read from PNG/JPEG headers, kept file bytes, JPEG writing.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public class Texture : Object
    {
        protected int m_Width, m_Height;
        public int width => m_Width;
        public int height => m_Height;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        byte[] m_Bytes;       // the encoded file this texture was loaded from
        bool m_BytesArePng;

        public Texture2D(int width, int height) { m_Width = Math.Max(1, width); m_Height = Math.Max(1, height); }

        // Reads the picture size from a PNG or JPEG header and keeps the bytes; false when neither.
        public bool LoadImage(byte[] data)
        {
            if (data == null || !ImageHeader.TryReadSize(data, out int w, out int h, out bool png)) return false;
            m_Width = w; m_Height = h; m_Bytes = data; m_BytesArePng = png;
            return true;
        }

        // A texture loaded from a JPEG gives back its file; any other is written from its (clear) pixels.
        public byte[] EncodeToJPG() => m_Bytes != null && !m_BytesArePng ? (byte[])m_Bytes.Clone() : ImageWriter.Jpeg(m_Width, m_Height, new Color32[m_Width * m_Height]);

        // Nothing is ever drawn and loaded files are not decoded, so every pixel reads as clear.
        public Color GetPixel(int x, int y) => Color.clear;

        // Reading the active render target (never drawn) replaces the picture with clear pixels.
        public void ReadPixels(Rect source, int destX, int destY) => m_Bytes = null;
    }

    // Reads the width and height from a PNG IHDR chunk or a JPEG start-of-frame marker.
    static class ImageHeader
    {
        public static bool TryReadSize(byte[] d, out int w, out int h, out bool png)
        {
            w = h = 0; png = false;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = Be32(d, 16); h = Be32(d, 20); png = true;
                return w > 0 && h > 0;
            }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            int i = 2;
            while (i + 9 < d.Length)
            {
                if (d[i] != 0xFF) { i++; continue; }
                byte m = d[i + 1];
                if (m == 0xFF) { i++; continue; }
                if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7)) { i += 2; continue; }
                int len = (d[i + 2] << 8) | d[i + 3];
                // SOF0..SOF15 except DHT (C4), JPG (C8) and DAC (CC)
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                {
                    h = (d[i + 5] << 8) | d[i + 6]; w = (d[i + 7] << 8) | d[i + 8];
                    return w > 0 && h > 0;
                }
                if (m == 0xDA || m == 0xD9) return false;
                i += 2 + len;
            }
            return false;
        }

        static int Be32(byte[] d, int o) => (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];
    }

    // Writes pixels (bottom row first, as Unity stores them) as a baseline JPEG in which each 8x8
    // block keeps its average colour.
    static class ImageWriter
    {
        // Standard DC Huffman table (categories 0-11); the AC table has one code: end of block.
        static readonly byte[] s_DcBits = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };

        public static byte[] Jpeg(int w, int h, Color32[] px)
        {
            var o = new MemoryStream();
            o.Write(new byte[] { 0xFF, 0xD8 });
            var dqt = new byte[65]; for (int i = 1; i < 65; i++) dqt[i] = 1;
            Segment(o, 0xDB, dqt);
            Segment(o, 0xC0, new byte[] { 8, (byte)(h >> 8), (byte)h, (byte)(w >> 8), (byte)w, 3, 1, 0x11, 0, 2, 0x11, 0, 3, 0x11, 0 });
            var dht = new byte[1 + 16 + 12]; dht[0] = 0x00;
            Buffer.BlockCopy(s_DcBits, 0, dht, 1, 16);
            for (int i = 0; i < 12; i++) dht[17 + i] = (byte)i;
            Segment(o, 0xC4, dht);
            var aht = new byte[1 + 16 + 1]; aht[0] = 0x10; aht[1] = 1; aht[17] = 0x00;
            Segment(o, 0xC4, aht);
            Segment(o, 0xDA, new byte[] { 3, 1, 0x00, 2, 0x00, 3, 0x00, 0, 63, 0 });

            // canonical codes of the DC table
            var dcCode = new int[12]; var dcLen = new int[12];
            int code = 0, k = 0;
            for (int len = 1; len <= 16; len++) { for (int i = 0; i < s_DcBits[len - 1]; i++) { dcCode[k] = code++; dcLen[k++] = len; } code <<= 1; }

            var bits = new BitSink(o);
            var pred = new int[3];
            for (int by = 0; by < (h + 7) / 8; by++)
                for (int bx = 0; bx < (w + 7) / 8; bx++)
                {
                    var sum = new double[3];
                    for (int y = 0; y < 8; y++)
                        for (int x = 0; x < 8; x++)
                        {
                            int sx = Math.Min(bx * 8 + x, w - 1), sy = Math.Min(by * 8 + y, h - 1);
                            Color32 c = px[(h - 1 - sy) * w + sx];
                            sum[0] += 0.299 * c.r + 0.587 * c.g + 0.114 * c.b;
                            sum[1] += 128 - 0.168736 * c.r - 0.331264 * c.g + 0.5 * c.b;
                            sum[2] += 128 + 0.5 * c.r - 0.418688 * c.g - 0.081312 * c.b;
                        }
                    for (int ch = 0; ch < 3; ch++)
                    {
                        int dc = (int)Math.Round(sum[ch] / 8.0 - 1024), diff = dc - pred[ch];
                        pred[ch] = dc;
                        int cat = 0; for (int a = Math.Abs(diff); a > 0; a >>= 1) cat++;
                        bits.Put(dcCode[cat], dcLen[cat]);
                        if (cat > 0) bits.Put(diff < 0 ? diff + (1 << cat) - 1 : diff, cat);
                        bits.Put(0, 1); // end of block
                    }
                }
            bits.Flush();
            o.Write(new byte[] { 0xFF, 0xD9 });
            return o.ToArray();
        }

        static void Segment(Stream o, byte marker, byte[] body)
        {
            o.WriteByte(0xFF); o.WriteByte(marker);
            o.WriteByte((byte)((body.Length + 2) >> 8)); o.WriteByte((byte)(body.Length + 2));
            o.Write(body);
        }

        // Entropy-coded bits, most significant first, with 0xFF byte stuffing.
        sealed class BitSink
        {
            readonly Stream m_Out; int m_Acc, m_Count;
            public BitSink(Stream o) { m_Out = o; }
            public void Put(int value, int n)
            {
                for (int i = n - 1; i >= 0; i--)
                {
                    m_Acc = (m_Acc << 1) | ((value >> i) & 1);
                    if (++m_Count == 8) { Emit(); }
                }
            }
            public void Flush() { while (m_Count != 0) Put(1, 1); }
            void Emit()
            {
                m_Out.WriteByte((byte)m_Acc);
                if (m_Acc == 0xFF) m_Out.WriteByte(0);
                m_Acc = 0; m_Count = 0;
            }
        }
    }
}
