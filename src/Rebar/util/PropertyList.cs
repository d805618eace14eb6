/*
 * Turns property list bytes into plain .NET objects. Parse picks the binary or the XML reader from
 * the header. ParseBinary copies the bytes into data, reads the 32-byte trailer and fills
 * offsetTable. ReadObject then follows object references from the top object, and it and its
 * helpers read these fields, so they are only valid after ParseBinary has set them. The XML reader
 * keeps no state and walks the element tree recursively.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Rebar.Util
{
    /// <summary>
    /// Reads a property list, binary (bplist00, as PropertyListWriter writes it) or XML. Dictionaries become
    /// Dictionary&lt;string, object&gt;, arrays and sets List&lt;object&gt;, integers long, reals double,
    /// dates DateTime (UTC, to the millisecond), data byte[].
    /// </summary>
    public class PropertyList
    {
        /// <summary>
        /// Binary plist dates are seconds counted from this UTC instant.
        /// </summary>
        private static readonly DateTime Epoch = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// A copy of the binary plist only. Offsets from the trailer and offsetTable are relative
        /// to its start, not to the caller's offset.
        /// </summary>
        private byte[] data;
        /// <summary>
        /// Width in bytes of each object reference inside arrays and dictionaries, 1 to 8, taken
        /// from the trailer.
        /// </summary>
        private int objectRefSize;
        private int offsetIntSize;
        /// <summary>
        /// Byte position in data of each object, indexed by object number.
        /// </summary>
        private long[] offsetTable;

        public PropertyList(byte[] data, int offset, int length)
        {
            RootObject = Parse(data, offset, length);
        }

        /// <summary>
        /// A property list encrypted and gzipped with the key (EncryptionUtil.DecryptThenDecompressData).
        /// </summary>
        public PropertyList(byte[] encryptedData, string key)
        {
            byte[] plist = EncryptionUtil.DecryptThenDecompressData(encryptedData, key);
            if (plist == null)
            {
                // A null result from decryption is reported as a null argument. The message names
                // encryptedData when that is null and key otherwise.
                throw new ArgumentNullException(encryptedData == null ? "encryptedData" : "key");
            }
            RootObject = Parse(plist, 0, plist.Length);
        }

        public PropertyList(string path, string key) : this(File.ReadAllBytes(path), key)
        {
        }

        public object RootObject { get; private set; }

        /// <summary>
        /// The date that a property list stores for dateTime and gives back unchanged: rounded to the millisecond.
        /// </summary>
        public static DateTime NearestPListDateTime(DateTime dateTime)
        {
            // Adds half a millisecond and then truncates, so halves round up: 15,000 ticks (1.5
            // ms) becomes 20,000 ticks (2 ms), and 14,999 ticks becomes 10,000.
            long ticks = (dateTime.Ticks + TimeSpan.TicksPerMillisecond / 2) / TimeSpan.TicksPerMillisecond * TimeSpan.TicksPerMillisecond;
            // The cap is the last whole millisecond at or before DateTime.MaxValue, so rounding up
            // near the maximum cannot give a tick count out of range.
            return new DateTime(Math.Min(ticks, DateTime.MaxValue.Ticks / TimeSpan.TicksPerMillisecond * TimeSpan.TicksPerMillisecond), dateTime.Kind);
        }

        private static DateTime DateTimeFromPListDate(double seconds)
        {
            // Rounds to whole milliseconds before adding, so a stored 1.0004 seconds gives exactly
            // 1 second after Epoch, the same precision NearestPListDateTime produces.
            return Epoch.AddTicks((long)Math.Round(seconds * 1000.0) * TimeSpan.TicksPerMillisecond);
        }

        private object Parse(byte[] bytes, int offset, int length)
        {
            // Only the exact header bplist00 selects the binary reader. Anything else, including
            // input shorter than 8 bytes, goes to the XML reader.
            if (length >= 8 && Encoding.ASCII.GetString(bytes, offset, 8) == "bplist00")
            {
                return ParseBinary(bytes, offset, length);
            }
            return ParseXml(bytes, offset, length);
        }

        private object ParseBinary(byte[] bytes, int offset, int length)
        {
            // The input needs room for at least the 8-byte header and the 32-byte trailer.
            if (length < 8 + 32)
            {
                throw new FormatException("Binary property list too short");
            }
            // Working on a copy that starts at index 0 lets every offset stored in the file be
            // used directly as an index into data.
            data = new byte[length];
            Array.Copy(bytes, offset, data, 0, length);
            // The trailer is the last 32 bytes. Bytes 6 and 7 hold the offset and reference
            // widths, followed by three big-endian 8-byte values: object count, top object number
            // and offset table position.
            int trailer = length - 32;
            offsetIntSize = data[trailer + 6];
            objectRefSize = data[trailer + 7];
            long objectCount = ReadUInt(trailer + 8, 8);
            long topObject = ReadUInt(trailer + 16, 8);
            long offsetTableStart = ReadUInt(trailer + 24, 8);
            // These checks keep the whole offset table between the header and the trailer, so
            // reading it cannot leave data.
            if (offsetIntSize < 1 || offsetIntSize > 8 || objectRefSize < 1 || objectRefSize > 8
                || objectCount < 1 || topObject >= objectCount || offsetTableStart < 8
                || offsetTableStart + objectCount * offsetIntSize > trailer)
            {
                throw new FormatException("Bad binary property list trailer");
            }
            offsetTable = new long[objectCount];
            for (int i = 0; i < objectCount; i++)
            {
                offsetTable[i] = ReadUInt((int)offsetTableStart + i * offsetIntSize, offsetIntSize);
                // Each object must start after the header and before the offset table.
                if (offsetTable[i] < 8 || offsetTable[i] >= offsetTableStart)
                {
                    throw new FormatException("Bad binary property list offset " + offsetTable[i]);
                }
            }
            return ReadObject(topObject, 0);
        }

        private object ReadObject(long index, int depth)
        {
            // Limiting nesting to 512 levels makes deeply nested or self-referencing containers
            // end in a FormatException instead of unbounded recursion.
            if (index < 0 || index >= offsetTable.Length || depth > 512)
            {
                throw new FormatException("Bad binary property list object reference " + index);
            }
            int pos = (int)offsetTable[index];
            // The high nibble of the marker byte is the object type, and the low nibble carries a
            // size or a count.
            int marker = data[pos];
            int type = marker >> 4;
            int info = marker & 0x0F;
            switch (type)
            {
            // Type 0 covers only 0x00 (null), 0x08 (false) and 0x09 (true). Any other low nibble
            // falls through to the unknown-type error.
            case 0x0:
                if (info == 0x0)
                {
                    return null;
                }
                if (info == 0x8 || info == 0x9)
                {
                    return info == 0x9;
                }
                break;
            case 0x1:
                // The low nibble is the power of two of the byte width: 0x10 is 1 byte and 0x13 is
                // 8 bytes. For 0x14, 16 bytes, ReadInt keeps only the low 8.
                return ReadInt(pos + 1, 1 << info);
            case 0x2:
                if (info == 2)
                {
                    // Marker 0x22 is a 4-byte float, widened to double. Marker 0x23 is an 8-byte
                    // double.
                    return (double)BitConverter.Int32BitsToSingle((int)ReadUInt(pos + 1, 4));
                }
                if (info == 3)
                {
                    return BitConverter.Int64BitsToDouble(ReadUInt(pos + 1, 8));
                }
                break;
            case 0x3:
                if (info == 3)
                {
                    // Marker 0x33 holds an 8-byte double of seconds since Epoch.
                    return DateTimeFromPListDate(BitConverter.Int64BitsToDouble(ReadUInt(pos + 1, 8)));
                }
                break;
            case 0x4:
            {
                // ReadCount moves pos past the marker and any extended count, so pos then points
                // at the first content byte.
                int count = ReadCount(ref pos, info);
                CheckRange(pos, count);
                byte[] result = new byte[count];
                Array.Copy(data, pos, result, 0, count);
                return result;
            }
            case 0x5:
            {
                int count = ReadCount(ref pos, info);
                CheckRange(pos, count);
                // Type 5 is ASCII text, one byte per character.
                return Encoding.ASCII.GetString(data, pos, count);
            }
            case 0x6:
            {
                int count = ReadCount(ref pos, info);
                // Type 6 is UTF-16 big-endian. The count is in characters, so the byte length is
                // twice the count.
                CheckRange(pos, count * 2);
                return Encoding.BigEndianUnicode.GetString(data, pos, count * 2);
            }
            // Arrays (0xA) and sets (0xC) are both read as lists of references, so a set keeps its
            // stored order and any duplicates.
            case 0xA:
            case 0xC:
            {
                int count = ReadCount(ref pos, info);
                CheckRange(pos, count * objectRefSize);
                List<object> list = new List<object>(count);
                for (int i = 0; i < count; i++)
                {
                    list.Add(ReadObject(ReadUInt(pos + i * objectRefSize, objectRefSize), depth + 1));
                }
                return list;
            }
            case 0xD:
            {
                int count = ReadCount(ref pos, info);
                // A dictionary stores all count key references first and then count value
                // references in the same order, so key i pairs with the reference at count + i.
                CheckRange(pos, count * objectRefSize * 2);
                Dictionary<string, object> dict = new Dictionary<string, object>(count);
                for (int i = 0; i < count; i++)
                {
                    string key = ReadObject(ReadUInt(pos + i * objectRefSize, objectRefSize), depth + 1) as string;
                    if (key == null)
                    {
                        throw new FormatException("Binary property list dictionary key is not a string");
                    }
                    // A repeated key overwrites the earlier value, so the last one wins.
                    dict[key] = ReadObject(ReadUInt(pos + (count + i) * objectRefSize, objectRefSize), depth + 1);
                }
                return dict;
            }
            }
            throw new FormatException("Unknown binary property list object type 0x" + marker.ToString("X2"));
        }

        /// <summary>
        /// A low nibble below 0xF is the count itself. A nibble of 0xF means an integer object
        /// follows that holds the count: 0x5F 0x10 0x14 is an ASCII string of 20 characters.
        /// </summary>
        private int ReadCount(ref int pos, int info)
        {
            pos++;
            if (info != 0xF)
            {
                return info;
            }
            int marker = data[pos];
            if (marker >> 4 != 0x1)
            {
                throw new FormatException("Bad binary property list count");
            }
            int size = 1 << (marker & 0xF);
            long count = ReadInt(pos + 1, size);
            // A count larger than the whole input is refused before any array of that size is
            // allocated.
            if (count < 0 || count > data.Length)
            {
                throw new FormatException("Bad binary property list count " + count);
            }
            pos += 1 + size;
            return (int)count;
        }

        /// <summary>
        /// For integers wider than 8 bytes, only the last 8 bytes are kept, which are the least
        /// significant in big-endian order.
        /// </summary>
        private long ReadInt(int pos, int size)
        {
            if (size > 8)
            {
                return ReadUInt(pos + size - 8, 8);
            }
            return ReadUInt(pos, size);
        }

        /// <summary>
        /// Reads size bytes big-endian. With 8 bytes and the top bit set the long is negative;
        /// narrower sizes always give a non-negative value.
        /// </summary>
        private long ReadUInt(int pos, int size)
        {
            CheckRange(pos, size);
            long value = 0;
            for (int i = 0; i < size; i++)
            {
                value = (value << 8) | data[pos + i];
            }
            return value;
        }

        private void CheckRange(int pos, long count)
        {
            // Because count is a long, pos + count is computed as a long.
            if (pos < 0 || count < 0 || pos + count > data.Length)
            {
                throw new FormatException("Binary property list object runs past the end");
            }
        }

        private static object ParseXml(byte[] bytes, int offset, int length)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // With DTD processing ignored and no resolver set, a DOCTYPE line in the file neither
            // makes the reader fail nor causes the DTD to be fetched.
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            XDocument document;
            using (XmlReader reader = XmlReader.Create(new MemoryStream(bytes, offset, length, false), settings))
            {
                document = XDocument.Load(reader);
            }
            XElement root = document.Root;
            // A root plist element is unwrapped to its first child element, and an empty plist
            // element gives a null root object. Any other root element is read as the value
            // itself.
            if (root.Name.LocalName == "plist")
            {
                root = root.Elements().FirstOrDefault();
                if (root == null)
                {
                    return null;
                }
            }
            return ReadXmlObject(root);
        }

        private static object ReadXmlObject(XElement element)
        {
            switch (element.Name.LocalName)
            {
            case "dict":
            {
                Dictionary<string, object> dict = new Dictionary<string, object>();
                string key = null;
                // Children must alternate between a key element and a value element. key holds the
                // pending key until its value arrives.
                foreach (XElement child in element.Elements())
                {
                    if (key == null)
                    {
                        if (child.Name.LocalName != "key")
                        {
                            throw new FormatException("Expected <key> in <dict>, found <" + child.Name.LocalName + ">");
                        }
                        key = child.Value;
                    }
                    else
                    {
                        dict[key] = ReadXmlObject(child);
                        key = null;
                    }
                }
                if (key != null)
                {
                    throw new FormatException("No value for key " + key);
                }
                return dict;
            }
            case "array":
                return element.Elements().Select(ReadXmlObject).ToList();
            case "string":
                return element.Value;
            case "integer":
                // Integers and reals are parsed with the invariant culture, so the period is
                // always the decimal point whatever the device locale.
                return long.Parse(element.Value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
            case "real":
                return double.Parse(element.Value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            case "true":
                return true;
            case "false":
                return false;
            case "date":
                // A date without a zone is taken as UTC, and one with a zone is converted to UTC.
                return DateTime.Parse(element.Value.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            case "data":
                // Whitespace such as line breaks inside the Base64 text is removed before
                // decoding.
                return Convert.FromBase64String(string.Concat(element.Value.Where(c => !char.IsWhiteSpace(c))));
            }
            throw new FormatException("Unknown property list element <" + element.Name.LocalName + ">");
        }
    }
}
