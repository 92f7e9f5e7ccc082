using System.Security.Cryptography;

/// <summary>
/// Plain MD5 of a byte array (16 bytes), as xd_challengeresponse_md5 uses it.
/// </summary>
public class xd_md5
{
    public byte[] digest(ref byte[] data)
    {
        return MD5.HashData(data);
    }
}
