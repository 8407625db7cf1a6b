// Stand-in for Unity.IO.Compression's GZipStream and CompressionMode (Unity's port of System.IO.Compression), handing on to System.IO.Compression.
using System.IO;

namespace Unity.IO.Compression
{
    public enum CompressionMode { Decompress = 0, Compress = 1 }

    public class GZipStream : System.IO.Compression.GZipStream
    {
        public GZipStream(Stream stream, CompressionMode mode, bool leaveOpen)
            : base(stream, mode == CompressionMode.Compress ? System.IO.Compression.CompressionMode.Compress : System.IO.Compression.CompressionMode.Decompress, leaveOpen) { }
    }
}
