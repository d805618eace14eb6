/*
 * Reads a byte buffer as a run of records, each a one-byte type, a four-byte big-endian payload
 * length and the payload, ending at a type-0 byte or the buffer's end. Each ResponseObject is a
 * view into the shared array at an offset, and every payload access checks the declared length
 * first.
 */
using System;
using System.IO;

using Rebar.Util;

namespace Rebar.Sauron.Util
{
    public struct ResponseObject
    {
        
        public const byte ResponseTypeError = 0x01;
        private const byte ResponseTypeEnd = 0x00;
        
        private Int32 Start;
        private Byte[] OriginalData;
        
        private Byte[] payload;
        
        public ResponseObject(Byte[] originalData, Int32 start)
        {
            this.Start = start;
            this.OriginalData = originalData;
            
            this.payload = null;
        }

        public Byte Type {
            get {return this.OriginalData[this.Start];}
        }
        
        /// <summary>
        /// Big-endian: bytes 00 00 01 02 after the type give 258; needs five bytes from Start, and
        /// a set top bit gives a negative value.
        /// </summary>
        public Int32 Length {
            get {
                return (Int32)((UInt32)(OriginalData[Start + 0x01] << 24) & 0xFF000000
                             | (UInt32)(OriginalData[Start + 0x02] << 16) & 0x00FF0000
                             | (UInt32)(OriginalData[Start + 0x03] << 8) & 0x0000FF00
                             | (UInt32)OriginalData[Start + 0x04] & 0x000000FF);
            }
        }
        
        public Byte[] Payload {
            get {
                // Copies the payload once and caches it in this struct value.
                if (this.payload == null) {
                    Int32 length = this.CheckedLength();
                    this.payload = new Byte[length];
                    Array.Copy(this.OriginalData, this.Start + 0x05, this.payload, 0, length);
                }
                return this.payload;
            }
        }
        
        public String PayloadAsString {
            get {
                String strValue;
                using (ExtendedDataInputStream dataInputStream = this.OpenStream()) {
                    strValue = dataInputStream.ReadUTF();
                    dataInputStream.Close();
                }
                return strValue;
            }
        }
        
        public ExtendedDataInputStream OpenStream()
        {
            // The stream reads the shared array in place, read-only, bounded to the payload.
            return new ExtendedDataInputStream(new MemoryStream(this.OriginalData, this.Start + 5, this.CheckedLength(), false));
        }
        
        private Int32 CheckedLength()
        {
            Int32 length = this.Length;
            // Rejects negative lengths and lengths running past the array; a 10-byte array with
            // Start 0 allows at most 5.
            if (length < 0 || length > this.OriginalData.Length - this.Start - 5)
                throw new InvalidDataException("Response object length exceeds the available data.");
            return length;
        }
        
        public static System.Collections.Generic.IEnumerable<ResponseObject> ReadResponseObjects(Byte[] bytes) {
            if (bytes == null)
                yield break;

            Int32 start = 0;
            while (start < bytes.Length) {
                ResponseObject response = new ResponseObject(bytes, start);
                if (response.Type == ResponseTypeEnd) // End of data
                    yield break;
                
                // The length is checked before yielding, so a bad record throws here.
                Int32 length = response.CheckedLength();
                
                yield return response;
                
                // The next record starts after the 5 header bytes and the payload.
                start += length + 5;
            }
        }
    }
}
