/*
 * Bundles three independent utilities: a nibble-level scrambler for byte buffers with header
 * offsets and little-endian writers (msger), a random generator whose state is one shared static
 * (xd_rand), and two profiling helpers. msger splits bytes into 4-bit nibbles, runs two rounds of
 * table substitution keyed by a second nibble array, and packs the nibbles back in place; decoding
 * runs the steps in reverse with the other table. TinyPerf times a using block and logs the
 * elapsed time on Dispose. ILPerf counters are fetched by index from the ILPerfMgr singleton,
 * timed between Mark and PostMark, chained into a per-tick list, and written out by OnDump.
 */
using System;
using UnityEngine;
public class msger
{
    //--- mask_t、encrypt 加密 1，compress  压缩：2，inter_svr：4
    const int mask_t_encrypt = 1;
    const int mask_t_compress = 2;
    const int mask_t_intersvr = 4;
    const int mask_t_no_encrypt = 16;

    //--- 数据封包中各种数据的偏移位置
    const int _pos_len = 0;
    const int _pos_mask = 4;
    const int _pos_type = 5;
    const int _pos_clidx = 6;
    const int _pos_cmd = 10;
    const int _pos_param = 12;
    const int _pos_seq0 = 16;
    const int _pos_t = 20;
    const int _pos_seq = 24;
    const int _pos_crc = 28;
    const int _pos_data = 32;
    const int _hdrlen = 32;
    public const int _hdr_en_len = 12;
    //------------------------------------
    //write value to byte[offset, offset + 4]
    private static void WriteInt(int offset, uint value, byte[] bytes)
    {
        bytes[offset + 3] = (byte)((value >> 24) & 0xFF);
        bytes[offset + 2] = (byte)((value >> 16) & 0xFF);
        bytes[offset + 1] = (byte)((value >> 8) & 0xFF);
        bytes[offset + 0] = (byte)(value & 0xFF);
    }
    //write value to byte[offset, offset + 2]
    private static void WriteShort(int offset, ushort value, byte[] bytes)
    {
        // Also little-endian: 0xABCD puts CD at offset and AB at offset + 1.
        bytes[offset + 1] = (byte)((value >> 8) & 0xFF);
        bytes[offset + 0] = (byte)(value & 0xFF);
    }
    //write value to byte[offset]
    private static void WriteByte(int offset, byte value, byte[] bytes)
    {
        bytes[offset + 0] = value;
    }
    //copy source to byte[offset,...]
    private static void WriteBytes(byte[] source, int offset, byte[] target)
    {
        // Copies all of source, so target needs room for offset + source.Length bytes.
        for (int cnt = 0; cnt < source.Length; ++cnt)
        {
            target[offset + cnt] = source[cnt];
        }
    }
    /// <summary>
    /// Whole seconds since the Unix epoch in UTC, truncated to uint.
    /// </summary>
    private static uint GetTime()
    {
        return (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
    }

	/// <summary>
	/// Expands _len bytes from _idx into a new array of 2*_len nibbles, high first: 0xA7 becomes
	/// 0x0A, 0x07. Each value is 0..15, which keeps a two-nibble table index within 0..255.
	/// </summary>
	private static byte[] bit8_to_bit4array_with_idx(byte[] _buf, int _idx, int _len)
	{
		byte[] ret_arr = new byte[_len*2];
		int ret_idx = 0;
		for(int i=0; i<_len; ++i)
		{
			ret_arr[ret_idx++] = (byte)(_buf[_idx] >> 4);
			ret_arr[ret_idx++] = (byte)(_buf[_idx] & 0x0f);
			++_idx;
		}
		return ret_arr;
	}

    private static byte[] bit8_to_bit4array(byte[] _buf)
    {
       return bit8_to_bit4array_with_idx(_buf, 0, _buf.Length);
    }

	/// <summary>
	/// Inverse of the split: packs nibble pairs into bytes written from _rst[_idx]. _buf length
	/// must be even and _rst must hold _buf.Length / 2 bytes from _idx.
	/// </summary>
	private static void bit4_to_bit8array_nonew(byte[] _buf, byte[] _rst, int _idx)
	{
        int len = _buf.Length;
        for (int i = 0; i < len; i += 2)
        {
            _rst[_idx ++] = (byte)((_buf[i] << 4) + _buf[i + 1]);
        }
	}

    private static byte[] bit4_to_bit8array(byte[] _buf)
    {
        var _len = _buf.Length;
        byte[] rst_array = new byte[_len / 2];
		bit4_to_bit8array_nonew(_buf, rst_array, 0);
        return rst_array;
    }
    /// <summary>
    /// Substitutes nibbles in place. Each step XORs nibbles idx and idx+1 with the next two key
    /// nibbles, joins them into an index into m_e, and splits the result back into those positions.
    /// Because nibble idx+1 is rewritten and then reused by the next step, changes ripple forward;
    /// the final step pairs the last nibble with nibble 0 to close the chain. Expects a non-empty
    /// _src and an even-length key.
    /// </summary>
    private static void _4bit_encode(byte[] _src, byte[] _key)
    {
        int _idx = 0;
        int _src_len = _src.Length;
        int _key_len = _key.Length;
        int _key_idx = 0;
        int _rst = 0;

        for (; _idx < _src_len - 1; ++_idx)
        {
            _rst = m_e[((_src[_idx] ^ _key[_key_idx]) << 4) + (_src[_idx + 1] ^ _key[_key_idx + 1])];
            _src[_idx] = (byte)(_rst >> 4);
            _src[_idx + 1] = (byte)(_rst & 0xf);
            _key_idx += 2;
            if (_key_idx >= _key_len)
            {
                _key_idx = 0;
            }
        }
        // After the loop _idx is n-1 and _key_idx is 2*(n-1) modulo the key length; _4bit_decode
        // recomputes this position to undo this step first.
        _rst = m_e[((_src[_idx] ^ _key[_key_idx]) << 4) + (_src[0] ^ _key[_key_idx + 1])];
        _src[_idx] = (byte)(_rst >> 4);
        _src[0] = (byte)(_rst & 0xf);
    }
    /// <summary>
    /// Two full rounds over _len bytes of _dat from _idx, keyed by _klen bytes of _key from _kidx.
    /// With _change_key, the key nibbles are then encoded using the encoded data as their key and
    /// written back into _key from offset 0, so the next call uses a key derived from this output.
    /// </summary>
    private static void encode2_with_idx(byte[] _dat, int _idx, int _len, byte[] _key, int _kidx, int _klen, bool _change_key)
    {
        var _darr = bit8_to_bit4array_with_idx(_dat, _idx, _len);
        var _karr = bit8_to_bit4array_with_idx(_key, _kidx, _klen);

        _4bit_encode(_darr, _karr);
        _4bit_encode(_darr, _karr);
        if (_change_key)
        {
            _4bit_encode(_karr, _darr);
			bit4_to_bit8array_nonew(_karr, _key, 0);
        }

		bit4_to_bit8array_nonew(_darr, _dat, _idx);
    }

    private static void encode2(byte[] _dat, byte[] _key, bool _change_key = false)
    {
        encode2_with_idx(_dat, 0, _dat.Length, _key, 0, _key.Length, _change_key);
    }
	/// <summary>
	/// Keys with the whole m_d table and leaves it unchanged; passing true would overwrite the
	/// start of m_d, the table _4bit_decode reads.
	/// </summary>
	public static void encode2_easy(byte[] _dat, int _idx, int _len)
	{
		encode2_with_idx(_dat, _idx, _len, m_d, 0, m_d.Length, false);
    }

    /// <summary>
    /// Keys with 8 bytes of m_d from _clidx, so _clidx can be at most m_d.Length - 8.
    /// </summary>
    private static void encode2_with_clidx(byte[] _dat, int _idx, int _len, int _clidx)
    {
        encode2_with_idx(_dat, _idx, _len, m_d, _clidx, 8, false);
    }

    /// <summary>
    /// Walks the encode steps backwards: first the wrap-around pair (last nibble, nibble 0), then
    /// pairs (n-2, n-1) down to (0, 1). Each looks up m_d with the current two nibbles and XORs
    /// with that step's key nibbles. The key index steps back by two and wraps to key length minus
    /// 2.
    /// </summary>
    private static void _4bit_decode(byte[] _src, byte[] _key)
    {
        var _src_len = _src.Length;
        var _key_len = _key.Length;
        int _idx = _src_len - 1;
        // Example: 4 data bytes give n = 8 nibbles; with a 16-nibble key the start is (16 - 2) %
        // 16 = 14, the pair the final encode step used.
        int _key_idx = (_src_len * 2 - 2) % _key_len;
        int _rst = m_d[(_src[_idx] << 4) + _src[0]];
        _src[_idx] = (byte)((_rst >> 4) ^ _key[_key_idx]);
        _src[0] = (byte)((_rst & 0xf) ^ _key[_key_idx + 1]);

        for (_idx = _src_len - 2; _idx >= 0; --_idx)
        {
            _key_idx -= 2;
            if (_key_idx < 0)
            {
                _key_idx = _key_len - 2;
            }
            _rst = m_d[(_src[_idx] << 4) + _src[_idx + 1]];

            _src[_idx] = (byte)((_rst >> 4) ^ _key[_key_idx]);
            _src[_idx + 1] = (byte)((_rst & 0xf) ^ _key[_key_idx + 1]);
        }
    }

   /// <summary>
   /// The key update runs before decoding, so it is keyed by the still-encoded data, the same
   /// nibbles encode2_with_idx used after its rounds, and both sides derive the same new key. A
   /// copy is encoded so that _karr still holds the old key for the two decode rounds.
   /// </summary>
   private static void decode2_with_idx(byte[] _dat, int _idx, int _len, byte[] _key, int _kidx, int _klen, bool _change_key)
    {
        var _darr = bit8_to_bit4array_with_idx(_dat, _idx, _len);
        var _karr = bit8_to_bit4array_with_idx(_key, _kidx, _klen);
        if (_change_key)
        {
			var bak_arr = new byte[_karr.Length];
			WriteBytes(_karr, 0, bak_arr);
			_4bit_encode(bak_arr, _darr);
			bit4_to_bit8array_nonew(bak_arr, _key, 0);
        }

        _4bit_decode(_darr, _karr);
        _4bit_decode(_darr, _karr);

		bit4_to_bit8array_nonew(_darr, _dat, _idx);
    }
    private static void decode2(byte[] _dat, byte[] _key, bool _change_key = false)
    {
        decode2_with_idx(_dat, 0, _dat.Length, _key, 0, _key.Length, _change_key);
    }
	/// <summary>
	/// Must get the same slice bounds that were passed to encode2_easy.
	/// </summary>
	public static void decode2_easy(byte[] _dat, int _idx, int _len)
	{
		decode2_with_idx(_dat, _idx, _len, m_d, 0, m_d.Length, false);
	}

    /// <summary>
    /// Logs a UTF-8 string before encoding, after encoding and after decoding; both calls key with
    /// m_d and the default _change_key of false, so m_d is not rewritten.
    /// </summary>
    public static void Test(string dat, string key)
    {
        var d = System.Text.Encoding.UTF8.GetBytes(dat);
        var k = System.Text.Encoding.UTF8.GetBytes(key);
        var bak = new byte[k.Length];
        WriteBytes(k, 0, bak);
        Debug.Log("before en:" + System.Text.Encoding.ASCII.GetString(d));

        encode2(d, m_d);

        Debug.Log("after en:" + System.Text.Encoding.ASCII.GetString(d));
        decode2(d, m_d);

        Debug.Log("after de:" + System.Text.Encoding.ASCII.GetString(d));
        Debug.Log("str:" + System.Text.Encoding.UTF8.GetString(d));
    }
    /// <summary>
    /// Encode table, indexed by a byte built from two nibbles; editing it or m_d changes both the
    /// encoded output and what decoding restores.
    /// </summary>
    private static byte[] m_e = new byte[] { 81, 69, 36, 59, 24, 127, 101, 42, 9, 245, 181, 47, 98, 100, 118, 68, 58, 43, 72, 40, 90, 135, 27, 80, 221, 64, 180, 140, 155, 119, 110, 56, 103, 51, 111, 175, 205, 130, 169, 44, 52, 87, 46, 162, 143, 49, 182, 133, 66, 197, 161, 83, 241, 31, 2, 92, 208, 191, 62, 70, 136, 202, 0, 77, 71, 167, 173, 189, 125, 166, 88, 154, 102, 105, 176, 128, 132, 107, 206, 225, 97, 159, 122, 120, 177, 145, 39, 109, 172, 108, 91, 190, 216, 19, 156, 151, 99, 203, 212, 179, 104, 170, 210, 214, 113, 114, 163, 41, 226, 168, 124, 126, 244, 201, 131, 251, 232, 134, 220, 217, 129, 188, 17, 116, 219, 138, 25, 8, 198, 234, 250, 178, 218, 139, 246, 171, 148, 186, 184, 152, 233, 222, 157, 28, 79, 144, 211, 73, 164, 215, 158, 255, 253, 165, 1, 5, 85, 121, 86, 192, 141, 249, 252, 230, 18, 229, 174, 12, 207, 123, 199, 204, 236, 112, 32, 240, 227, 183, 7, 21, 228, 196, 224, 22, 223, 35, 53, 26, 235, 248, 243, 238, 6, 54, 213, 76, 93, 14, 50, 247, 142, 60, 96, 200, 55, 242, 15, 185, 150, 231, 37, 16, 45, 30, 89, 187, 10, 13, 48, 239, 34, 137, 153, 84, 194, 23, 61, 117, 146, 237, 78, 57, 74, 254, 3, 63, 95, 94, 67, 38, 193, 115, 209, 33, 4, 147, 160, 11, 149, 29, 106, 82, 195, 20, 65, 75 };
    /// <summary>
    /// Decode table that also serves as key bytes for encode2_easy, decode2_easy and
    /// encode2_with_clidx, so any change affects both roles.
    /// </summary>
    private static byte[] m_d = new byte[] { 62, 154, 54, 234, 244, 155, 192, 178, 127, 8, 216, 247, 167, 217, 197, 206, 211, 122, 164, 93, 253, 179, 183, 225, 4, 126, 187, 22, 143, 249, 213, 53, 174, 243, 220, 185, 2, 210, 239, 86, 19, 107, 7, 17, 39, 212, 42, 11, 218, 45, 198, 33, 40, 186, 193, 204, 31, 231, 16, 3, 201, 226, 58, 235, 25, 254, 48, 238, 15, 1, 59, 64, 18, 147, 232, 255, 195, 63, 230, 144, 23, 0, 251, 51, 223, 156, 158, 41, 70, 214, 20, 90, 55, 196, 237, 236, 202, 80, 12, 96, 13, 6, 72, 32, 100, 73, 250, 77, 89, 87, 30, 34, 173, 104, 105, 241, 123, 227, 14, 29, 83, 157, 82, 169, 110, 68, 111, 5, 75, 120, 37, 114, 76, 47, 117, 21, 60, 221, 125, 133, 27, 160, 200, 44, 145, 85, 228, 245, 136, 248, 208, 95, 139, 222, 71, 28, 94, 142, 150, 81, 246, 50, 43, 106, 148, 153, 69, 65, 109, 38, 101, 135, 88, 66, 166, 35, 74, 84, 131, 99, 26, 10, 46, 177, 138, 207, 137, 215, 121, 67, 91, 57, 159, 240, 224, 252, 181, 49, 128, 170, 203, 113, 61, 97, 171, 36, 78, 168, 56, 242, 102, 146, 98, 194, 103, 149, 92, 119, 132, 124, 118, 24, 141, 184, 182, 79, 108, 176, 180, 165, 163, 209, 116, 140, 129, 188, 172, 229, 191, 219, 175, 52, 205, 190, 112, 9, 134, 199, 189, 161, 130, 115, 162, 152, 233, 151 };

}

/// <summary>
/// xd_rand　伪随机数,　方便和　C#　C++导出的文件同步
/// 
/// _srand(), _rand()
/// </summary>
public class xd_rand
{
    /// <summary>
    /// One static state for every method here; calls from anywhere interleave into one sequence,
    /// and g_srand resets it.
    /// </summary>
    private static uint g_next = 1;

    public xd_rand()
    {
    }

    public static void g_srand(uint seed)
    {
        g_next = seed;
    }
    public static uint g_seed
    {
        get { return g_next; }
    }

    /// <summary>
    /// State wraps modulo 2^32; bits 16..30 give 0..32767, which is reduced into [min, max). From
    /// seed 1 the state is 1103527590, giving 16838, and with min 0, max 100 the result is 38. If
    /// max &lt;= min the divisor becomes 1 and min is returned.
    /// </summary>
    public static int g_rand(int min, int max)
    {
        g_next = g_next * 1103515245 + 12345;
		int ret = (int)(g_next / 65536) % 32768;
		ret = min + ret % Mathf.Max(max - min, 1);
		return ret;
    }

	/// <summary>
	/// Uses the same state: the uint product may wrap before % 233280, and the state left below
	/// 233280 also feeds later g_rand calls. The fraction is in [0, 1), and the cast truncates
	/// toward zero.
	/// </summary>
	public static int g_rand2(int min, int max)
	{
		g_next = (g_next * 9301 + 49297) % 233280;
		float _r = (float)(g_next / 233280.0);
		return (int)(min + (_r) * (max - min));
	}

    /// <summary>
    /// Maps min onto a 0..32768 grid scaled by max, draws there and scales back. For min 0.5, max
    /// 2: _min_I = 8192, the draw is 8192..32767, and the result is 0.5 to about 1.99994. Assumes
    /// max is nonzero.
    /// </summary>
    static public float g_rand(float min, float max)
    {
		int _min_I = Mathf.CeilToInt(1.0f * min*32768/ max);
		return g_rand(_min_I, 32768) * max / 32768.0f;
    }

	/// <summary>
	/// Draws 1..9999 and also returns it through rst0; the float is 0.0001..0.9999.
	/// </summary>
	static public float g_rand_10kf(ref int rst0)
	{
		var _rst_I = g_rand(1, 10000);
		rst0 = _rst_I;
		return _rst_I / 10000.0f;
	}

	/// <summary>
	/// Centers the 0..32767 draw on 16384, giving -range up to range * 16383 / 16384.
	/// </summary>
	static public float g_float_range(float range)
	{
		int _f = g_rand(0, 32768);
		return (_f - 16384.0f) * range / 16384.0f;
	}
	/// <summary>
	/// Result is 0 up to range * 32767 / 32768.
	/// </summary>
	static public float g_float0(float range)
	{
		int _f = g_rand(0, 32768);
		return _f * range / 32768.0f;
	}
}

namespace Waste {

/// <summary>
/// Construction takes a timestamp and Dispose logs the elapsed time. A disabled instance has a null
/// name, so Dispose returns without logging.
/// </summary>
public struct TinyPerf : IDisposable
{
	private string m_name;
	private long m_tick;

	public TinyPerf(string name, bool enable = true)
	{
		if (!enable)
		{
			m_name = null;
			m_tick = 0;
		}
		else
		{
			m_name = name;
			m_tick = GetTick();
		}
	}

	public TinyPerf(string prefix, string name, bool enable = true)
	{
		if (!enable)
		{
			m_name = null;
			m_tick = 0;
		}
		else
		{
			m_name = prefix + name;
			m_tick = GetTick();
		}
	}

	public static long freq = System.Diagnostics.Stopwatch.Frequency;
	/// <summary>
	/// Nanoseconds per Stopwatch tick.
	/// </summary>
	public static double cpu_factor = 1.0e9 / freq;

	public static long GetTick()
	{
		return System.Diagnostics.Stopwatch.GetTimestamp();
	}

	/// <summary>
	/// Every Dispose writes into this one buffer, so the whole message including the name must fit
	/// in 256 chars.
	/// </summary>
	private static char[] g_cachedata = new char[256];
	/// <summary>
	/// Each unit shows the full time, not a remainder: 2.5 ms is written as 2ms(2500us,2500000ns).
	/// </summary>
	static int fill_tick(char[] d, int index, long t)
	{
		long ft = (long)(t * cpu_factor);
		index = fill_int(d, index, ft / 1000000);
		index = fill_text(d, index, "ms(");
		index = fill_int(d, index, ft / 1000);
		index = fill_text(d, index, "us,");
		index = fill_int(d, index, ft);
		index = fill_text(d, index, "ns)");
		return index;
	}

	/// <summary>
	/// Writes digits least significant first, then reverses them: 305 goes in as 5,0,3 and is
	/// swapped to 305. The do-while writes "0" for zero. Returns the index after the last digit.
	/// </summary>
	static int fill_int(char[] d, int index, long v)
	{
		int len = 0;
		do
		{
			d[index + len] = (char)('0' + (int)(v%10));
			v /= 10;
			len++;
		} while (v > 0);
		for (int j = 0, idx=len/2; j < idx; j++)
		{
			char t = d[index+j];
			d[index+j] = d[index+len-j-1];
			d[index+len-j-1] = t;
		}
		return index+len;
	}

	static int fill_text(char[] d, int index, string v)
	{
		int len = v.Length;
		for (int i = 0; i < len; i++)
		{
			d[index+i] = v[i];
		}
		return index+len;
	}

	public void Dispose()
	{
		if (m_name == null)
			return;

		long t = GetTick() - m_tick;
		int index = 0;
		char[] cache = g_cachedata;
		index = fill_text(cache, index, "Perf [");
		index = fill_text(cache, index, m_name);
		index = fill_text(cache, index, "] : ");
		index = fill_tick(cache, index, t);
		string text = new string(cache, 0, index);
		UnityEngine.Debug.Log(text);
		return;
	}
}

/// <summary>
/// Instruction Level Performance
/// </summary>
public class ILPerf
{
	public string perf_name;

	public ILPerf()
	{
	}

	/// <summary>
	/// Resets only the nesting depth; counts and times stay until the first Mark of a new tick.
	/// </summary>
	public void Clear()
	{
		this.perf_level = 0;
	}

	/// <summary>
	/// Appends one tab-separated row: name, percent of mDeltaTick to four decimals, count, deepest
	/// nesting, last and total microseconds. A zero mDeltaTick becomes 1. The percent divides raw
	/// Stopwatch ticks by mDeltaTick, so both must be in the same units.
	/// </summary>
	public void Dump(System.Text.StringBuilder builder, long mDeltaTick)
	{
		double percent = this.perf_totaltime;
		mDeltaTick = mDeltaTick == 0 ? 1 : mDeltaTick;
		percent /= mDeltaTick;
		percent *= 100;
		ulong currenttime = 0;
		ulong totaltime = 0;
		currenttime = (ulong)(this.perf_currenttime * TinyPerf.cpu_factor) / 1000;
		totaltime = (ulong)(this.perf_totaltime * TinyPerf.cpu_factor) / 1000;
		var text = string.Format("{0}\t{1}%\t{2}\t{3}\t{4}\t{5}\r\n"
			, this.perf_name
			, percent.ToString("f4")
			, this.perf_count
			, this.perf_maxlevel
			, currenttime
			, totaltime
			);
		builder.Append(text);
	}

	public long perf_timenow;
	public long perf_totaltime;
	public long perf_currenttime;
	public int perf_count;
	public int perf_calltick;
	public int perf_maxlevel;
	public int perf_level;
	public ILPerf perf_next;

	/// <summary>
	/// The first Mark in a new manager Tick resets the stats, links this counter into the manager
	/// list and starts the clock. Later Marks in that tick add to the count; at level 0 they
	/// restart the clock, while nested ones only deepen the level and update maxlevel, so recursion
	/// is timed once by the outer region.
	/// </summary>
	public void Mark()
	{
		if (this.perf_calltick != ILPerfMgr.Tick)
		{
			this.perf_calltick = ILPerfMgr.Tick;
			this.perf_level = 1;
			this.perf_currenttime = 0;
			this.perf_totaltime = 0;
			this.perf_maxlevel = 1;
			this.perf_count = 1;
			this.perf_next = null;
			ILPerfMgr.instance.addLink(this);
		}
		else
		{
			if (this.perf_level == 0)
			{
				this.perf_count++;
				this.perf_level++;
			}
			else
			{
				this.perf_count++;
				this.perf_level++;
				if (this.perf_level > this.perf_maxlevel)
				{
					this.perf_maxlevel = this.perf_level;
				}
				return;
			}
		}
		this.perf_timenow = TinyPerf.GetTick();
	}

	/// <summary>
	/// Only the call that brings the level back to 0 measures, storing the span as currenttime and
	/// adding it to totaltime; calls at level 0 do nothing.
	/// </summary>
	public void OnPostMark()
	{
		if (this.perf_level > 0)
		{
			if ((--this.perf_level) < 1)
			{
				long elapsed = TinyPerf.GetTick() - this.perf_timenow;
				this.perf_currenttime = elapsed;
				this.perf_totaltime += elapsed;
			}
		}
	}
}

/// <summary>
/// Instruction Level Performance Manager
/// </summary>
public class ILPerfMgr
{
	public static int ILPerfMaxCount = 262144;
	/// <summary>
	/// Compared with perf_calltick; bumping it makes each counter reset on its next Mark.
	/// </summary>
	public static int Tick = 1;

	protected ILPerf m_head;
	public int m_ilPerfCount;

	public ILPerfMgr()
	{
	}

	/// <summary>
	/// Set by Create and cleared by OnRelease; the static accessors return null or do nothing while
	/// it is null.
	/// </summary>
	public static ILPerfMgr instance { get; private set; }

	/// <summary>
	/// Pushes onto the front under the lock, so rows dump newest-first.
	/// </summary>
	public void addLink(ILPerf p)
	{
		lock (this)
		{
			if (this.m_head == null)
			{
				this.m_head = p;
			}
			else
			{
				p.perf_next = this.m_head;
				this.m_head = p;
			}
		}
	}

	public static ILPerfMgr Create()
	{
		if (instance == null)
		{
			instance = new ILPerfMgr();
		}
		return instance;
	}

	/// <summary>
	/// Dumps and unlinks every counter, leaving the list empty. A counter is only relinked on its
	/// first Mark after the next OnUpdate, so a second OnDump in the same tick prints nothing for
	/// it.
	/// </summary>
	public void OnDump(System.Text.StringBuilder builder, long tick)
	{
		lock (this)
		{
			while (this.m_head != null)
			{
				this.m_head.Dump(builder, tick);
				ILPerf tmp = this.m_head.perf_next;
				this.m_head.perf_next = null;
				this.m_head = tmp;
			}
		}
	}

	/// <summary>
	/// Drops the list; old nodes keep stale perf_next links until their next Mark clears them.
	/// </summary>
	public void OnUpdate()
	{
		lock (this)
		{
			Tick++;
			m_head= null;
		}
	}

	public static void OnRelease()
	{
		instance = null;
	}

	/// <summary>
	/// Creates the counter on first use, named by its index, and calls Mark, so the caller must
	/// pair it with PostMark. An index at or above ILPerfMaxCount gives null; a negative index
	/// throws from the array access.
	/// </summary>
	private ILPerf _GetILPerfNoneSymbol(int idx)
	{
		if (m_noneSymbolILPerf == null || idx >= ILPerfMaxCount)
		{
			return null;
		}

		ILPerf perf = null;
		bool bDirty = false;
		lock (this)
		{
			perf = m_noneSymbolILPerf[idx];
		}
		if (!bDirty && perf == null)
		{
			perf = new ILPerf();
			perf.perf_name = idx.ToString();
			lock (this)
			{
				this.m_ilPerfCount++;
				m_noneSymbolILPerf[idx] = perf;
			}
		}
		perf.Mark();
		return perf;
	}

	/// <summary>
	/// Sized from ILPerfMaxCount at construction.
	/// </summary>
	public ILPerf[] m_noneSymbolILPerf = new ILPerf[ILPerfMaxCount];

	public static ILPerf GetILPerfNoneSymbol(int idx)
	{
		if (instance == null)
		{
			return null;
		}
		return instance._GetILPerfNoneSymbol(idx);
	}

	/// <summary>
	/// Accepts the null that GetILPerfNoneSymbol returns and does nothing in that case.
	/// </summary>
	public static void PostMark(ILPerf p)
	{
		if (p == null || instance == null)
		{
			return;
		}
		p.OnPostMark();
	}
}

} //end namespace Waste
