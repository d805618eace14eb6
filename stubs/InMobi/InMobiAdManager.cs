// Stand-in for the InMobi plugin's InMobiAdManager, which the InMobi interstitial adapter finds by reflection: an interstitial loads at once and shown it is dismissed.
using System.Collections.Generic;

public static class InMobiAdManager {
	private static readonly List<object> listeners = new List<object>();

	public static void Init(string appId) {
	}

	public static void AddListeners(object listener) {
		listeners.Add(listener);
	}

	public static void LoadInterstitialAd(string appId) {
		Tell("onInterstitialLoadedEvent");
	}

	public static void ShowInterstitialAd() {
		Tell("onShowInterstitialScreenEvent");
		Tell("onDismissInterstitialScreenEvent");
	}

	private static void Tell(string method) {
		foreach (var listener in listeners.ToArray()) {
			var handler = listener.GetType().GetMethod(method);
			if (handler != null) {
				handler.Invoke(listener, null);
			}
		}
	}
}
