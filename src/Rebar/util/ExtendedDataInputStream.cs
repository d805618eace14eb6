/*
 * Reads values written by ExtendedDataOutputStream or Java's DataOutputStream, and lets callers
 * fence off nested, length-limited segments of the stream. Every read goes through ReadFully or
 * Read, which advance the private position counter; segment checks compare that counter against
 * the absolute end offsets kept on a stack. BeginSegment and EndSegment must pair up, innermost
 * first. A failed segment is skipped and popped before its exception is thrown, so a caller that
 * catches it is positioned just after the segment and can keep reading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Rebar.Util
{
    /// <summary>
    /// Reads big-endian data in the format of Java's DataInputStream; ReadInt32, ReadInt64 and
    /// ReadUInt64 are big-endian too.
    /// A segment (BeginSegment(length) ... EndSegment()) limits reads to the next length bytes: a read
    /// past its end, or an EndSegment before all of it was read, skips to the end of the segment,
    /// closes it and throws a SegmentException.
    /// </summary>
    public class ExtendedDataInputStream : BinaryReader
    {
        /// <summary>
        /// Scratch space for single bytes and big-endian numbers of up to eight bytes, overwritten
        /// on every read.
        /// </summary>
        private readonly byte[] buffer = new byte[8];
        /// <summary>
        /// Absolute end offsets of the open segments, innermost on top. Each new end is checked to
        /// lie within the one below it.
        /// </summary>
        private readonly Stack<long> segmentEnds = new Stack<long>();
        /// <summary>
        /// Bytes consumed through this class, counted here rather than taken from
        /// BaseStream.Position, which this class never reads.
        /// </summary>
        private long position;

        public ExtendedDataInputStream(Stream input) : base(input, new UTF8Encoding(false, true))
        {
        }

        public void BeginSegment(int length)
        {
            if (length < 0)
            {
                throw new SegmentException("Negative segment length " + length);
            }
            // Example: at position 10 inside a segment ending at 20, BeginSegment(15) would end at
            // 25 and is refused, while BeginSegment(10) pushes 20.
            if (segmentEnds.Count > 0 && position + length > segmentEnds.Peek())
            {
                throw new SegmentException("Segment of " + length + " bytes is longer than the " + GetSegmentLengthRemaining() + " bytes left in the enclosing segment");
            }
            segmentEnds.Push(position + length);
        }

        public void EndSegment()
        {
            if (segmentEnds.Count == 0)
            {
                throw new SegmentException("No segment to end");
            }
            // A segment that is exactly used up is simply popped. Otherwise the leftover bytes are
            // skipped first, so the stream is left at the segment's end even though an exception
            // follows.
            int remaining = GetSegmentLengthRemaining();
            if (remaining > 0)
            {
                CloseSegment();
                throw new SegmentException("Segment ended with " + remaining + " bytes unread");
            }
            segmentEnds.Pop();
        }

        public int GetSegmentLengthRemaining()
        {
            if (segmentEnds.Count == 0)
            {
                throw new SegmentException("No segment open");
            }
            return (int)(segmentEnds.Peek() - position);
        }

        public void SkipToEndOfSegment()
        {
            Skip(GetSegmentLengthRemaining());
        }

        public void ReadFully(byte[] bytes)
        {
            ReadFully(bytes, 0, bytes.Length);
        }

        public void ReadFully(byte[] bytes, int offset, int count)
        {
            // The whole count is checked against the open segment before any byte is read, so a
            // read that would cross the end takes nothing before the segment is closed.
            CheckSegment(count);
            while (count > 0)
            {
                // Stream.Read may return fewer bytes than requested, so the loop continues until
                // count is met. A zero return means the stream ended early.
                int read = BaseStream.Read(bytes, offset, count);
                if (read <= 0)
                {
                    throw new EndOfStreamException();
                }
                position += read;
                offset += read;
                count -= read;
            }
        }

        public override int Read(byte[] bytes, int offset, int count)
        {
            if (segmentEnds.Count > 0)
            {
                // Unlike ReadFully, this clamps instead of throwing: at the end of a segment it
                // returns 0, like a stream at its end.
                count = Math.Min(count, GetSegmentLengthRemaining());
            }
            int read = count > 0 ? BaseStream.Read(bytes, offset, count) : 0;
            position += read;
            return read;
        }

        public override byte[] ReadBytes(int count)
        {
            byte[] bytes = new byte[count];
            ReadFully(bytes);
            return bytes;
        }

        public override bool ReadBoolean()
        {
            // Any nonzero byte reads as true.
            return ReadByte() != 0;
        }

        public override byte ReadByte()
        {
            ReadFully(buffer, 0, 1);
            return buffer[0];
        }

        public short ReadShort()
        {
            // The narrowing cast keeps the low 16 bits. In the default unchecked context, 0xFF
            // 0xFE reads as -2 here but as 65534 from ReadUnsignedShort.
            return (short)ReadBigEndian(2);
        }

        public int ReadUnsignedShort()
        {
            return (int)ReadBigEndian(2);
        }

        public int ReadInt()
        {
            return (int)ReadBigEndian(4);
        }

        public long ReadUnsignedInt()
        {
            // 0xFF 0xFF 0xFF 0xFF reads as 4294967295 here, where ReadInt gives -1.
            return (long)ReadBigEndian(4);
        }

        public long ReadLong()
        {
            return (long)ReadBigEndian(8);
        }

        public ulong ReadUnsignedLong()
        {
            return ReadBigEndian(8);
        }

        public override int ReadInt32()
        {
            return ReadInt();
        }

        public override long ReadInt64()
        {
            return ReadLong();
        }

        public override ulong ReadUInt64()
        {
            return ReadUnsignedLong();
        }

        /// <summary>
        /// An unsigned 16-bit byte count, then the string in modified UTF-8 (Java's DataInput.readUTF).
        /// </summary>
        public string ReadUTF()
        {
            // The prefix counts encoded bytes, not characters, so 0 to 65535 bytes follow.
            int length = ReadUnsignedShort();
            byte[] bytes = ReadBytes(length);
            // Every character takes at least one byte, so length chars is always enough and count
            // ends at or below it.
            char[] chars = new char[length];
            int count = 0;
            int i = 0;
            while (i < length)
            {
                int b = bytes[i];
                if (b < 0x80)
                {
                    chars[count++] = (char)b;
                    i++;
                }
                else if ((b & 0xE0) == 0xC0)
                {
                    if (i + 1 >= length || (bytes[i + 1] & 0xC0) != 0x80)
                    {
                        throw new InvalidDataException("Malformed input around byte " + i);
                    }
                    // Example: 0xC3 0xA9 gives (0x03 << 6) | 0x29 = 0xE9, 'é'. Java writes U+0000
                    // as 0xC0 0x80, which this branch turns back into 0.
                    chars[count++] = (char)(((b & 0x1F) << 6) | (bytes[i + 1] & 0x3F));
                    i += 2;
                }
                else if ((b & 0xF0) == 0xE0)
                {
                    // Three-byte sequences cover the rest of the 16-bit range. Each half of a
                    // surrogate pair arrives as its own three-byte sequence, so a pair comes back
                    // as two chars.
                    if (i + 2 >= length || (bytes[i + 1] & 0xC0) != 0x80 || (bytes[i + 2] & 0xC0) != 0x80)
                    {
                        throw new InvalidDataException("Malformed input around byte " + i);
                    }
                    chars[count++] = (char)(((b & 0x0F) << 12) | ((bytes[i + 1] & 0x3F) << 6) | (bytes[i + 2] & 0x3F));
                    i += 3;
                }
                else
                {
                    // Continuation bytes in lead position and bytes 0xF0 and above end up here.
                    // The string's bytes were already consumed, so after this exception the stream
                    // stands past the whole string.
                    throw new InvalidDataException("Malformed input around byte " + i);
                }
            }
            return new string(chars, 0, count);
        }

        private ulong ReadBigEndian(int count)
        {
            ReadFully(buffer, 0, count);
            ulong value = 0;
            for (int i = 0; i < count; i++)
            {
                // Example: bytes 0x01 0x02 give (0x01 << 8) | 0x02 = 258.
                value = (value << 8) | buffer[i];
            }
            return value;
        }

        private void CheckSegment(int count)
        {
            // Example: at position 14 in a segment ending at 15, a four-byte read gives 18 > 15.
            // The one remaining byte is skipped, the segment is popped, and the exception reports
            // 1 byte left.
            if (segmentEnds.Count > 0 && position + count > segmentEnds.Peek())
            {
                int remaining = GetSegmentLengthRemaining();
                CloseSegment();
                throw new SegmentException("Read of " + count + " bytes past the end of a segment with " + remaining + " bytes left");
            }
        }

        private void CloseSegment()
        {
            SkipToEndOfSegment();
            segmentEnds.Pop();
        }

        private void Skip(int count)
        {
            // Skips by reading into a throwaway buffer of at most 4096 bytes, so no seeking is
            // needed; a zero count reads nothing.
            byte[] skipBuffer = new byte[Math.Min(count, 4096)];
            while (count > 0)
            {
                int read = BaseStream.Read(skipBuffer, 0, Math.Min(count, skipBuffer.Length));
                if (read <= 0)
                {
                    throw new EndOfStreamException();
                }
                position += read;
                count -= read;
            }
        }
    }
}
