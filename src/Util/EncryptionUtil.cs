/*
 * AES encryption and decryption of byte arrays under a key derived from a passphrase. The string's
 * UTF-8 bytes are hashed with MD5 to form the AES key, and the cipher runs in ECB mode with the
 * caller's padding mode. A null input or key yields null instead of an exception.
 * DecryptThenDecompressData chains DecryptData with GZip decompression, using PaddingMode.None, so
 * the decrypted bytes reach the decompressor with no padding stripped.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Rebar.Util
{
    /// @ingroup Utilities
    /// @{

    /// <summary>
    /// Simple AES encrypt/decrypt routines keyed by a string
    /// </summary>
    public class EncryptionUtil
    {
        public EncryptionUtil() { }

        /* Decrypts data into a byte array and then GZip decompresses that.
         */
        public static byte[] DecryptThenDecompressData(byte[] data, string encryptionKey)
        {
            // With PaddingMode.None the input length must be a multiple of the 16-byte AES block
            // size, or TransformFinalBlock throws.
            byte[] unencrypted = DecryptData(data, encryptionKey, PaddingMode.None);
            if (unencrypted != null)
            {
                return GZipUtil.Decompress(unencrypted);
            }
            else
            {
                return null;
            }
        }

        public static byte[] DecryptData(byte[] data, string encryptionKey, PaddingMode paddingMode)
        {
            if (data == null || encryptionKey == null)
            {
                return null;
            }

            using (MD5 md5 = MD5.Create())
            {
                // MD5 yields 16 bytes, so the key is always 128-bit whatever the passphrase
                // length.
                byte[] key = md5.ComputeHash(Encoding.UTF8.GetBytes(encryptionKey));
                using (AesManaged aes = new AesManaged())
                {
                    // ECB uses no IV, so none is set, and the key alone decrypts what EncryptData
                    // produced.
                    aes.Mode = CipherMode.ECB;
                    aes.Padding = paddingMode;
                    aes.Key = key;
                    var decrypt = aes.CreateDecryptor();
                    byte[] unencrypted = decrypt.TransformFinalBlock(data, 0, data.Length);
                    return unencrypted;
                }
            }
        }

        public static byte[] EncryptData(byte[] data, string encryptionKey, PaddingMode paddingMode)
        {
            if (data == null || encryptionKey == null)
            {
                return null;
            }

            using (MD5 md5 = MD5.Create())
            {
                // Derived exactly as in DecryptData; both sides must match for a round trip.
                byte[] key = md5.ComputeHash(Encoding.UTF8.GetBytes(encryptionKey));
                using (AesManaged aes = new AesManaged())
                {
                    aes.Mode = CipherMode.ECB;
                    aes.Padding = paddingMode;
                    aes.Key = key;
                    var encrypt = aes.CreateEncryptor();
                    byte[] encrypted = encrypt.TransformFinalBlock(data, 0, data.Length);
                    return encrypted;
                }
            }
        }
    }

    /// @}
}
