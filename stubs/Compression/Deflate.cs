// Stand-in for Unity.IO.Compression's DeflateInput and OutputBuffer, the input window and bit writer that the project's CopyEncoder writes stored deflate blocks with.
using System;

namespace Unity.IO.Compression
{
    // A window on bytes still to be compressed.
    public class DeflateInput
    {
        public byte[] Buffer { get; set; }
        public int StartIndex { get; set; }
        public int Count { get; set; }

        public void ConsumeBytes(int n)
        {
            if (n < 0 || n > Count) throw new ArgumentOutOfRangeException(nameof(n));
            StartIndex += n;
            Count -= n;
        }
    }

    // Writes deflate output into a byte array: bits least significant first, 16-bit values little-endian.
    public class OutputBuffer
    {
        readonly byte[] m_Buffer;
        int m_Pos;
        ulong m_BitBuf;
        int m_BitCount;

        public OutputBuffer(byte[] buffer) { m_Buffer = buffer; }

        public int BytesWritten => m_Pos;
        public int FreeBytes => m_Buffer.Length - m_Pos;
        // Bytes that the pending bits will take once flushed.
        public int BitsInBuffer => (m_BitCount + 7) / 8;

        public void WriteUInt16(ushort value) => WriteBits(16, value);

        public void WriteBits(int n, uint bits)
        {
            m_BitBuf |= (bits & ((1UL << n) - 1)) << m_BitCount;
            m_BitCount += n;
            while (m_BitCount >= 8)
            {
                m_Buffer[m_Pos++] = (byte)m_BitBuf;
                m_BitBuf >>= 8;
                m_BitCount -= 8;
            }
        }

        // Pads the pending bits with zeros to a whole byte and writes it.
        public void FlushBits()
        {
            if (m_BitCount > 0) m_Buffer[m_Pos++] = (byte)m_BitBuf;
            m_BitBuf = 0;
            m_BitCount = 0;
        }

        public void WriteBytes(byte[] bytes, int offset, int count)
        {
            if (m_BitCount != 0) { for (int i = 0; i < count; i++) WriteBits(8, bytes[offset + i]); return; }
            Array.Copy(bytes, offset, m_Buffer, m_Pos, count);
            m_Pos += count;
        }
    }
}
