/*
 * Exposes the loaded assembly file's last-write time in local time as "yyyy-MM-dd HH:mm", read
 * once when the class is first used.
 */
using System.IO;

namespace Rebar
{
    public static class BuildInfo
    {
        public static readonly string BuildDate = File.GetLastWriteTime(typeof(BuildInfo).Assembly.Location).ToString("yyyy-MM-dd HH:mm");
    }
}
