// Stand-in for Unity.IO.Compression's GZipStream (a gzip library for Unity), which
// OnlineClientInterface.cs uses to unpack the server's events: it hands on to System.IO.Compression.
using System.IO;

namespace Unity.IO.Compression
{
    public enum CompressionMode
    {
        Decompress = (int) System.IO.Compression.CompressionMode.Decompress
    }

    public class GZipStream : System.IO.Compression.GZipStream
    {
        public GZipStream(Stream stream, CompressionMode mode)
            : base(stream, (System.IO.Compression.CompressionMode) mode)
        {
        }
    }
}
