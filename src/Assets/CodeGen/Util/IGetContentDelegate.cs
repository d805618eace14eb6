/*
 * Callbacks a content download reports to: success with bundle and token, failure text, progress,
 * and whether to go on.
 */
using UnityEngine;

namespace Rebar.Util {
public interface IGetContentDelegate {
	void ContentRetrieved(AssetBundle bundle, RemoteContentToken cacheToken);
	void ContentNotRetrieved(string error);
	void Progress(float percent, int totalSizeInBytes);
	bool ShouldContinue(float timeSinceLastUpdate);
}
}
