using UnityEngine;

namespace Rebar.Util {
public static class AssetBundleLoader {
	// No platform manifest bundle ships with the game: bundles are told apart by their token's version.
	public static AssetBundleManifest GetAssetBundleManifest() {
		return null;
	}
}
}
