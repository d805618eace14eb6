using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Rebar.Util {
public class RemoteBundleManager {
	const string ContentRequestURL = "https://content.example/content";

	public string DefaultBucket { get; set; }

	private RemoteBundleManager() { }
	static RemoteBundleManager instance = new RemoteBundleManager();
	public static RemoteBundleManager Instance {
		get {
			return instance;
		}
	}

	Dictionary<string, RemoteContentToken> tokens;
	Dictionary<RemoteContentToken, AssetBundle> loadedBundles = new Dictionary<RemoteContentToken, AssetBundle>();
	Dictionary<string, List<IGetContentDelegate>> downloadListeners;

	static string GetTokensFilePath() {
		return Path.Combine(ApplicationUtils.PersistentDataPath, "downloadedBundles.json");
	}

	void ReadTokensFromFile() {
		tokens = new Dictionary<string, RemoteContentToken>();
		var filePath = GetTokensFilePath();
		if(!File.Exists(filePath)) { return; }

		JSONObject topLevel;
		try {
			topLevel = JSONObject.Parse(File.ReadAllText(GetTokensFilePath()));
		}catch(Exception e) {
			Debug.LogError("Error reading remote bundle token file: " + e);
			return;
		}

		if(topLevel == null) { return; }

		foreach(var keyValue in topLevel) {
			var token = RemoteContentToken.GenerateToken(keyValue.Value.Obj, out var error);
			if(token != null) {
				tokens[keyValue.Key] = token;
			}
		}
	}
	void WriteTokensToFile() {
		if(tokens == null) { return; }
		var filePath = GetTokensFilePath();
		var topLevel = new JSONObject();
		foreach(var keyValue in tokens) {
			topLevel[keyValue.Key] = keyValue.Value.ToJSON();
		}
		File.WriteAllText(filePath, topLevel.ToString());
	}

	public RemoteContentToken GetTokenForContent(RemoteContentIdentifier RCI) {
		if(RCI == null) { return null; }
		if(string.IsNullOrEmpty(RCI.ContentName)) { return null; }
		if(tokens == null) {
			ReadTokensFromFile();
		}
		var key = (RCI.BucketName ?? DefaultBucket) + " " + RCI.ContentName;
		return tokens.Get(key, null);
	}

	void SetTokenForContent(RemoteContentToken token, AssetBundle bundle, string bucketName, string contentName) {
		if(tokens == null) {
			ReadTokensFromFile();
		}
		var key = bucketName + " " + contentName;
		if(token == null) {
			if(!tokens.Remove(key)) { return; }
		}else {
			tokens[key] = token;
			loadedBundles[token] = bundle;
			PrefabLoader.AddAssetBundle(bundle);
		}

		WriteTokensToFile();
	}

	void RemoveToken(RemoteContentToken token, bool unloadAllLoadedObjects) {
		if(tokens == null) {
			ReadTokensFromFile();
		}

		string keyToRemove = null;
		foreach(var pair in tokens) {
			if(pair.Value.Equals(token)) {
				keyToRemove = pair.Key;
				break;
			}
		}
		if(keyToRemove != null) {
			tokens.Remove(keyToRemove);
		}
		WriteTokensToFile();

		var existingContent = loadedBundles.Get(token, null);
		if(existingContent != null) {
			existingContent.Unload(unloadAllLoadedObjects);
		}
	}

	public bool IsCached(RemoteContentToken token, [Optional]Hash128 hash) {
		if(token == null || token.IsExpired) { return false; }
		if(hash.isValid) {
			return Caching.IsVersionCached(token.URL, hash);
		}else {
			return Caching.IsVersionCached(token.URL, token.version);
		}
	}
	public bool IsCached(RemoteContentIdentifier RCI) {
		return IsCached(GetTokenForContent(RCI), GetHashForIdentifier(RCI));
	}
	public void Use(RemoteContentIdentifier RCI) {
		if(RCI == null) { return; }
		var token = GetTokenForContent(RCI);
		if(token == null) { return; }

		var hash = GetHashForIdentifier(RCI);
		Caching.MarkAsUsed(token.URL, hash);
	}
	public void Delete(RemoteContentToken token, bool unloadAllLoadedObjects) {
		if(token == null) { return; }

		var url = "http://127.0.0.1/" + Path.GetFileName(token.URL);
		var www = WWW.LoadFromCacheOrDownload(url, token.version, token.crc + 1u);

		RemoveToken(token, unloadAllLoadedObjects);
	}
	Hash128 GetHashForIdentifier(RemoteContentIdentifier RCI) {
		var manifest = AssetBundleLoader.GetAssetBundleManifest();
		if(manifest == null) {
			return new Hash128();
		}else {
			return manifest.GetAssetBundleHash(RCI.BundleName);
		}
	}

	public void Refresh(RemoteContentToken token) {
		RemoveToken(token, true);
	}

	public void RecheckTokenForContent(RemoteContentIdentifier rci) {
		var oldToken = GetTokenForContent(rci);
		if(oldToken != null) {
			//Just call the coroutine manually so we don't try to download a new bundle immediately
			ThreadingUtil.Instance.RunLater(RedownloadToken(oldToken, rci.BucketName, rci.ContentName), 0);
		}
	}

	public void Unload(RemoteContentToken token, bool unloadAllLoadedObjects) {
		if(loadedBundles.TryGetValue(token, out var bundle)) {
			bundle.Unload(unloadAllLoadedObjects);
			loadedBundles.Remove(token);
		}
	}

	public void GetContentAsync(RemoteContentIdentifier RCI, IGetContentDelegate callback, float timeout = float.PositiveInfinity) {
		if(ThreadingUtil.Instance.IsMainThread) {
			ThreadingUtil.Instance.RunLater(GetContentCoroutine(RCI, callback, timeout), 0);
		}else {
			ThreadingUtil.Instance.RunOnUnityMainThread(()=>{
				GetContentAsync(RCI, callback, timeout);
			}, 0);
		}
	}

	bool RegisterListener(string listenerListKey, IGetContentDelegate callback) {
		if(downloadListeners == null) {
			downloadListeners = new Dictionary<string, List<IGetContentDelegate>>();
		}
		if(downloadListeners.TryGetValue(listenerListKey, out var callbackList)) {
			//only register one listener per key
			var index = callbackList.IndexOf(callback);
			if(index >= 0) { return index == 0; }
			callbackList.Add(callback);
			return false;
		}else {
			callbackList = new List<IGetContentDelegate>();
			callbackList.Add(callback);
			downloadListeners[listenerListKey] = callbackList;
			return true;
		}
	}
	void CallAllListeners(string listenerListKey, Action<IGetContentDelegate> action, bool removeWhenDone) {
		if(downloadListeners.TryGetValue(listenerListKey, out var callbackList)) {
			foreach(var listener in callbackList) {
				action(listener);
			}

			if(removeWhenDone) {
				downloadListeners.Remove(listenerListKey);
			}
		}
	}

	static WWW BeginTokenDownload(string bucketName, string contentName) {
		var form = new WWWForm();
		form.AddField("bucketName", bucketName);
		form.AddField("contentName", contentName);
		form.AddField("screenWidth", Screen.width);
		form.AddField("screenHeight", Screen.height);
		var platform =
			#if UNITY_EDITOR_OSX
				"standaloneosx"
			#elif UNITY_ANDROID
				"android"
			#elif UNITY_IOS
				"ios"
			#elif UNITY_STANDALONE_OSX
				"standaloneosx"
			#else
				"unknown"
			#endif
			;
		form.AddField("platform", platform);

		return new WWW(ContentRequestURL, form);
	}

	public IEnumerator GetContentCoroutine(RemoteContentIdentifier RCI, IGetContentDelegate listener, float timeout = float.PositiveInfinity) {
		if(listener == null) {
			Debug.LogError("A listener must be provided for fetching a remote asset bundle.");
			yield break;
		}

		var bucketName = RCI.BucketName ?? DefaultBucket;
		var contentName = RCI.ContentName;
		if(string.IsNullOrEmpty(bucketName) || string.IsNullOrEmpty(contentName)) {
			listener.ContentNotRetrieved("Empty bucket or content name");
			yield break;
		}

		var listenerListKey = bucketName + " " + contentName;
		if(!RegisterListener(listenerListKey, listener)) {
			//Someone else is already doing this, so just let the listener get hooked up.
			yield break;
		}

		var token = GetTokenForContent(RCI);
		string error;
		if(token == null || token.IsExpired) {
			var tokenResponse = BeginTokenDownload(bucketName, contentName);
			while(!tokenResponse.isDone && (timeout -= Time.deltaTime) >= 0) {
				yield return null;
			}
			if(!tokenResponse.isDone) {
				//Download error or timeout
				CallAllListeners(listenerListKey, (callback) => {
					callback.ContentNotRetrieved("Timeout downloading token for " + RCI);
				}, true);
				yield break;
			}else if(!string.IsNullOrEmpty(tokenResponse.error)) {
				CallAllListeners(listenerListKey, (callback) => {
					callback.ContentNotRetrieved(tokenResponse.error);
				}, true);
				yield break;
			}

			var newToken = RemoteContentToken.GenerateToken(tokenResponse.text, out error);
			if(newToken == null && string.IsNullOrEmpty(error)) {
				error = "Invalid token response for " + RCI;
			}
			if(!string.IsNullOrEmpty(error)) {
				CallAllListeners(listenerListKey, (callback) => {
					callback.ContentNotRetrieved(error);
				}, true);
				yield break;
			}
			if(token != null && !newToken.Equals(token)) {
				Delete(token, false);
			}
			token = newToken;
		}

		var finalDownload = DownloadBundle(RCI, token, listener, timeout);
		while(finalDownload.MoveNext()) {
			yield return finalDownload.Current;
		}
	}
	IEnumerator RedownloadToken(RemoteContentToken token, string bucketName, string contentName, float timeout = float.PositiveInfinity) {
		if(token == null) {
			yield break;
		}

		if(bucketName == null) {
			bucketName = DefaultBucket;
		}
		if(string.IsNullOrEmpty(bucketName) || string.IsNullOrEmpty(contentName)) {
			yield break;
		}

		//Token might be expired but this is a best-effort check to see if there is a new bundle.
		var tokenResponse = BeginTokenDownload(bucketName, contentName);
		while(!tokenResponse.isDone && (timeout -= Time.deltaTime) >= 0) {
			yield return null;
		}
		if(!tokenResponse.isDone) {
			//Download error or timeout
			yield break;
		}else if(!string.IsNullOrEmpty(tokenResponse.error)) {
			yield break;
		}

		string error;
		var newToken = RemoteContentToken.GenerateToken(tokenResponse.text, out error);
		if(newToken == null || !string.IsNullOrEmpty(error)) {
			yield break;
		}
		if(token != null && !newToken.Equals(token)) {
			Refresh(token);
		}
	}

	public IEnumerator DownloadBundle(RemoteContentIdentifier RCI, RemoteContentToken token, IGetContentDelegate aCallback, float timeout = float.PositiveInfinity) {
		var bucketName = RCI.BucketName ?? DefaultBucket;
		var contentName = RCI.ContentName;
		var listenerListKey = bucketName + " " + contentName;

		if(!RegisterListener(listenerListKey, aCallback)) {
			yield break;
		}

		var bundle = loadedBundles.Get(token, null);
		if(bundle != null) {
			Use(RCI);
		}else {
			var hash = GetHashForIdentifier(RCI);
			WWW contentResponse;
			if(hash.isValid) {
				if(token.hasCRC) {
					contentResponse = WWW.LoadFromCacheOrDownload(token.URL, hash, token.crc);
				}else {
					contentResponse = WWW.LoadFromCacheOrDownload(token.URL, hash);
				}
			}else {
				if(token.hasCRC) {
					contentResponse = WWW.LoadFromCacheOrDownload(token.URL, token.version, token.crc);
				}else {
					contentResponse = WWW.LoadFromCacheOrDownload(token.URL, token.version);
				}
			}

			float lastProgress = -1;
			float lastUpdateTime = Time.unscaledTime;
			while(true) {
				CallAllListeners(listenerListKey, (callback) => {
					callback.Progress(contentResponse.progress, token.contentSize);
				}, false);

				lastProgress = contentResponse.progress;

				if(!contentResponse.isDone) {
					//Delay
					yield return new WaitForSeconds(0.1f);
				}

				if(contentResponse.progress > lastProgress) {
					lastUpdateTime = Time.unscaledTime;
				}

				var timeSinceLastUpdate = Time.unscaledTime - lastUpdateTime;
				var shouldContinue = !contentResponse.isDone && timeSinceLastUpdate < timeout;

				if(shouldContinue) {
					CallAllListeners(listenerListKey, (callback) => {
						shouldContinue &= callback.ShouldContinue(timeSinceLastUpdate);
					}, false);
				}

				if(!shouldContinue) {
					break;
				}
			}

			if(!contentResponse.isDone) {
				//Download error or timeout
				contentResponse.Dispose();
				CallAllListeners(listenerListKey, (callback) => {
					callback.ContentNotRetrieved("Timeout downloading bundle for " + token);
				}, true);
				yield break;
			}else if(!string.IsNullOrEmpty(contentResponse.error)) {
				CallAllListeners(listenerListKey, (callback) => {
					callback.ContentNotRetrieved(contentResponse.error);
				}, true);
				yield break;
			}

			bundle = contentResponse.assetBundle;
		}

		if(bundle == null) {
			CallAllListeners(listenerListKey, (callback) => {
				callback.ContentNotRetrieved("Response did not contain a valid asset bundle");
			}, true);
		}else {
			SetTokenForContent(token, bundle, bucketName, contentName);
			CallAllListeners(listenerListKey, (callback) => {
				callback.Progress(1, token.contentSize);
			}, false);
			CallAllListeners(listenerListKey, (callback) => {
				callback.ContentRetrieved(bundle, token);
			}, true);
		}
	}
}

public class RemoteContentIdentifier {
	public readonly string BucketName;
	public readonly string ContentName;
	public readonly string BundleName;

	public RemoteContentIdentifier(JSONObject obj) {
		if(obj.ContainsKey("bucketName")) {
			BucketName = obj.GetString("bucketName");
		}
		if(obj.ContainsKey("contentName")) {
			ContentName = obj.GetString("contentName");
		}
		if(obj.ContainsKey("bundleName")) {
			BundleName = obj.GetString("bundleName");
		}else {
			BundleName = ContentName;
		}
	}
	public RemoteContentIdentifier(string bucketName, string contentName, string bundleName = null) {
		BucketName = bucketName;
		ContentName = contentName;
		BundleName = bundleName ?? ContentName;
	}

	public bool HasContent { get { return !string.IsNullOrEmpty(ContentName); } }

	public override string ToString() {
		return ToJSON().ToString();
	}

	public virtual JSONObject ToJSON(JSONObject obj = null) {
		if(obj == null) { obj = new JSONObject(); }

		if(BucketName != null) {
			obj["bucketName"] = BucketName;
		}
		if(ContentName != null) {
			obj["contentName"] = ContentName;
		}
		if(BundleName != null && BundleName != ContentName) {
			obj["bundleName"] = BundleName;
		}

		return obj;
	}

	public override bool Equals(object obj) {
		var other = obj as RemoteContentIdentifier;
		return other != null &&
			BucketName == other.BucketName &&
			ContentName == other.ContentName &&
			BundleName == other.BundleName;
	}

	public override int GetHashCode() {
		return (BucketName ?? "bucket").GetHashCode() ^ (ContentName ?? "content").GetHashCode() ^ (BundleName ?? "bundle").GetHashCode();
	}
}

public sealed class RemoteContentToken {
	internal readonly string URL;
	internal readonly int version;
	internal readonly uint crc;
	internal readonly bool hasCRC;
	internal readonly int contentSize;
	internal bool stale;

	private RemoteContentToken(JSONObject jsonObj) {
		URL = jsonObj.GetString("contentURL");
		URL = URL.Replace("\\/", "/");
		URL = URL.Replace(" ", "+");
		if(jsonObj.ContainsKey("contentVersion")) {
			version = (int)jsonObj.GetNumber("contentVersion");
		}
		hasCRC = jsonObj.ContainsKey("contentCRC");
		if(hasCRC) {
			crc = (uint)jsonObj.GetNumber("contentCRC");
		}
		contentSize = -1;
		if(jsonObj.ContainsKey("contentSize")) {
			contentSize = (int)jsonObj.GetNumber("contentSize");
		}
	}

	public static RemoteContentToken GenerateToken(string json, out string error) {
		return GenerateToken(JSONObject.Parse(json), out error);
	}
	public static RemoteContentToken GenerateToken(JSONObject obj, out string error) {
		error = null;
		if(obj == null) {
			return null;
		}
		if(obj.ContainsKey("error")) {
			error = obj.GetString("error");
			return null;
		}
		if(!obj.ContainsKey("contentURL")) {
			error = "No URL returned";
			return null;
		}
		return new RemoteContentToken(obj);
	}

	public static RemoteContentToken TokenForLocalBundle(string path, string assetBundleName, out string error) {
		var fullPath = Path.Combine(path, assetBundleName);
		if(!File.Exists(fullPath)) {
			error = "File " + fullPath + " does not exist";
			return null;
		}

		var manifest = AssetBundleLoader.GetAssetBundleManifest();
		if(manifest == null) {
			error = "Asset Bundle Manifest not loaded";
			return null;
		}
		var hash = manifest.GetAssetBundleHash(assetBundleName);
		if(!hash.isValid) {
			error = "Invalid hash " + hash.ToString();
			return null;
		}

		var url = "file://" + fullPath;
		long version = 1;
		long size = new FileInfo(fullPath).Length;
		var jsonObj = new JSONObject();
		jsonObj["contentURL"] = url;
		jsonObj["contentVersion"] = version;
		jsonObj["contentSize"] = size;

		return GenerateToken(jsonObj, out error);
	}

	public override bool Equals(object obj) {
		var other = obj as RemoteContentToken;
		return other != null &&
			URL.Equals(other.URL) &&
			version == other.version &&
			crc == other.crc &&
			hasCRC == other.hasCRC &&
			contentSize == other.contentSize;
	}

	public override int GetHashCode() {
		return URL.GetHashCode() ^ version.GetHashCode() ^ crc.GetHashCode() ^ hasCRC.GetHashCode() ^ contentSize.GetHashCode();
	}

	public override string ToString() {
		return ToJSON().ToString();
	}

	public JSONObject ToJSON(JSONObject obj = null) {
		if(obj == null) { obj = new JSONObject(); }

		obj["contentURL"] = new JSONValue(URL);
		obj["contentVersion"] = new JSONValue((double)version);
		if(hasCRC) {
			obj["contentCRC"] = new JSONValue((long)crc);
		}
		if(contentSize >= 0) {
			obj["contentSize"] = new JSONValue((long)contentSize);
		}

		return obj;
	}

	public void ExpireToken() {
		stale = true;
	}

	public bool IsExpired { get { return stale; } }
}
}
