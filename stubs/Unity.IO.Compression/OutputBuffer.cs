// Stand-in for Unity.IO.Compression's OutputBuffer, which the CopyEncoder copied into
// OnlineClientInterface.cs writes to: bits (lowest first, as deflate packs them) and bytes into a
// byte array.
using System;

namespace Unity.IO.Compression
{
    internal class OutputBuffer
    {
        readonly byte[] buffer;
        int end;
        uint bitBuffer;
        int bitCount;

        internal OutputBuffer(byte[] buffer)
        {
            this.buffer = buffer;
        }

        internal int FreeBytes
        {
            get { return buffer.Length - end; }
        }

        // The bytes that the bits not yet flushed will take.
        internal int BitsInBuffer
        {
            get { return (bitCount + 7) / 8; }
        }

        internal void WriteBits(int n, uint bits)
        {
            bitBuffer |= bits << bitCount;
            bitCount += n;
            for (; bitCount >= 8; bitCount -= 8, bitBuffer >>= 8)
                buffer[end++] = (byte) bitBuffer;
        }

        internal void FlushBits()
        {
            if (bitCount > 0)
                buffer[end++] = (byte) bitBuffer;
            bitBuffer = 0;
            bitCount = 0;
        }

        internal void WriteBytes(byte[] bytes, int offset, int count)
        {
            Array.Copy(bytes, offset, buffer, end, count);
            end += count;
        }

        internal void WriteUInt16(ushort value)
        {
            buffer[end++] = (byte) value;
            buffer[end++] = (byte) (value >> 8);
        }
    }
}
