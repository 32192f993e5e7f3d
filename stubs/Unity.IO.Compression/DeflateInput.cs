// Stand-in for Unity.IO.Compression's DeflateInput, which the CopyEncoder copied into
// OnlineClientInterface.cs reads: the part of a byte array still to be encoded.
namespace Unity.IO.Compression
{
    internal class DeflateInput
    {
        internal DeflateInput(byte[] buffer, int startIndex, int count)
        {
            Buffer = buffer;
            StartIndex = startIndex;
            Count = count;
        }

        internal byte[] Buffer { get; private set; }
        internal int StartIndex { get; private set; }
        internal int Count { get; private set; }

        internal void ConsumeBytes(int n)
        {
            StartIndex += n;
            Count -= n;
        }
    }
}
