/*
 * Converts between bytes and Ascii85 text. Encode writes into a caller-supplied char array after a
 * reserved prefix and never emits 'z'. Decode reads a string from a start index into a growable
 * byte array and trims it at the end. AppendGroup is the shared step that range-checks a decoded
 * group and writes its bytes.
 */
using System;

namespace Rebar.Util
{
    /// <summary>
    /// Ascii85: each group of 4 bytes, read as a big-endian number, becomes 5 characters '!'..'u' (base 85, most
    /// significant first); a final group of n &lt; 4 bytes becomes n + 1 characters. Decode also takes 'z' for 4 zero bytes.
    /// </summary>
    public static class Ascii85
    {
        private const int Base = 85;
        private const char FirstChar = '!';

        /// <summary>
        /// Encodes length bytes from offset into chars, after prefixLength characters left free for the caller;
        /// chars is resized to exactly prefixLength plus the encoded length.
        /// </summary>
        public static void Encode(byte[] bytes, int offset, int length, ref char[] chars, int prefixLength)
        {
            int remainder = length % 4;
            // Example: length 10 with prefixLength 2 gives 2 + 2 * 5 + (2 + 1) = 15 characters.
            int charCount = prefixLength + (length / 4) * 5 + (remainder > 0 ? remainder + 1 : 0);
            // The array is kept only when its length already matches exactly; otherwise
            // Array.Resize replaces it, copying existing leading characters such as a prefix the
            // caller wrote.
            if (chars == null || chars.Length != charCount)
            {
                Array.Resize(ref chars, charCount);
            }
            int c = prefixLength;
            for (int i = 0; i < length; i += 4)
            {
                int groupLength = Math.Min(4, length - i);
                uint value = 0;
                for (int j = 0; j < 4; j++)
                {
                    // Missing bytes of a short final group are filled with zeros, so the value is
                    // still a full 32 bits.
                    value = (value << 8) | (j < groupLength ? bytes[offset + i + j] : (byte)0);
                }
                char[] group = new char[5];
                for (int j = 4; j >= 0; j--)
                {
                    group[j] = (char)(FirstChar + (int)(value % Base));
                    value /= Base;
                }
                // Only groupLength + 1 digits are kept; for the single byte 0xFF the digits are
                // 81, 81, 27, 3, 0, and the output is "rr".
                Array.Copy(group, 0, chars, c, groupLength + 1);
                c += groupLength + 1;
            }
        }

        public static byte[] Decode(string text, int start)
        {
            // Starting capacity assumes five characters per four bytes plus one spare group; 'z'
            // input can outgrow it, so both append paths resize.
            byte[] bytes = new byte[((text.Length - start) / 5 + 1) * 4];
            int count = 0;
            int groupLength = 0;
            ulong value = 0;
            for (int i = start; i < text.Length; i++)
            {
                char ch = text[i];
                // 'z' counts only at a group boundary; inside a group it reaches the range check
                // and is rejected, since 'z' lies past 'u'.
                if (ch == 'z' && groupLength == 0)
                {
                    if (count + 4 > bytes.Length)
                    {
                        Array.Resize(ref bytes, bytes.Length * 2 + 4);
                    }
                    // No bytes are written here: new array slots, including those added by
                    // Array.Resize, are already zero.
                    count += 4;
                    continue;
                }
                if (ch < FirstChar || ch >= FirstChar + Base)
                {
                    throw new FormatException("Invalid Ascii85 character '" + ch + "' at " + i);
                }
                value = value * Base + (ulong)(ch - FirstChar);
                // Five digits fill a group of four bytes; value is a ulong because five digits can
                // reach 85^5 - 1, above uint.MaxValue.
                if (++groupLength == 5)
                {
                    count = AppendGroup(ref bytes, count, value, 4);
                    groupLength = 0;
                    value = 0;
                }
            }
            // One trailing digit cannot hold a byte, since n bytes encode as n + 1 digits.
            if (groupLength == 1)
            {
                throw new FormatException("Ascii85 text ends with a single character");
            }
            if (groupLength > 0)
            {
                for (int j = groupLength; j < 5; j++)
                {
                    // Padding with digit 84 rounds the value up so the kept leading bytes come
                    // back unchanged: "rr" becomes 4,278,608,874, whose top byte is 0xFF, and
                    // groupLength - 1 = 1 byte is kept.
                    value = value * Base + (Base - 1);
                }
                count = AppendGroup(ref bytes, count, value, groupLength - 1);
            }
            // Trims the spare capacity so the result length equals the decoded byte count.
            Array.Resize(ref bytes, count);
            return bytes;
        }

        private static int AppendGroup(ref byte[] bytes, int count, ulong value, int byteCount)
        {
            // Rejects digit groups above 32 bits, such as "uuuuu" at 85^5 - 1 = 4,437,053,124.
            if (value > uint.MaxValue)
            {
                throw new FormatException("Ascii85 group out of range");
            }
            if (count + 4 > bytes.Length)
            {
                Array.Resize(ref bytes, bytes.Length * 2 + 4);
            }
            // Bytes are written most significant first, taking bits 31..24, then 23..16, and so
            // on, byteCount times.
            for (int j = 0; j < byteCount; j++)
            {
                bytes[count + j] = (byte)(value >> (24 - 8 * j));
            }
            return count + byteCount;
        }
    }
}
