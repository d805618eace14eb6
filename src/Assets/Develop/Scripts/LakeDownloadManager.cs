using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rebar.Util;
using UnityEngine;

public enum LakeDownloadAllowance
{
    Always,
    WifiOnly,
    Never,
}

public enum LakeDownloadStatus
{
    /// <summary>
    ///   The lake's bundle has been downloaded.
    /// </summary>
    Success,

    /// <summary>
    ///   Hasn't ever been started.  It's also possible that this will never be true,
    ///   because downloads start immediately...???
    /// </summary>
    NotStarted,

    /// <summary>
    ///   Used when the download was not allowed under the requested allowance.
    /// </summary>
    NotDownloading,

    /// <summary>
    ///   The download is in progress.
    /// </summary>
    Downloading,

    /// <summary>
    ///   Only used if someone explicitly says they want to stop download this particular
    ///   lake.  This isn't letting wifi status control anything!
    /// </summary>
    Canceled,

    /// <summary>
    ///   Just what it sounds like.
    /// </summary>
    Failed,
}

/// <summary>
/// Keeps one LakeDownloadDelegate per content name while its download is in flight, so repeated
/// requests for the same lake share it. It also keeps a set of scene names already known to be
/// present.
/// </summary>
public static class LakeDownloadManager
{
    const string AssetBundlePrefix = "lakes/";
    const string VersionSeparator = "v5/";

    static HashSet<string> LoadedScenes = new HashSet<string>();
    static Dictionary<string, LakeDownloadDelegate> Downloaders =
        new Dictionary<string, LakeDownloadDelegate>();

    public static void Initialize()
    {
        // Removing before adding means repeated Initialize calls leave LakeUnlocked registered
        // only once.
        NotificationCenter.DefaultCenter.RemoveObserver(typeof(LakeDownloadManager));
        NotificationCenter.DefaultCenter.AddObserver(LakeUnlocked,
            LakeStatusManager.LakeUnlockedNotification);
    }

    /// <summary>
    ///   This method seems pretty dumb, since it could fail if called too early,
    ///   but mainly I wrote it just to put all the logic in one place.
    /// </summary>
    public static bool IsLakeReady(Lake lake)
    {
        // Lakes with SortOrder 0 and the tutorial lake count as ready without any scene lookup.
        if (lake.SortOrder == 0 || lake.ID == "lakeTutorial")
        {
            return true;
        }

        // Only the first location's scene is checked, and the lake must have at least one
        // location.
        string scene = lake.GetLocations()[0].LocationScene;
        if (LoadedScenes.Contains(scene))
        {
            return true;
        }

        // PrefabLoader is only queried on a cache miss. File paths are reduced to bare names so
        // they compare against LocationScene. The set only ever grows.
        LoadedScenes.UnionWith(PrefabLoader.GetScenes().Select(e=>Path.GetFileNameWithoutExtension(e)));

        return LoadedScenes.Contains(scene);
    }

    static string BundleName(Lake lake)
    {
        return LakeDownloadManager.AssetBundlePrefix + lake.ID.ToLower();
    }

    static string ContentName(Lake lake)
    {
        // The content name carries the version segment and the bundle name does not. For ID
        // "LakeA" these are "lakes/v5/lakea" and "lakes/lakea".
        return AssetBundlePrefix + VersionSeparator + lake.ID.ToLower();
    }

    public static LakeDownloadDelegate EnsureLakeReady(Lake lake,
        LakeDownloadAllowance allowance)
    {
        if (IsLakeReady(lake))
        {
            return null;
        }

        string contentName = ContentName(lake);
        // A download already in flight is returned rather than started a second time.
        if (Downloaders.ContainsKey(contentName))
        {
            return Downloaders[contentName];
        }

        var content = new RemoteContentIdentifier(null, contentName, BundleName(lake));
        var d = new LakeDownloadDelegate();
        // The entry is dropped on success and on failure alike, so a later call can try again.
        EventHandler<GetContentSimpleDelegate.RetrievalEventArgs> completed = (sender, args) =>
        {
            Downloaders.Remove(contentName);
        };
        d.OnContentRetrieved += completed;
        d.OnContentNotRetrieved += completed;
        // The delegate is registered before fetching so that a completion raised during this call
        // still finds its entry to remove.
        Downloaders[contentName] = d;

        // first check if you've already got it.
        var shouldFetch = RemoteBundleManager.Instance.IsCached(content);

        // Always fetches regardless of cache. WifiOnly fetches when cached or on a local area
        // network. Any other allowance fetches only when cached.
        switch (allowance)
        {
            case LakeDownloadAllowance.Always:
                {
                    shouldFetch = true;
                    break;
                }

            case LakeDownloadAllowance.WifiOnly:
                {
                    shouldFetch = shouldFetch ||
                        ApplicationUtils.InternetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
                    break;
                }

            default:
                {
                    shouldFetch = shouldFetch || false;
                    break;
                }
        }

        if (shouldFetch)
        {
            RemoteBundleManager.Instance.GetContentAsync(content, d, float.PositiveInfinity);
        }
        else
        {
            // Disallowed makes Status report NotDownloading instead of Failed.
            d.Disallowed = true;
            d.ContentNotRetrieved(String.Empty);
        }

        return d;
    }

    static void LakeUnlocked(Notification note)
    {
        Lake lake = note.UserInfo[LakeStatusManager.LakeKey] as Lake;
        // Unlocking only triggers a fetch when the bundle is cached or the device is on a local
        // area network.
        EnsureLakeReady(lake, LakeDownloadAllowance.WifiOnly);
    }

    public class LakeDownloadDelegate : GetContentSimpleDelegate
    {
        public bool Disallowed;

        /// <summary>
        /// The order of checks decides precedence. Disallowed wins over everything, then a
        /// downloaded bundle, then an error, then cancellation. A positive total size is taken to
        /// mean the transfer has begun.
        /// </summary>
        public LakeDownloadStatus Status
        {
            get
            {
                if (Disallowed)
                {
                    return LakeDownloadStatus.NotDownloading;
                }

                if (DownloadedBundle != null)
                {
                    return LakeDownloadStatus.Success;
                }

                if (!String.IsNullOrEmpty(Error))
                {
                    return LakeDownloadStatus.Failed;
                }

                if (Canceled)
                {
                    return LakeDownloadStatus.Canceled;
                }

                if (TotalSizeInBytes > 0)
                {
                    return LakeDownloadStatus.Downloading;
                }

                return LakeDownloadStatus.NotStarted;
            }
        }
    }
}
