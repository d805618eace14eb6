using System.IO;
using UnityEngine;

namespace Rebar.Util
{
    public static class SaveUtil
    {
        public static string PersistentDataPath()
        {
            return Application.persistentDataPath;
        }

        /// <summary>
        /// Writes the file whole or not at all: through a temporary file that then replaces it.
        /// </summary>
        public static void WriteAllBytes(string path, byte[] bytes)
        {
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            string temporaryPath = path + ".tmp";
            File.WriteAllBytes(temporaryPath, bytes);
            File.Move(temporaryPath, path, true);
        }
    }
}
