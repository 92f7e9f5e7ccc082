// Stand-in for ComponentAce.Compression.Libs.zlib (ZStream, zlibConst): hands on to System.IO.Compression.ZLibStream.
using System;
using System.IO;
using System.IO.Compression;

namespace ComponentAce.Compression.Libs.zlib
{
    public static class zlibConst
    {
        public const int Z_NO_FLUSH = 0;
        public const int Z_FINISH = 4;
        public const int Z_OK = 0;
        public const int Z_STREAM_END = 1;
    }

    /// <summary>
    /// A zlib stream over the caller's buffers: next_in/avail_in are taken in whole on each call,
    /// output goes to next_out/avail_out; what does not fit waits for the next call.
    /// </summary>
    public class ZStream
    {
        const int Z_STREAM_ERROR = -2, Z_DATA_ERROR = -3, Z_BUF_ERROR = -5;

        public byte[] next_in;
        public int next_in_index;
        public int avail_in;
        public byte[] next_out;
        public int next_out_index;
        public int avail_out;
        /// <summary>
        /// The library's ZStream also carries total_in and msg, and this stub has neither.
        /// </summary>
        public long total_out;

        ZLibStream zs;
        MemoryStream packed;        // deflate: compressed bytes, handed out from packedPos
        int packedPos;
        Feed feed;                  // inflate: compressed bytes not yet read by the decoder
        byte[] plain;               // inflate: decoded bytes not yet handed out
        int plainPos, plainCount;
        bool ended;

        public int deflateInit(int level)
        {
            packed = new MemoryStream();
            packedPos = 0;
            zs = new ZLibStream(packed, new ZLibCompressionOptions { CompressionLevel = level }, true);
            ended = false;
            return zlibConst.Z_OK;
        }

        public int deflate(int flush)
        {
            if (packed == null)
                return Z_STREAM_ERROR;
            // Once Z_FINISH has disposed the compressor, any further input makes this write throw
            // ObjectDisposedException, whereas the library's deflate reports an error code.
            bool progress = TakeInput(zs);
            if (flush == zlibConst.Z_FINISH && !ended)
            {
                zs.Dispose();
                ended = true;
            }
            int n = (int)Math.Min(avail_out, packed.Length - packedPos);
            Buffer.BlockCopy(packed.GetBuffer(), packedPos, next_out, next_out_index, n);
            packedPos += n;
            Put(n);
            if (ended && packedPos == packed.Length)
                return zlibConst.Z_STREAM_END;
            return progress || n > 0 ? zlibConst.Z_OK : Z_BUF_ERROR;
        }

        public int deflateEnd()
        {
            zs?.Dispose();
            zs = null;
            packed = null;
            return zlibConst.Z_OK;
        }

        public int inflateInit()
        {
            feed = new Feed();
            zs = new ZLibStream(feed, CompressionMode.Decompress, true);
            plain = new byte[8192];
            plainPos = plainCount = 0;
            ended = false;
            return zlibConst.Z_OK;
        }

        public int inflate(int flush)
        {
            if (feed == null)
                return Z_STREAM_ERROR;
            bool progress = TakeInput(feed);
            while (true)
            {
                if (plainPos == plainCount && !ended)
                {
                    feed.starved = false;
                    try
                    {
                        plainCount = zs.Read(plain, 0, plain.Length);
                    }
                    catch (InvalidDataException)
                    {
                        return Z_DATA_ERROR;
                    }
                    plainPos = 0;
                    // The decoder asks for more input only while the stream is unfinished.
                    ended = plainCount == 0 && !feed.starved;
                    if (plainCount == 0 && !ended)
                        break;
                }
                if (ended && plainPos == plainCount)
                    return zlibConst.Z_STREAM_END;
                if (avail_out == 0)
                    break;
                int n = Math.Min(avail_out, plainCount - plainPos);
                Buffer.BlockCopy(plain, plainPos, next_out, next_out_index, n);
                plainPos += n;
                Put(n);
                progress = true;
            }
            return progress && flush != zlibConst.Z_FINISH ? zlibConst.Z_OK : Z_BUF_ERROR;
        }

        public int inflateEnd()
        {
            zs?.Dispose();
            zs = null;
            feed = null;
            return zlibConst.Z_OK;
        }

        bool TakeInput(Stream to)
        {
            if (avail_in <= 0)
                return false;
            to.Write(next_in, next_in_index, avail_in);
            next_in_index += avail_in;
            avail_in = 0;
            return true;
        }

        void Put(int n)
        {
            next_out_index += n;
            avail_out -= n;
            total_out += n;
        }

        /// <summary>Input queue the decoder reads from; notes when it was asked while empty.</summary>
        class Feed : Stream
        {
            readonly MemoryStream q = new MemoryStream();
            long readPos;
            public bool starved;

            public override int Read(byte[] buffer, int offset, int count)
            {
                q.Position = readPos;
                int n = q.Read(buffer, offset, count);
                readPos += n;
                starved |= n == 0;
                return n;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                q.Position = q.Length;
                q.Write(buffer, offset, count);
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}
