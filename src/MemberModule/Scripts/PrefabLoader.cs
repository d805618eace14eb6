/*
 * Loads Unity assets by name from registered asset bundles, falls back to Resources, and hands
 * each result to callbacks. LoadObject gives LoadCoroutine to ThreadingUtil. The coroutine merges
 * concurrent requests for one name through the static pending table, searches the non-scene
 * bundles, then Resources, and finally calls every queued callback with the asset or null. The
 * bundle sets are static and shared by all callers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Rebar.Util {
    public class PrefabLoader {
        public delegate void LoadCallback<T>(T loadedObject);

        /// <summary>
        /// Only these bundles are searched for assets. HashSet order is unspecified, so when
        /// several bundles hold the same asset name, which one wins is not defined.
        /// </summary>
        private static HashSet<AssetBundle> assetBundles = new HashSet<AssetBundle>();
        private static HashSet<AssetBundle> sceneBundles = new HashSet<AssetBundle>();

        private class LoadInfo<T> where T : UnityEngine.Object {
            public LoadCallback<T> Callbacks;

            public LoadInfo(LoadCallback<T> callback) {
                Callbacks = callback;
            }

            public void AddCallback(LoadCallback<T> callback) {
                Callbacks += callback;
            }
        }

        // In order to allow multiple load requests to share the same response, we track each in-process
        // load request using this private Dictionary object.
        private static Dictionary<string, object> pending = new Dictionary<string, object>();

        public static void AddAssetBundle(AssetBundle bundle) {
            if (bundle == null) {
                Debug.LogWarning("Null asset bundles cannot be added to PrefabLoader");
                return;
            }
            // A bundle with any scene path counts as a scene bundle, so its other assets are never
            // searched.
            bool isScene = bundle.GetAllScenePaths().Length > 0;
            if (isScene) {
                sceneBundles.Add(bundle);
            }
            else {
                assetBundles.Add(bundle);
            }
        }

        public static void RemoveAssetBundle(AssetBundle bundle) {
            assetBundles.Remove(bundle);
            sceneBundles.Remove(bundle);
        }

        public static IEnumerable<string> GetScenes() {
            return sceneBundles.SelectMany(e => e.GetAllScenePaths());
        }

        public static void LoadObject<T>(string name, LoadCallback<T> callback, bool asynchronous = false) where T : UnityEngine.Object {
            // Calling LoadCoroutine only builds the iterator, and none of its body runs until it
            // is enumerated, so callbacks fire from the coroutine rather than inside this call.
            ThreadingUtil.Instance.RunLater(LoadCoroutine(name, callback, asynchronous), 0f);
        }

        public static void Load(string name, LoadCallback<UnityEngine.GameObject> callback, bool asynchronous = false) {
            LoadObject(name, callback, asynchronous);
        }

        // Convenience method to return a particular component on a particular prefab.
        public static T GetPrefabComponent<T>(string name) where T : UnityEngine.Component {
            T Result = null;
            // Result holds whatever this callback has assigned by the time Load returns.
            Load(name, (GameObject obj) => {
                Result = obj.GetComponent<T>();
            });
            return Result;
        }

        public static System.Collections.IEnumerator LoadCoroutine<T>(string name, LoadCallback<T> callback, bool asynchronous) where T : UnityEngine.Object {
            // If there's already a load in progress with this name, we need to just add our
            // callback to the list and return.
            LoadInfo<T> loadInfo = null;
            if (pending.ContainsKey(name)) {
                // Entries are stored as object because T varies. A pending load of the same name
                // with a different T fails this cast, so a new load starts and replaces the
                // pending entry.
                loadInfo = pending[name] as LoadInfo<T>;
            }
            if (loadInfo != null) {
                loadInfo.AddCallback(callback);
                yield break;
            }

            loadInfo = new LoadInfo<T>(callback);
            pending[name] = loadInfo;

            T loaded = null;
            // Bundles are searched by file name only, so "UI/Menus/Pause" looks for "Pause", while
            // Resources below gets the full path.
            var rootName = Path.GetFileName(name);
            foreach (var bundle in assetBundles) {
                if (!bundle.Contains(rootName)) {
                    continue;
                }
                if (!asynchronous) {
                    try {
                        loaded = bundle.LoadAsset<T>(rootName);
                    } catch (NullReferenceException ex) {
                        Debug.LogException(new Exception($"NullReferenceException trying to load asset \"{rootName}\" from bundle {bundle}", ex));
                    }
                }
                else {
                    var request = bundle.LoadAssetAsync<T>(rootName);
                    if (request != null) {
                        yield return request;
                        loaded = request.asset as T;
                    }
                }
                // Uses UnityEngine.Object's bool conversion, which is false for null or destroyed
                // objects; the first hit ends the search.
                if (loaded) {
                    break;
                }
            }
            if (loaded == null) {
                // We also need to check Resources.
                if (asynchronous) {
                    var request = Resources.LoadAsync<T>(name);
                    if (request != null) {
                        yield return request;
                        loaded = request.asset as T;
                    }
                }
                else {
                    loaded = Resources.Load<T>(name);
                }
            }

            // The entry is cleared before the callbacks run, so a callback that requests the same
            // name starts a fresh load instead of joining this finished one.
            pending.Remove(name);

            // On failure the error is logged, and the callbacks still run and receive null.
            if (loaded == null) {
                Debug.LogError("Unable to load a game object named \"" + name + "\" from any asset bundle or resources. Check the naming, asset bundle assignments, and be sure that the appropriate asset bundle was loaded (and given to PrefabLoader.)");
            }

            CallCallbacks(loadInfo, name, loaded);
        }

        private static void CallCallbacks<T>(LoadInfo<T> loadInfo, string name, T loaded) where T : UnityEngine.Object {
            // GetInvocationList caches the list of delegates before any of them run.
            var callbackValues = loadInfo.Callbacks.GetInvocationList();
            foreach(var c in callbackValues) {
                if(c == null) continue;
                // Each callback runs in its own try, so one that throws does not stop the others;
                // when its target is a Unity object, the exception is logged with that object as
                // context.
                try {
                    ((LoadCallback<T>)c).Invoke(loaded);
                } catch (Exception ex) {
                    Debug.LogError("Exception raised in callback after loading " + name);
                    var target = c.Target;
                    if(target is UnityEngine.Object) {
                        Debug.LogException(ex, (UnityEngine.Object)target);
                    }
                    else {
                        Debug.LogException(ex);
                    }
                }
            }
        }
    }
}
