using System;

namespace Unity.IO.Compression
{
    // This class supports writing compressed data in uncompressed block, and as such
    // is useful for debugging purposes, so that one can look at DeflateStream's output even
    // in the abscence of a DeflateStream decoder.
    internal class CopyEncoder
    {
        //
        // Constants
        //
        private const int PaddingSize = 5;
        private const int MaxUncompressedBlockSize = 65536;
        //
        // Constructor
        //
        public CopyEncoder() { }
        //
        // Public APIs
        //
        public void GetBlock(DeflateInput input, OutputBuffer output, bool isFinal)
        {
            // We can only write in terms of uncompressed blocks whose length is a 16 bit value
            // so we cap ourselves to that much data. We also check to ensure that we don't go beyond the
            // end of the output buffer without leaving room for the header and footer information.
            int copyLength = 0;
            if (input != null)
            {
                // Leaves room for the header, LEN/NLEN and any bits still pending in the buffer.
                copyLength = Math.Min(input.Count, output.FreeBytes - PaddingSize - output.BitsInBuffer);

                // Just in case we got bad inputs, cap the length rather than writing out a corrupt uncompressed block
                if (copyLength > MaxUncompressedBlockSize - PaddingSize)
                {
                    copyLength = MaxUncompressedBlockSize - PaddingSize;
                }
            }

            if (isFinal)
            {
                // The 3-bit header is BFINAL followed by BTYPE 00 (stored). 0b001 marks the last
                // block.
                output.WriteBits(3, 0b001);
            }
            else
            {
                output.WriteBits(3, 0b000);
            }

            // A stored block's LEN must start on a byte boundary, so pending bits are padded out
            // first.
            output.FlushBits();
            WriteLenNLen((ushort)copyLength, output);

            // A zero-length block still writes its header and LEN/NLEN, which is a valid empty
            // stored block.
            if (input != null && copyLength > 0)
            {
                output.WriteBytes(input.Buffer, input.StartIndex, copyLength);
                input.ConsumeBytes(copyLength);
            }
        }
        //
        // Helper method to generate LEN[2bytes] followed by NLEN[2bytes]
        //
        private void WriteLenNLen(ushort len, OutputBuffer output)
        {
            output.WriteUInt16(len);

            // NLEN is the one's complement of LEN, e.g. LEN 5 gives 0xFFFA.
            ushort complementOfLen = (ushort)~len;
            output.WriteUInt16(complementOfLen);
        }
    }
}
