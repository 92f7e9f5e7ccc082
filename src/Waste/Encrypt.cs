/*
 * Scrambles a string's UTF-8 bytes with a per-call key and restores them. EncryptString inverts
 * every byte, then swaps its top and bottom b bits, where b = key % 4 + 1, and keeps the middle
 * bits. It returns the key separately and leaves storing it to the caller. DecryptString takes an
 * array whose first byte is that key, applies the same swap and inversion, which undo themselves,
 * and decodes the rest. TestDecrypt checks the per-byte round trip on random values.
 */
using System;
using System.Text;

namespace Waste
{
    public static class Encrypt
    {
        public static byte EncryptString(ref String text, out Byte[] byteArray)
        {
            byteArray = UTF8Encoding.UTF8.GetBytes(text);
            int len = byteArray.Length;
            if (len <= 0)
            {
                return 0;
            }
            // The key is random per call and returned to the caller; only key % 4 + 1 (a rotate of
            // 1 to 4 bits) matters, and DecryptString expects it as the first byte. It is never 0,
            // which the callers take for "nothing to write".
            byte key = (byte)UnityEngine.Random.Range(1, 252);
            byte bitMoveCnt = (byte)(key % 4 + 1);

            int andKey = 0;
            // Shift binds looser than minus, so this is ((1 << (8 - 2b)) - 1) << b, a mask of the
            // 8 - 2b middle bits: b=1 gives 0x7E, b=2 0x3C, b=3 0x18, b=4 0.
            andKey = (1 << (8 - bitMoveCnt * 2)) - 1 << bitMoveCnt;

            for (int i = 0; i < len; ++i)
            {
                int c = byteArray[i];
                if (c < 0)
                {
                    c &= int.MaxValue;
                    c |= 128;
                }

                c = ~c;
                c &= 255;

                // moveToLeft brings the top b bits down and moveToRight lifts the low b bits up,
                // so with the middle bits this swaps the two ends. Example with b=1 and 'A' 0x41:
                // inverted 0xBE, middle 0x3E, the top bit 1 goes to bit 0 and bit 0 (a 0) goes to
                // bit 7, giving 0x3F.
                int andValue = c & andKey;
                int moveToLeft = c >> (8 - bitMoveCnt);
                int moveToRight = (c << (8 - bitMoveCnt)) & 255;

                int encryptChar = (moveToRight | andValue | moveToLeft);
                byteArray[i] = (byte)encryptChar;
            }
            return key;
        }

        public static void DecryptString(ref Byte[] byteArray, out String text)
        {
            int len = byteArray.Length;
            if (len <= 0)
            {
                text = String.Empty;
                return;
            }
            byte bitMoveCnt = byteArray[0];
            bitMoveCnt = (byte)(bitMoveCnt % 4 + 1);

            int andKey = 0;
            andKey = (1 << (8 - bitMoveCnt * 2)) - 1 << bitMoveCnt;

            for (int i = 1; i < len; ++i)
            {
                int c = byteArray[i];
                if (c < 0)
                {
                    c &= int.MaxValue;
                    c |= 128;
                }

                int andValue = c & andKey;
                int moveToLeft = c >> (8 - bitMoveCnt);
                int moveToRight = (c << (8 - bitMoveCnt)) & 255;

                int encryptChar = (moveToRight | andValue | moveToLeft);
                // The swap is its own inverse and commutes with NOT, so swapping and then
                // inverting restores the byte: with b=1, 0x3F swaps to 0xBE and inverts to 0x41.
                // The array is changed in place.
                encryptChar = ~encryptChar;
                encryptChar &= 255;
                byteArray[i] = (byte)encryptChar;
            }
            try
            {
                // Offset 1 skips the key byte, so a one-byte array decodes to an empty string.
                text = UTF8Encoding.UTF8.GetString(byteArray, 1, len - 1);
            }
            catch (Exception e)
            {
                text = String.Empty;
                FWDebugUtil.LogError("DecryptString Error {0}.", e.ToString());
            }
        }

        public static void TestDecrypt()
        {
            // Each pass picks a key from 0 to 251 and a value from 0 to 254, since Range's int
            // upper bound is exclusive. It encodes and decodes the value the same way as the two
            // methods and logs on any mismatch.
            for (int i = 0; i < 10000; ++i)
            {
                byte key = (byte)UnityEngine.Random.Range(0, 252);
                byte bitMoveCnt = (byte)(key % 4 + 1);

                int andKey = 0;
                andKey = (1 << (8 - bitMoveCnt * 2)) - 1 << bitMoveCnt;

                int c = UnityEngine.Random.Range(0, 255);
                int saveC = c;
                int targetValue = 0;
                if (c < 0)
                {
                    c &= int.MaxValue;
                    c |= 128;
                }

                c = ~c;
                c &= 255;

                int andValue = c & andKey;
                int moveToLeft = c >> (8 - bitMoveCnt);
                int moveToRight = (c << (8 - bitMoveCnt)) & 255;

                targetValue = (moveToRight | andValue | moveToLeft);


                int encryptChar = 0;
                int and   = targetValue & andKey;
                int move1 = targetValue >> (8 - bitMoveCnt);
                int move2 = (targetValue << (8 - bitMoveCnt)) & 255;
                encryptChar = (move2 | and | move1);
                encryptChar = ~encryptChar;
                encryptChar &= 255;

                if (saveC != encryptChar)
                {
                    FWDebugUtil.LogError("DecryptString Error.{0},{1}", key, c);
                }
            }
        }
    }
}
