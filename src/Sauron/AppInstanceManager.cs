/*
 * Keeps the device's app instance record and its server-assigned ID across runs by storing them in
 * a small versioned file in persistent storage. The constructor takes the live record from the
 * lifecycle handler, then loads the file. The saved record, with its ID, replaces the live one
 * only when every version, device and size field still matches. It then listens for session
 * control responses: a complete response fills in the ID if none is set yet and rewrites the file.
 * The file holds a format version int, the record with its ID, and a checksum long.
 */
using UnityEngine;
using System;
using System.IO;
using Rebar.Util;

namespace Rebar.Sauron {
public class AppInstanceManager {
    const string savedInfoFile = "appInstanceManager.csd";
    /// <summary>
    /// Format tag written first; a file with any other tag is logged and ignored.
    /// </summary>
    const int dataVersion1 = 1;
    private AppInstance currentAppInstance;

    public bool TestConfigMode = false;

    public AppInstanceManager(string appID, string buildType, AppStore storeType, short appVariationID, LifecycleHandler lifecycleHandler) {
        this.AppVariation = new AppVariation(appID, buildType, storeType, appVariationID);
        this.currentAppInstance = lifecycleHandler.GetCurrentAppInstance();
        // Must run after currentAppInstance is set, since loading compares against that record and
        // may clear its ID or replace it.
        LoadInfoFromFile();

        NotificationCenter.DefaultCenter.AddObserver(this.ServerResponse, "SessionControlResponseNotification", null, false);
    }    

    public AppVariation AppVariation { get; private set; }

    public ulong GetCurrentAppInstanceID() {
        return currentAppInstance.GetAppInstanceID();
    }

    public AppInstance GetCurrentAppInstance() {
        return this.currentAppInstance;
    }

    /// <summary>
    /// Ignores any response missing a user ID, app instance ID or config ID, since a missing value
    /// reads as 0. An ID already held is never overwritten, but the file is rewritten on every
    /// complete response.
    /// </summary>
    public void ServerResponse(Notification note) {
        var userInfo = note.UserInfo;
        ulong userID = userInfo.Get<ulong, string, object>("UserIDKey", 0);
        ulong appInstanceID = userInfo.Get<ulong, string, object>("AppInstanceIDKey", 0);
        var appConfig = userInfo.Get<AppConfig, string, object>("AppConfigKey", null);
        long appConfigID = appConfig != null ? appConfig.appConfigID : 0;
        if(userID == 0 || appInstanceID == 0 || appConfigID == 0) {
            return;
        }

        if(currentAppInstance.GetAppInstanceID() == 0) {
            currentAppInstance.SetAppInstanceID(appInstanceID);
        }
        SaveInfoToFile();
    }

    void SaveInfoToFile() {
        // Layout: int version, then the record including its ID, then the checksum from Check over
        // the same record.
        var stream = new MemoryStream(24);
        var output = new ExtendedDataOutputStream(stream);
        output.WriteInt(dataVersion1);
        
        try {
            this.currentAppInstance.Write(output, true);
            output.WriteLong(AppInstanceManager.Check(currentAppInstance));
            output.Flush();
            SaveUtil.WriteAllBytes(Path.Combine(SaveUtil.PersistentDataPath(), savedInfoFile), stream.ToArray());
        }catch(Exception e) {
            Sauron.Instance.LogError("Error while saving AppInstanceManager: "+e);
        }
    }

    /// <summary>
    /// Leaves currentAppInstance untouched when the file is absent, has another version, or
    /// describes a different record. A checksum mismatch or a read error instead clears the current
    /// ID to 0, so the next complete server response sets a new one.
    /// </summary>
    void LoadInfoFromFile() {
        string path = Path.Combine(SaveUtil.PersistentDataPath(), savedInfoFile);
        if(!File.Exists(path)) {
            return;
        }

        var rawData = File.ReadAllBytes(path);
        if(rawData == null) {
            return ;
        }

        try {
            var input = new ExtendedDataInputStream(new MemoryStream(rawData));
            int dataVersion = input.ReadInt();
            if(dataVersion == dataVersion1) {
                var newAppInstance = new AppInstance();
                newAppInstance.Read(input);
                long check = input.ReadLong();
                if(check != AppInstanceManager.Check(newAppInstance)) {
                    currentAppInstance.SetAppInstanceID(0);
                    Sauron.Instance.LogError("checksum failed for AppInstanceManager: checksum failed for AppInstanceManager");
                    return;
                }
                
                // Adopting the saved record brings back its stored ID; if Version or any size
                // differs from the live record, the saved file is ignored.
                if(newAppInstance.EqualsExceptForAppInstanceID(currentAppInstance)) {
                    // the info is for the current app instance, so use the new info
                    this.currentAppInstance = newAppInstance;
                }
            }
            else {
                Sauron.Instance.LogError("Invalid AppInstanceManager data version: "+dataVersion);
            }
        }catch(Exception e) {
            Log.TagE("AppInstanceManager", "Unable to read info from file", e);
            currentAppInstance.SetAppInstanceID(0);
        }
    }

    private static long Check(AppInstance currentValues) {
        return currentValues.Check(null);
    }
}

public static class AppStoreExtensions {
    /// <summary>
    /// Lowercase store name for each enum value; any integer cast to AppStore outside the declared
    /// values gives null.
    /// </summary>
    public static string GetStoreName(this AppStore store) {
        switch(store) {
            case AppStore.Google:
                return "google";

            case AppStore.Amazon:
                return "amazon"; 
             
            case AppStore.Generic:
                return "generic"; 
             
            case AppStore.Fuhu:
                return "fuhu";

            case AppStore.Apple:
                return "apple";

            default:
                return null;
        }
    }

    /// <summary>
    /// An empty identifier counts as null so the built-in default is used; store values without a
    /// case open nothing.
    /// </summary>
    public static void OpenStore(this AppStore store, string identifier = null) {
        string link = null;
        if (string.IsNullOrEmpty(identifier)) {
            identifier = null;
        }
        switch (store) {
            case AppStore.Google: {
                link = "market://details?id=" + (identifier ?? "com.valdarel.aldedex");
                break;
            }
            case AppStore.Amazon: {
                link = "http://www.amazon.com/gp/mas/dl/android?p=" + (identifier ?? "com.valdarel.aldedex");
                break;
            }
            case AppStore.Apple: {
                link = "http://itunes.apple.com/us/app/id" + (identifier ?? Sauron.Instance.AppleID) + "?mt=8";
                break;
            }
        }
        if (link != null) {
            Application.OpenURL(link);
        }
    }
}
}
