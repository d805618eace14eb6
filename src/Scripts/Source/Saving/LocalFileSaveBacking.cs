/*
 * Stores the whole save string in one UTF-8 file under the persistent data path, with no syncing.
 * The identity provider methods do nothing, the provider count is 0, Synchronize always raises
 * SyncFailed and HasUnsynchronizedData is always true. GetData returns null when reading fails,
 * and PutData logs failures instead of throwing, so callers see neither error as an exception.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using Rebar.Identity;

namespace Rebar.Saving
{
    using Util;

    public class LocalFileSaveBacking : SaveBacking
    {
        public LocalFileSaveBacking()
        {
        
        }

        public override bool Supported
        {
            get
            {
                return true;
            }
        }

        public override bool SupportsSyncing
        {
            get
            {
                return false;
            }
        }

        public override void RemoveIdentityProvider(IdentityProvider provider)
        {
            
        }

        public override void AddIdentityProvider(IdentityProvider provider)
        {
            
        }

        public override void WipeData()
        {
            // Unlike reads and writes, this call has no try block, so an exception from
            // File.Delete reaches the caller. Afterwards GetData returns null.
            File.Delete(this.FilePath);
        }

        public override string GetData()
        {
            return LoadStringFromFile(FilePath);
        }
        
        public override void PutData(string toWrite)
        {
            WriteStringToFile(this.FilePath, toWrite);
        }

        public override void Synchronize(bool wait)
        {
            // Fails at once and raises the event before returning, whatever wait is.
            OnSyncFailed(new SyncFailedEventArgs());
        }

        public override int ProviderCount
        {
            get
            {
                return 0;
            }
        }

        public override bool CanSync
        {
            get
            {
                return false;
            }
        }

        public override bool HasUnsynchronizedData
        {
            get
            {
                return true;
            }
        }

        string FilePath
        {
            get
            {
                // Resolves to PersistentDataPath/FakeCognito/Main/Main, the one path used for
                // reading, writing and deleting.
                return FakeCognitoFilePath("Main", "Main");
            }
        }


        string FakeCognitoFilePath(string dataset, string record)
        {
            return System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(ApplicationUtils.PersistentDataPath, "FakeCognito"), dataset), record);
        }

        string LoadStringFromFile(string path)
        {
            string result;
            try
            {
                result = File.ReadAllText(path, Encoding.UTF8);
            }
            catch
            {
                // Any read exception, not just a missing file, yields null with this same message.
                DebugLog("Save file " + path + " not found.");
                result = null;
            }
            return result;
        }

        void WriteStringToFile(string path, string str)
        {
            try
            {
                string directoryPath = Path.GetDirectoryName(path);
                // Creates the folder on the first save, since WriteAllText does not create
                // directories.
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }
            
                File.WriteAllText(path, str, Encoding.UTF8);
            }
            catch (Exception e)
            {
                // The caller is not told that the write failed.
                DebugLog("Saving to file " + path + " failed");
                Debug.LogException(e);
            }
        }
    }
}
