/*
 * Wraps the ComponentAce zlib port for compressing whole buffers. Zip.Compress deflates at level 9
 * into a buffer sized for the worst case and trims the result to the reported length.
 * Zip.Uncompress first inflates through a small scratch buffer only to measure the output, then
 * inflates again into an array of exactly that size.
 */
using System;
using ComponentAce.Compression.Libs.zlib;

public class xd_zlib
{
    public static class Zip
    {
        /// <summary>
        /// 解压缩
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] Uncompress(byte[] data)
        {
            // A corrupt stream gives -1, and allocating an array of that size throws.
            int size = getplainsize(ref data, data.Length, 128);
            byte[] dst = new byte[size];
            uncompress(ref data, data.Length, ref dst, size);
            return dst;
        }


        /// <summary>
        /// 压缩
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] Compress(byte[] data)
        {
            // The bound is n + n/4096 + n/16384 + 64, so 8192 input bytes give 8192 + 2 + 0 + 64 =
            // 8258.
            byte[] tmpdst = new byte[data.Length + (data.Length >> 12) + (data.Length >> 14) + 64];
            int tl;
            tl = compress(ref data, data.Length, ref tmpdst, tmpdst.Length, 9);
            // A negative zlib status becomes an empty array.
            if (tl < 0)
            {
                tl = 0;
            }
            byte[] dst = new byte[tl];
            Buffer.BlockCopy(tmpdst, 0, dst, 0, tl);
            return dst;
        }
    }

    public static int compress(ref byte[] src, int ssize, ref byte[] dst, int dsize, int level = -1)
    {
        int err = 0;
        ZStream z = new ZStream();

        err = z.deflateInit(level);

        z.next_in = src;
        z.next_in_index = 0;
        z.avail_in = ssize;
        z.next_out = dst;
        z.next_out_index = 0;
        z.avail_out = dsize;

        err = z.deflate(zlibConst.Z_FINISH);
        // Z_FINISH must complete the stream in one call. Otherwise the status is returned instead
        // of a length, so 0 can also mean the output buffer filled first.
        if (err != zlibConst.Z_STREAM_END)
        {
            z.deflateEnd();
            return err;
        }
        err = (int)z.total_out;
        z.deflateEnd();
        return err;
    }

    public static int uncompress(ref byte[] src, int ssize, ref byte[] dst, int dsize)
    {
        int err = 0;
        ZStream z = new ZStream();

        err = z.inflateInit();

        z.next_in = src;
        z.next_in_index = 0;
        z.avail_in = ssize;
        z.next_out = dst;
        z.next_out_index = 0;
        z.avail_out = dsize;

        err = z.inflate(zlibConst.Z_FINISH);
        if (err != zlibConst.Z_STREAM_END)
        {
            z.inflateEnd();
            return err;
        }
        err = (int)z.total_out;
        z.inflateEnd();
        return err;
    }

    public static int getplainsize(ref byte[] src, int ssize, int tsize = 128)
    {
        byte[] tmp = new byte[tsize];
        int err = 0, size = 0;
        ZStream z = new ZStream();

        err = z.inflateInit();

        z.next_in = src;
        z.next_in_index = 0;
        z.avail_in = ssize;

        while (true)
        {
            // The output window is reset each pass so the scratch buffer is reused, while
            // total_out keeps counting. For example, 300 plain bytes take passes of 128, 128 and
            // 44.
            z.next_out = tmp;
            z.next_out_index = 0;
            z.avail_out = tmp.Length;
            err = z.inflate(zlibConst.Z_NO_FLUSH);
            if (err == zlibConst.Z_STREAM_END)
            {
                break;
            }
            if (err != zlibConst.Z_OK)
            {
                z.inflateEnd();
                return -1;
            }
        }
        size = (int)z.total_out;
        z.inflateEnd();
        return size;
    }
}
