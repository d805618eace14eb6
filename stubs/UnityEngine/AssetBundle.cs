// Stand-in for Unity's asset bundles (AssetBundle, AssetBundleRequest): a bundle holds no assets, so every load answers null; a downloaded bundle in the plain form {"scenes": [paths]} holds those scenes, and one that is a prefab in the JSON form of Resources holds it as its main asset.
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		string[] scenePaths = new string[0];
		string prefabText;
		GameObject prefab;

		public AssetBundle() { }

		internal AssetBundle(byte[] bytes)
		{
			try {
				using (JsonDocument document = JsonDocument.Parse(bytes)) {
					JsonElement scenes;
					if (document.RootElement.ValueKind == JsonValueKind.Object && document.RootElement.TryGetProperty("scenes", out scenes)) {
						List<string> paths = new List<string>();
						foreach (JsonElement scene in scenes.EnumerateArray()) {
							paths.Add(scene.GetString());
						}
						scenePaths = paths.ToArray();
					}
					else if (document.RootElement.ValueKind == JsonValueKind.Object && document.RootElement.TryGetProperty("components", out _)) {
						prefabText = System.Text.Encoding.UTF8.GetString(bytes);
					}
				}
			}
			catch (System.Exception e) when (e is JsonException || e is System.InvalidOperationException) {
			}
		}

		public Object mainAsset
		{
			get {
				if (prefabText != null && !prefab) {
					prefab = Prefab.Build(prefabText, "AssetBundle", "mainAsset");
				}
				return prefab;
			}
		}

		public bool Contains(string name)
		{
			return false;
		}

		public string[] GetAllScenePaths()
		{
			return (string[])scenePaths.Clone();
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return null;
		}

		public AssetBundleRequest LoadAssetAsync<T>(string name)
		{
			return new AssetBundleRequest();
		}

		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public class AssetBundleManifest : Object
	{
		public Hash128 GetAssetBundleHash(string assetBundleName)
		{
			return new Hash128();
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset
		{
			get { return null; }
		}
	}
}
