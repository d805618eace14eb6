/*
 * Serializes a tree of string-keyed dictionaries, lists, strings, numbers, booleans, dates, byte
 * arrays and nulls into the binary property list format that starts with "bplist00". The
 * constructor walks the tree breadth-first into the flat objects list, so each object gets an
 * index. Equal scalar values share one index through globalObjectTable, while every dictionary
 * occurrence gets its own entry. WriteToStream then writes the object bodies in index order,
 * recording each start offset. After that it writes the offset table and a trailer. Containers
 * hold reference indexes rather than nested bodies, which is why the collection order and the
 * writing order must match.
 */
using System.Collections.Generic;

namespace Rebar.Util {
    using System.IO;
    using System.Text;
    using UnityEngine;
    using System;
    using System.Collections;

    public class PropertyListWriter {
        /// <summary>
        /// Next index expected for a dictionary or list reference; WriteReference hands these out
        /// in the same breadth-first order the constructor appended them.
        /// </summary>
        private int writtenCount = 1; // the root object at index 0 is never referenced
        private byte referenceSize;
        /// <summary>
        /// Maps a non-dictionary value to its first index in objects, so repeated strings or
        /// numbers are written once and referenced many times.
        /// </summary>
        private readonly Dictionary<object, int> globalObjectTable = new Dictionary<object, int>();
        private readonly IList objects = new List<object>();
        private readonly List<long> offsetTable = new List<long>();
        /// <summary>
        /// Byte position in the output of the next write; every write path adds its own length
        /// here, and the final value becomes the offset-table position in the trailer.
        /// </summary>
        private long currentOffset = 8; // header is 8 bytes
        static readonly DateTime Epoch = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly DBNull NULL = DBNull.Value;
        
        public PropertyListWriter(object obj) {
            AppendObject(obj);
            // objects grows while this loop runs, so children appended by CollectObjects are
            // visited too, giving a breadth-first order with the root at index 0.
            for (int i = 0; i < objects.Count; i++) {
                CollectObjects(objects[i]);
            }
        }

        public static void WriteObjectToStream(object o, Stream stream) {
            PropertyListWriter writer = new PropertyListWriter(o);
            writer.WriteToStream(stream);
        }
                
        /*
         * Private methods for constructor, encoding and saving objects   
         */
        
        private void AppendObject(object o) {
            objects.Add(o);
        }

        private void AppendObjectIfNecessary(object o) {
            if(o is Dictionary<string, object>) AppendObject(o); // Make sure all collections are unique
            else {
                // Null is stored as DBNull.Value so it can be a dictionary key and is written as
                // the single null marker byte.
                if (o == null) o = NULL;
                if (!globalObjectTable.ContainsKey(o)) {
                    // objects.Count before appending is exactly the index the value is about to
                    // receive.
                    globalObjectTable[o] = objects.Count; // count used as an index because at the end it will be
                    AppendObject(o);
                }
            }
        }

        /// <summary>
        /// Keys are appended before values, matching the order writeObject later emits dictionary
        /// references.
        /// </summary>
        private void CollectObjects(object o) {
            if (o is Dictionary<string, object>) {
                Dictionary<string, object> dict = (Dictionary<string, object>) o;
                foreach (string s in dict.Keys) AppendObjectIfNecessary(s);
                foreach (object v in dict.Values) AppendObjectIfNecessary(v);
            } else if (o is IList) {
                IList list = (IList) o;
                foreach (object lo in list) AppendObjectIfNecessary(lo);
            }
        }
        
        public void WriteToStream(Stream outputStream) {
            BinaryWriter writer = new BinaryWriter(outputStream);
            writer.Write(Encoding.UTF8.GetBytes("bplist00"));
            // Write out the object bodies and track the offsets
            referenceSize = GetBytesNeededForInt(objects.Count - 1);
            for (int i = 0; i < objects.Count; i++) writeObject(writer, i);
            
            // Write out the offset table
            byte offsetByteSize = GetBytesNeededForInt(offsetTable[objects.Count - 1]);
            for (int i = 0; i < objects.Count; i++) writeLong(writer, offsetTable[i], offsetByteSize);
           
            // Write the trailer
            byte[] buffer = new byte[] { 
                0, 0, 0, 0, 0, // unused
                0, // sort version
                offsetByteSize,
                referenceSize
            };
            writer.Write(buffer);
            // currentOffset is not advanced while the offset table is written, so it still points
            // at the table start here.
            writeLong(writer, objects.Count, 8); // number of objects
            writeLong(writer, 0, 8); // top object
            writeLong(writer, currentOffset, 8); // table offset
        }
        
        /// <summary>
        /// Counts bytes by shifting right 8 bits until nothing is left, treating the value as
        /// unsigned; 300 gives 2, 0 gives 1, and any negative value gives 8.
        /// </summary>
        private byte GetBytesNeededForInt(long count) {
            byte bytes = 0;
            do {
                bytes++;
                count = (long) ((ulong) count >> 8);
            } while (count != 0);
            return bytes;
        }

        /// <summary>
        /// Returns the position of the lowest set bit, which for the power-of-two sizes passed in
        /// equals their base-2 logarithm.
        /// </summary>
        private static int log2(int value) {
            for (int i = 0; i < 31; i++) if (((value >> i) & 0x1) != 0) return i;
            return int.MinValue;
        }

        /// <summary>
        /// Writes an integer object: marker 0x1n means 2^n big-endian bytes follow. For 70000, 3
        /// bytes round up to 4, n is 2, so the output is 0x12 followed by four bytes.
        /// </summary>
        private void writeVariableLengthLong(BinaryWriter writer, long value) {
            int numBytes = GetBytesNeededForInt(value);
            numBytes = Mathf.NextPowerOfTwo(numBytes);
            byte marker = (byte) (log2(numBytes) & 0xf);
            writer.Write((byte) (0x10 | marker));
            writeLong(writer, value, numBytes);
            currentOffset += numBytes + 1;
        }

        private void writeObject(BinaryWriter writer, int i) {
            // Each index must be written right after the previous one; writing it again overwrites
            // its recorded offset.
            if (offsetTable.Count > i) offsetTable[i] = currentOffset;
            else if (offsetTable.Count == i) offsetTable.Add(currentOffset);
            else throw new System.Exception("Writing out of order");
            object o = objects[i];
            if (o == NULL) {
                writer.Write((byte) 0x00);
                currentOffset += 1;
            } else if (o is bool) {
                if ((bool) o) writer.Write((byte) 0x09);
                else writer.Write((byte) 0x08);
                currentOffset += 1;
            } else if (o is int || o is short || o is byte || o is uint || o is ushort || o is sbyte) {
                long i64 = Convert.ToInt64(o);
                writeVariableLengthLong(writer, i64);
            } else if (o is long) {
                writeVariableLengthLong(writer, (long) o);
            } else if (o is ulong) {
                writeVariableLengthLong(writer, (long) (ulong) o);
            } else if (o is float) {
                float f = (float) o;
                writer.Write((byte) 0x22);
                // BitConverter gives the machine's byte order; reversing yields
                // most-significant-first on little-endian machines, as the format stores numbers
                // big-endian.
                writer.Write(reverse(BitConverter.GetBytes(f)));
                currentOffset += 5;
            } else if (o is double) {
                double d = (double) o;
                // A double that survives a round trip through float, such as 0.5, is written as a
                // 4-byte real; 0.1 does not and takes 9 bytes.
                if (d == (float) d) { // Only lose precision if necessary
                    writer.Write((byte) 0x22);
                    writer.Write(reverse(BitConverter.GetBytes((float) d)));
                    currentOffset += 5;
                } else {
                    writer.Write((byte) 0x23);
                    writer.Write(reverse(BitConverter.GetBytes(d)));
                    currentOffset += 9;
                }
            } else if (o is DateTime) {
                writer.Write((byte) 0x33);
                double val = PListDateFromDateTime((DateTime) o);
                // The date's seconds as a double are reinterpreted as their 64-bit pattern so
                // writeLong can emit them big-endian.
                long doubleEquivLong = BitConverter.ToInt64(BitConverter.GetBytes(val), 0);
                writeLong(writer, doubleEquivLong, 8);
                currentOffset += 9;
            } else if (o is byte[]) {
                byte[] bytes = (byte[]) o;
                int bytelen = bytes.Length;
                int size = bytelen;
                // Lengths below 15 fit in the marker's low nibble; longer data writes 0x4F
                // followed by an integer object, so 20 bytes become 0x4F, 0x10, 0x14.
                if (size > 0xf) size = 0xf;
                writer.Write((byte) (0x40 | size));
                currentOffset += 1;
                if (size == 0xf) {
                    writeVariableLengthLong(writer, bytelen);
                }
                writer.Write(bytes);
                currentOffset += bytelen;
            } else if (o is string) {
                string s = (string) o;
                byte[] bytes = Encoding.ASCII.GetBytes((string) o);
                // Text that round-trips through ASCII is stored one byte per character; anything
                // else, such as "héllo", fails the comparison and falls to UTF-16.
                if (Encoding.UTF8.GetString(bytes, 0, bytes.Length).Equals(s)) {
                    int size = bytes.Length;
                    if (size > 0xf) size = 0xf;
                    writer.Write((byte) (0x50 | size));
                    currentOffset += 1;                    
                    if (size == 0xf) {
                        writeVariableLengthLong(writer, bytes.Length);
                    }
                    writer.Write(bytes);
                    currentOffset += bytes.Length;
                } else {
                    byte[] unibytes = Encoding.BigEndianUnicode.GetBytes(s);
                    // The UTF-16 length is counted in 2-byte units, not bytes, so "héllo" gives a
                    // marker of 0x65 followed by 10 bytes.
                    int size = unibytes.Length / 2;
                    if (size > 0xf) size = 0xf;
                    writer.Write((byte) (0x60 | size));
                    currentOffset += 1;
                    if (size == 0xf) {
                        writeVariableLengthLong(writer, unibytes.Length / 2);
                    }
                    writer.Write(unibytes);
                    currentOffset += unibytes.Length;
                }
            } else if (o is IList) {
                IList list = (IList) o;
                int size = list.Count;
                if (size > 0xf) size = 0xf;
                writer.Write((byte) (0xA0 | size));
                currentOffset += 1;
                if (size == 0xf) writeVariableLengthLong(writer, (long) list.Count);
                foreach (object lo in list) WriteReference(writer, lo);
            } else if (o is Dictionary<string, object>) {
                Dictionary<string, object> dict = (Dictionary<string, object>) o;
                int size = dict.Count;
                if (size > 0xf) size = 0xf;
                writer.Write((byte) (0xD0 | size));
                currentOffset += 1;
                if (size == 0xf) writeVariableLengthLong(writer, dict.Count);
                // All key references come before all value references, the layout the format uses
                // for dictionaries.
                foreach (string k in dict.Keys) WriteReference(writer, k);
                foreach (object v in dict.Values) WriteReference(writer, v);
            } else {
                throw new System.Exception("Cannot encode object \"" + o + "\" of unknown type: " + o.GetType());
            }
        }
        
        /// <summary>
        /// Seconds since Epoch; a time 90 seconds after it gives 90.0, and earlier times are
        /// negative.
        /// </summary>
        public static double PListDateFromDateTime (DateTime dateTime) {
            return (dateTime - Epoch).TotalSeconds;
        }
        
        private byte[] reverse(byte[] value) {
            for (int i = 0; i < value.Length/2; i++) {
                byte b = value[i];
                value[i] = value[value.Length - i - 1];
                value[value.Length - i - 1] = b;
            }
            return value;
        }

        /// <summary>
        /// The offset is advanced by the fixed reference width before writing, since every
        /// reference occupies exactly referenceSize bytes.
        /// </summary>
        private void WriteReference(BinaryWriter writer, object o) {
            currentOffset += referenceSize;
            // Containers are not looked up by value; the next unused container index is used and
            // checked against objects to confirm the two walks agree.
            if (o is Dictionary<string, object> || o is IList) {
                // No guarantees that these things are unique like there are with the other types
                if (objects[writtenCount] != o) throw new System.Exception("This code is broken - reference index doesn't actually reference expected object");
                writeLong(writer, writtenCount, referenceSize);
                writtenCount++;
            } else {
                if (o == null) o = NULL;
                int referencedIndex = globalObjectTable[o];
                if (!objects[referencedIndex].Equals(o)) throw new System.Exception("This code is broken - reference index doesn't actually reference expected object");
                writeLong(writer, referencedIndex, referenceSize);
                // Moving writtenCount past a scalar's index keeps later container references lined
                // up with the breadth-first order.
                if (referencedIndex >= writtenCount) writtenCount = referencedIndex + 1;
            }
        }
        
        /// <summary>
        /// Emits the low-order bytes of l, most significant first, on a little-endian machine; 300
        /// with 2 bytes writes 0x01 0x2C.
        /// </summary>
        private void writeLong(BinaryWriter writer, long l, int bytes) {
            byte[] buffer = BitConverter.GetBytes(l);
            Array.Reverse(buffer);
            writer.Write(buffer, 8-bytes, bytes);
        }
        private void writeInt(BinaryWriter writer, int i) {
            writer.Write((byte) (i >> 24));
            writer.Write((byte) (i >> 16));
            writer.Write((byte) (i >>  8));
            writer.Write((byte) (i >>  0));
        }
    }
}
