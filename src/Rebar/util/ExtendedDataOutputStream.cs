/*
 * Writes the format that ExtendedDataInputStream reads. Each fixed-width number is split into
 * big-endian bytes in a shared eight-byte buffer and written straight to the underlying stream.
 * Strings go out as a two-byte length followed by modified UTF-8.
 */
using System.IO;
using System.Text;

namespace Rebar.Util
{
    /// <summary>
    /// Writes big-endian data in the format of Java's DataOutputStream; Write(long) and Write(ulong)
    /// are big-endian too. WriteUTF(null) writes the empty string.
    /// </summary>
    public class ExtendedDataOutputStream : BinaryWriter
    {
        private readonly byte[] buffer = new byte[8];

        public ExtendedDataOutputStream(Stream output) : base(output, new UTF8Encoding(false, true))
        {
        }

        public void WriteByte(int value)
        {
            // Only the low eight bits are written, so 256 becomes 0 and -1 becomes 0xFF.
            OutStream.WriteByte((byte)value);
        }

        public void WriteShort(int value)
        {
            // A negative int sign-extends in the cast, and only the low two bytes are kept, so -2
            // is written as 0xFF 0xFE.
            WriteBigEndian((ulong)value, 2);
        }

        public void WriteInt(int value)
        {
            WriteBigEndian((ulong)value, 4);
        }

        public void WriteLong(long value)
        {
            WriteBigEndian((ulong)value, 8);
        }

        public void WriteUnsignedInt(long value)
        {
            WriteBigEndian((ulong)value, 4);
        }

        public void WriteUnsignedLong(ulong value)
        {
            WriteBigEndian(value, 8);
        }

        /// <summary>
        /// An unsigned 16-bit byte count, then the string in modified UTF-8 (Java's DataOutput.writeUTF).
        /// </summary>
        public void WriteUTF(string value)
        {
            if (value == null)
            {
                value = string.Empty;
            }
            int length = 0;
            foreach (char c in value)
            {
                // This first pass sizes the output: 0x01 to 0x7F take one byte, U+0000 and 0x80 to
                // 0x7FF take two, and everything else takes three, counting each surrogate half
                // separately.
                length += (c >= 0x0001 && c <= 0x007F) ? 1 : (c <= 0x07FF ? 2 : 3);
            }
            // The limit is what the two-byte prefix can hold. The check runs before anything is
            // written, so a string that is too long leaves the stream untouched.
            if (length > 0xFFFF)
            {
                throw new IOException("Encoded string too long: " + length + " bytes");
            }
            byte[] bytes = new byte[length + 2];
            bytes[0] = (byte)(length >> 8);
            bytes[1] = (byte)length;
            int i = 2;
            foreach (char c in value)
            {
                if (c >= 0x0001 && c <= 0x007F)
                {
                    bytes[i++] = (byte)c;
                }
                else if (c <= 0x07FF)
                {
                    // Example: 'é' (0xE9) becomes 0xC0 | 0x03 = 0xC3 and 0x80 | 0x29 = 0xA9.
                    // U+0000 becomes 0xC0 0x80, so the output never contains a zero byte.
                    bytes[i++] = (byte)(0xC0 | (c >> 6));
                    bytes[i++] = (byte)(0x80 | (c & 0x3F));
                }
                else
                {
                    bytes[i++] = (byte)(0xE0 | (c >> 12));
                    bytes[i++] = (byte)(0x80 | ((c >> 6) & 0x3F));
                    bytes[i++] = (byte)(0x80 | (c & 0x3F));
                }
            }
            OutStream.Write(bytes, 0, bytes.Length);
        }

        public override void Write(long value)
        {
            WriteLong(value);
        }

        public override void Write(ulong value)
        {
            WriteUnsignedLong(value);
        }

        private void WriteBigEndian(ulong value, int count)
        {
            // Fills the buffer from its last index backward: 0x0102 with count 2 gives buffer[1] =
            // 0x02, then buffer[0] = 0x01.
            for (int i = count - 1; i >= 0; i--)
            {
                buffer[i] = (byte)value;
                value >>= 8;
            }
            OutStream.Write(buffer, 0, count);
        }
    }
}
