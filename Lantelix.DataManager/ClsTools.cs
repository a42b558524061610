/*
 * Static helpers that DataString uses for hashing and Base64. ToSHA1 returns the 20-byte SHA-1
 * digest, To64 stores Base64 text as one byte per character, and From64 reverses that.
 */
using System;
using System.Security.Cryptography;

namespace Lantelix.DataManager
{
    class ClsTools
    {
        public static byte[] ToSHA1(byte[] Input)
        {
            HashAlgorithm maSha1 = new SHA1Managed();
            return maSha1.ComputeHash(Input);
        }
        public static byte[] From64(byte[] Input)
        {
            if (Input.Length == 0) return new byte[0];
            char[] Inputbase64 = new char[Input.Length];
            int lentrail = 0;
            for (int i = 0; i < Inputbase64.Length; i++)
            {
                // Zero bytes are dropped wherever they occur and later bytes move forward to fill
                // the gap. For example, "QQ==" followed by two zero bytes decodes to 0x41.
                if (Input[i] == 0)
                    lentrail++;
                else
                    Inputbase64[i - lentrail] = (char)Input[i];
            }
            return System.Convert.FromBase64CharArray(Inputbase64, 0, Inputbase64.Length - lentrail);
        }
        public static byte[] To64(byte[] Input)
        {
            char[] base64 = System.Convert.ToBase64String(Input).ToCharArray();
            byte[] Outputbase64;
            Outputbase64 = new byte[base64.Length];
            for (int i = 0; i < Outputbase64.Length; i++)
                Outputbase64[i] = (byte)base64[i];
            return Outputbase64;

        }
    }
}
