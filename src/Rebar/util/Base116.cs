/*
 * Converts between bytes and a 116-symbol text that mixes printable ASCII with Latin-1 letters.
 * Encode writes into a caller-supplied char array after a reserved prefix and maps digits through
 * DigitToChar. Decode sizes its byte array exactly from the text length, maps characters back
 * through CharToDigit and range-checks each group against 48 bits.
 */
using System;

namespace Rebar.Util
{
    /// <summary>
    /// Base116: each group of 6 bytes, read as a big-endian number, becomes 7 base-116 digits (116^7 &gt; 2^48),
    /// most significant first; a final group of n &lt; 6 bytes becomes n + 1 digits. The digits are '!'..'~'
    /// followed by U+00C0..U+00D5.
    /// </summary>
    public static class Base116
    {
        private const int Base = 116;
        private const int GroupBytes = 6;
        private const int GroupChars = 7;
        /// <summary>
        /// There are 94 printable ASCII digits, so digits 94 to 115 use U+00C0 onward.
        /// </summary>
        private const int AsciiDigits = '~' - '!' + 1;

        /// <summary>
        /// Encodes length bytes from offset into chars, after prefixLength characters left free for the caller;
        /// chars is resized to exactly prefixLength plus the encoded length.
        /// </summary>
        public static void Encode(byte[] bytes, int offset, int length, ref char[] chars, int prefixLength)
        {
            int remainder = length % GroupBytes;
            // Example: 11 bytes with no prefix give one full group of 7 plus 5 + 1 = 13
            // characters.
            int charCount = prefixLength + (length / GroupBytes) * GroupChars + (remainder > 0 ? remainder + 1 : 0);
            if (chars == null || chars.Length != charCount)
            {
                Array.Resize(ref chars, charCount);
            }
            int c = prefixLength;
            // One scratch buffer serves every group; all seven digits are overwritten on each pass
            // before any are copied.
            char[] group = new char[GroupChars];
            for (int i = 0; i < length; i += GroupBytes)
            {
                int groupLength = Math.Min(GroupBytes, length - i);
                ulong value = 0;
                for (int j = 0; j < GroupBytes; j++)
                {
                    value = (value << 8) | (j < groupLength ? bytes[offset + i + j] : (byte)0);
                }
                for (int j = GroupChars - 1; j >= 0; j--)
                {
                    group[j] = DigitToChar((int)(value % Base));
                    value /= Base;
                }
                Array.Copy(group, 0, chars, c, groupLength + 1);
                c += groupLength + 1;
            }
        }

        public static byte[] Decode(string text, int start)
        {
            int length = text.Length - start;
            int remainder = length % GroupChars;
            // Text length alone fixes the byte count, so a trailing single digit, which cannot
            // hold a byte, is rejected before any decoding.
            if (remainder == 1)
            {
                throw new FormatException("Base116 text ends with a single character");
            }
            // Example: 13 characters give 1 * 6 + (6 - 1) = 11 bytes, matching the 11-byte encode
            // above.
            byte[] bytes = new byte[(length / GroupChars) * GroupBytes + (remainder > 0 ? remainder - 1 : 0)];
            int count = 0;
            for (int i = start; i < text.Length; i += GroupChars)
            {
                int groupLength = Math.Min(GroupChars, text.Length - i);
                ulong value = 0;
                for (int j = 0; j < GroupChars; j++)
                {
                    // Missing digits of a short final group are padded with 115, the highest
                    // digit, so truncated low digits round up and the kept leading bytes survive.
                    value = value * Base + (ulong)(j < groupLength ? CharToDigit(text[i + j], i + j) : Base - 1);
                }
                // Seven digits can exceed 48 bits, since 116^7 is about 2.8e17 against 2^48 at
                // about 2.8e14, so such groups are rejected.
                if (value >= 1UL << 48)
                {
                    throw new FormatException("Base116 group out of range at " + i);
                }
                // Writes groupLength - 1 bytes, most significant first, starting from bits 47..40.
                for (int j = 0; j < groupLength - 1; j++)
                {
                    bytes[count++] = (byte)(value >> (40 - 8 * j));
                }
            }
            return bytes;
        }

        private static char DigitToChar(int digit)
        {
            // Example: digit 10 maps to '+', and digit 100 maps to U+00C6.
            return digit < AsciiDigits ? (char)('!' + digit) : (char)(0xC0 + digit - AsciiDigits);
        }

        private static int CharToDigit(char ch, int index)
        {
            if (ch >= '!' && ch <= '~')
            {
                return ch - '!';
            }
            // Accepts U+00C0 to U+00D5, the 22 non-ASCII digits.
            if (ch >= 0xC0 && ch < 0xC0 + Base - AsciiDigits)
            {
                return ch - 0xC0 + AsciiDigits;
            }
            throw new FormatException("Invalid Base116 character '" + ch + "' at " + index);
        }
    }
}
