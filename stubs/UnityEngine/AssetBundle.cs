// Stand-in for Unity's asset bundles (AssetBundle, AssetBundleRequest): a bundle holds nothing, so every load answers null.
namespace UnityEngine
{
	public class AssetBundle : Object
	{
		public Object mainAsset
		{
			get { return null; }
		}

		public bool Contains(string name)
		{
			return false;
		}

		public string[] GetAllScenePaths()
		{
			return new string[0];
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

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset
		{
			get { return null; }
		}
	}
}
