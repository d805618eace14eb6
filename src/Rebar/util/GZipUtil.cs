/*
 * Compresses and decompresses whole byte arrays in the gzip format, using SharpZipLib over
 * in-memory streams.
 */
using System.IO;
using ICSharpCode.SharpZipLib.GZip;

namespace Rebar.Util
{
    public static class GZipUtil
    {
        public static byte[] Compress(byte[] data)
        {
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipOutputStream zipStream = new GZipOutputStream(output))
                {
                    zipStream.Write(data, 0, data.Length);
                }
                // Read only after the gzip stream is disposed, so its trailer is already in
                // output. MemoryStream.ToArray still works on a closed stream.
                return output.ToArray();
            }
        }

        public static byte[] Decompress(byte[] data)
        {
            if (data == null)
            {
                // A null input gives null instead of an exception.
                return null;
            }
            using (GZipInputStream unzipStream = new GZipInputStream(new MemoryStream(data, false)))
            using (MemoryStream output = new MemoryStream())
            {
                unzipStream.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
