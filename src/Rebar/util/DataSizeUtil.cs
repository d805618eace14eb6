/*
 * Formats a signed byte count as text with binary units and the invariant culture.
 */
using System.Globalization;

namespace Rebar.Util
{
    public static class DataSizeUtil
    {
        private static readonly string[] Units = { "KB", "MB", "GB", "TB" };

        /// <summary>
        /// A byte count for people: "512 B", "1.5 KB", "20.3 MB" (units of 1024).
        /// </summary>
        public static string FormatDataSize(long bytes)
        {
            if (bytes < 1024 && bytes > -1024)
            {
                return bytes.ToString(CultureInfo.InvariantCulture) + " B";
            }
            double size = bytes / 1024.0;
            int unit = 0;
            // Negative sizes scale the same way; past TB the value stays in TB, so 2^50 bytes
            // prints "1024 TB".
            while ((size >= 1024 || size <= -1024) && unit < Units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            // "0.#" keeps at most one decimal and drops ".0", so 1024 gives "1 KB", while 1023
            // stays "1023 B" above.
            return size.ToString("0.#", CultureInfo.InvariantCulture) + " " + Units[unit];
        }
    }
}
