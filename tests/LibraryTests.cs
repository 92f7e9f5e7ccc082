/*
 * Checks the library routines on their own, without starting the game: zlib output against .NET's
 * ZLibStream and its error codes, the challenge-response digest against HMACMD5, in-place encode
 * and decode, the seeded random numbers, the object pool and the performance dump.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Waste;
using Xunit;

public class LibraryTests
{
    [Fact]
    public void ZipWritesAndReadsStandardZlib()
    {
        var text = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("packet body 0123456789abcdef ", 256)).Substring(0, 128 * 40));
        var packed = xd_zlib.Zip.Compress(text);
        var outp = new MemoryStream();
        // Decoding with ZLibStream shows that Compress writes the standard zlib format;
        // getplainsize then reads back the 5120-byte plain size.
        using (var z = new ZLibStream(new MemoryStream(packed), CompressionMode.Decompress)) z.CopyTo(outp);
        Assert.Equal(text, outp.ToArray());
        Assert.Equal(text, xd_zlib.Zip.Uncompress(packed));
        Assert.Equal(text.Length, xd_zlib.getplainsize(ref packed, packed.Length, 128));

        // Random bytes, seeded so that runs repeat, barely compress, so both .NET's output and the
        // round trip are checked on data that gets no smaller.
        var noise = new byte[100000];
        new Random(5).NextBytes(noise);
        var ms = new MemoryStream();
        using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true)) z.Write(noise);
        Assert.Equal(noise, xd_zlib.Zip.Uncompress(ms.ToArray()));
        Assert.Equal(noise, xd_zlib.Zip.Uncompress(xd_zlib.Zip.Compress(noise)));
    }

    [Fact]
    public void ZlibReportsBadInput()
    {
        var packed = xd_zlib.Zip.Compress(Encoding.ASCII.GetBytes(new string('x', 3000)));
        // Packed data cut short by two bytes yields -1, and a 100-byte output buffer is too small
        // for 3000 bytes, which gives a negative result.
        Assert.Equal(-1, xd_zlib.getplainsize(ref packed, packed.Length - 2));
        var small = new byte[100];
        Assert.True(xd_zlib.uncompress(ref packed, packed.Length, ref small, small.Length) < 0);
        var bad = (byte[])packed.Clone();
        // Flipping a bit in the last byte spoils the Adler-32 checksum that ends a zlib stream.
        bad[bad.Length - 1] ^= 1;
        Assert.Equal(-1, xd_zlib.getplainsize(ref bad, bad.Length));
    }

    [Fact]
    public void ChallengeResponseIsHmacMd5()
    {
        var key = Enumerable.Repeat((byte)0x0b, 16).ToArray();
        var msg = Encoding.ASCII.GetBytes("Hi There");
        Assert.Equal("9294727a3638bb1c13f48ef8158bfc9d", Convert.ToHexStringLower(new xd_challengeresponse_md5(ref key).digest(ref msg)));
        // An 80-byte key is longer than MD5's 64-byte block, so HMAC hashes the key first. Calling
        // digest twice shows that the object can be reused.
        var longKey = Enumerable.Range(0, 80).Select(i => (byte)i).ToArray();
        var cr = new xd_challengeresponse_md5(ref longKey);
        var expect = new HMACMD5(longKey).ComputeHash(msg);
        Assert.Equal(expect, cr.digest(ref msg));
        Assert.Equal(expect, cr.digest(ref msg));
    }

    [Fact]
    public void MsgerRestoresEncodedRange()
    {
        foreach (int len in new[] { 1, 37, 300 })
        {
            var dat = Enumerable.Range(0, len + 10).Select(i => (byte)(i * 7)).ToArray();
            var orig = (byte[])dat.Clone();
            // Only the len bytes from offset 5 change; the five bytes before and the five after
            // stay as they were, and decode restores all of them.
            msger.encode2_easy(dat, 5, len);
            Assert.Equal(orig.Take(5).Concat(orig.Skip(5 + len)), dat.Take(5).Concat(dat.Skip(5 + len)));
            Assert.NotEqual(orig, dat);
            msger.decode2_easy(dat, 5, len);
            Assert.Equal(orig, dat);
        }
    }

    [Fact]
    public void RandIsDeterministicAndStaysInItsRange()
    {
        xd_rand.g_srand(1);
        Assert.Equal(16838, xd_rand.g_rand(0, 32768));
        xd_rand.g_srand(77);
        var a = Enumerable.Range(0, 2000).Select(_ => xd_rand.g_rand(5, 10)).ToArray();
        // Reseeding with 77 repeats the 2000 draws and ends on the same g_seed, so the sequence
        // depends on g_seed alone. Since 5 and 9 are the extremes, the upper bound 10 is never
        // returned.
        uint seed = xd_rand.g_seed;
        xd_rand.g_srand(77);
        Assert.Equal(a, Enumerable.Range(0, 2000).Select(_ => xd_rand.g_rand(5, 10)));
        Assert.Equal(seed, xd_rand.g_seed);
        Assert.Equal(5, a.Min());
        Assert.Equal(9, a.Max());
        var b = Enumerable.Range(0, 2000).Select(_ => xd_rand.g_rand2(5, 10)).ToArray();
        Assert.Equal(5, b.Min());
        Assert.Equal(9, b.Max());
    }

    class Item { }

    [Fact]
    public void CacheListHandsBackPooledItems()
    {
        var pool = new CacheList<Item>();
        Item a = pool.Get(), b = new Item(), c = new Item();
        pool.Put(a);
        var used = new List<Item> { b, c };
        pool.Put(used);
        Assert.Empty(used);
        // Items come back last in, first out (c, b, a), and the empty pool then makes a new item.
        Assert.Same(c, pool.Get());
        Assert.Same(b, pool.Get());
        Assert.Same(a, pool.Get());
        Assert.NotNull(pool.Get());
    }

    [Fact]
    public void ILPerfDumpsCountsAndMicroseconds()
    {
        Assert.Null(ILPerfMgr.GetILPerfNoneSymbol(7));
        ILPerfMgr.Create().OnUpdate();
        var outer = ILPerfMgr.GetILPerfNoneSymbol(7);
        // The symbol for 7 is marked twice, inner and outer, around a 30 ms sleep. In the
        // tab-separated dump line, column 0 is the id, columns 2 and 3 read 2, and columns 4 and 5
        // carry the same microsecond figure, at least 25000 because of the sleep.
        ILPerfMgr.PostMark(ILPerfMgr.GetILPerfNoneSymbol(7));
        System.Threading.Thread.Sleep(30);
        ILPerfMgr.PostMark(outer);
        var sb = new StringBuilder();
        ILPerfMgr.instance.OnDump(sb, 1);
        ILPerfMgr.OnRelease();
        var cols = sb.ToString().TrimEnd().Split('\t');
        Assert.Equal(new[] { "7", "2", "2" }, new[] { cols[0], cols[2], cols[3] });
        Assert.InRange(long.Parse(cols[4]), 25000, 5000000);
        Assert.Equal(cols[4], cols[5]);
    }
}
