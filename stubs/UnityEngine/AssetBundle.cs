// Stand-in for Unity's asset bundles (AssetBundle, AssetBundleRequest): a bundle holds nothing, so every load answers null.
namespace UnityEngine
{
	public class AssetBundle : Object
	{
	}

	public class AssetBundleRequest : AsyncOperation
	{
	}
}
