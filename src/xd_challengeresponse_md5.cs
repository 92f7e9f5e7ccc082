/*
 * Computes an HMAC over a message with xd_md5 as the hash and a key copied at construction.
 * hmac_md5 builds 64-byte inner and outer pad blocks from the key and hashes the inner block plus
 * the message. It then hashes the outer block plus that digest.
 */
using System;

public class xd_challengeresponse_md5
{
    private byte[] source;
    public xd_challengeresponse_md5(ref byte[] data)
    {
        source = new byte[data.Length];
        data.CopyTo(source, 0);
    }
    public byte[] digest(ref byte[] data)
    {
        return hmac_md5(data);
    }
    public byte[] hmac_md5(byte[] b_tmp1)
    {
        byte[] tmp1;

        byte[] b_source = new byte[512];
        byte[] b_ipad = new byte[64];
        byte[] b_opad = new byte[64];

        xd_md5 tmpmd5 = new xd_md5();

        for (int i = 0; i < 64; i++)
        {
            b_ipad[i] = 0x36;
            b_opad[i] = 0x5c;
        }

        try
        {
            // A key longer than 64 bytes is replaced by its digest in the field itself, so later
            // calls reuse the hashed key.
            if (source.Length > 64)
            {
                tmpmd5 = new xd_md5();
                source = tmpmd5.digest(ref source);
            }

            // With a key shorter than 64 bytes, the remaining bytes keep 0x36 and 0x5c, which is
            // the same as padding the key with zeros.
            for (int ii = 0; ii < source.Length; ii++)
            {
                b_ipad[ii] = (byte)(source[ii] ^ 0x36);
                b_opad[ii] = (byte)(source[ii] ^ 0x5c);
            }

            tmp1 = adding(b_ipad, b_tmp1);
            tmpmd5 = new xd_md5();
            b_source = tmpmd5.digest(ref tmp1);
            tmp1 = adding(b_opad, b_source);
            tmpmd5 = new xd_md5();
            b_source = tmpmd5.digest(ref tmp1);
            return b_source;
        }
        catch (Exception e)
        {
            throw e;
        }
    }
    public byte[] adding(byte[] a, byte[] b)
    {
        byte[] tmp = new byte[a.Length + b.Length];

        a.CopyTo(tmp, 0);
        b.CopyTo(tmp, a.Length);

        return tmp;
    }
}
