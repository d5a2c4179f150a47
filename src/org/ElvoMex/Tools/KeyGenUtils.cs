/*
 * Converts byte strings to lowercase hex and back; the reverse accepts either case and throws
 * FormatException on odd length or non-hex characters.
 */
using System;
using Google.Protobuf;

namespace org.ElvoMex.Tools
{
    public static class KeyGenUtils
    {
        public static string ToKeyString(this ByteString bytes)
        {
            return Convert.ToHexStringLower(bytes.ToByteArray());
        }

        public static byte[] StringToByteArray(this string hex)
        {
            return Convert.FromHexString(hex);
        }
    }
}
