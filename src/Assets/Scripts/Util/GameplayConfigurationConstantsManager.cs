/*
 * Holds the single current gameplay constants object and persists it per numbered slot as a
 * binary-serialized file under the persistent data path. Initialize loads a slot or falls back to
 * a new default instance; LoadFile merges a loaded object into an existing instance through
 * LoadFromInstance, or adopts it when none exists. SaveFile with no slot uses the slot stored in
 * PlayerPrefs. Failures in load, save and delete are logged and reported through the return value.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Rebar.Util
{
    public static class GameplayConfigurationConstantsManager
    {
        public interface IConstants
        {
            DateTime Now { get; }
            IConstants ResetToDefaults();
            IConstants LoadFromInstance(IConstants loadedInstance);
            System.Collections.Generic.Dictionary<string, double> DesignConsoleValueOverrides { get; }
            NetworkReachability? OverrideReachability { get; }
        }

        public const string PlayerPrefsSaveSlotKey = "GameplayConfigurationConstantsSaveSlot";
        public static IConstants Instance { get; private set; }

        public static void ResetToDefaults()
        {
            if (Instance == null)
                return;

            // The instance may return a different object, so the static reference is replaced with
            // the result.
            Instance = Instance.ResetToDefaults();
        }

        public static IConstants LoadFile(int slot)
        {
            try
            {
                var path = Path.Combine(ApplicationUtils.PersistentDataPath, "GameplayConfigurationConstants" + slot);
                if (File.Exists(path))
                {
                    IConstants loaded;
                    using (Stream openFileStream = File.OpenRead(path))
                    {
                        var deserializer = new BinaryFormatter();
                        loaded = (IConstants)deserializer.Deserialize(openFileStream);
                    }
                    
                    // When the file yields null, Instance is left as is and still returned.
                    if (loaded != null)
                    {
                        if (Instance != null)
                            Instance = Instance.LoadFromInstance(loaded);
                        else
                            Instance = loaded;
                    }

                    return Instance;
                }

                // A missing file returns null and leaves Instance untouched.
                return null;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        public static T Initialize<T>(int slot) where T : class, IConstants, new()
        {
            T loaded = null;
            // A negative slot skips loading and always yields a fresh T.
            if (slot >= 0)
                loaded = LoadFile(slot) as T;

            // The as-cast gives null when the loaded instance is not a T, so a new default
            // replaces the one LoadFile may just have set.
            if (loaded == null)
                loaded = new T();

            Instance = loaded;
            return loaded;
        }

        public static bool SaveFile(int slot = -1)
        {
            // Types not marked serializable cannot go through BinaryFormatter, so nothing is
            // written.
            if (Instance == null || !Instance.GetType().IsSerializable)
                return false;

            if (slot == -1)
            {
                slot = PlayerPrefs.GetInt(PlayerPrefsSaveSlotKey, -1);
                // With no slot stored in PlayerPrefs, saving is skipped but reported as success.
                if (slot == -1)
                    return true;
            }

            try
            {
                var path = System.IO.Path.Combine(ApplicationUtils.PersistentDataPath, "GameplayConfigurationConstants" + slot);
                using (Stream fileStream = File.Create(path))
                {
                    BinaryFormatter serializer = new BinaryFormatter();
                    serializer.Serialize(fileStream, Instance);
                    return true;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        public static bool DeleteFile(int slot)
        {
            try
            {
                var path = System.IO.Path.Combine(ApplicationUtils.PersistentDataPath, "GameplayConfigurationConstants" + slot);
                // File.Delete does not throw for a missing file, so deleting an empty slot still
                // returns true.
                File.Delete(path);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        public static bool GetSaveFileExists(int slot)
        {
            var path = System.IO.Path.Combine(ApplicationUtils.PersistentDataPath, "GameplayConfigurationConstants" + slot);
            return File.Exists(path);
        }

        public static DateTime GetSaveFileModificationTime(int slot)
        {
            var path = System.IO.Path.Combine(ApplicationUtils.PersistentDataPath, "GameplayConfigurationConstants" + slot);
            if (File.Exists(path))
            {
                return File.GetLastWriteTime(path);
            }

            // A missing file is reported as default(DateTime) rather than an exception.
            return default(DateTime);
        }

        public static bool IsTablet
        {
            get
            {
                // Pixel diagonal over dots per inch gives inches; 2048x1536 at 264 dpi gives
                // 2560/264, about 9.7, so a tablet. A dpi of 0 gives infinity and also counts as a
                // tablet.
                var diagonal = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height);
                var screenSize = diagonal / Screen.dpi;
                return screenSize >= 6.9f;
            }
        }
    }
}
