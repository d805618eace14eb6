// Stand-in for the Vungle Unity plugin's VungleManager, which the Vungle adapter finds by reflection: an ad is always cached and shown it closes after playing.
using System;

public static class VungleManager {
	public static event Action CachedAdAvailableEvent;
	public static event Action<string> OnAdUnavailableEvent;
	public static event Action WillShowAdEvent;
	public static event Action<bool> WillCloseAdWithViewInfoEvent;
	public static event Action WillCloseProductSheetEvent;

	public static void ConfigureVungle(string appId) {
	}

	public static bool IsAdCached() {
		return true;
	}

	public static void ShowInterstitial() {
		if (WillShowAdEvent != null) {
			WillShowAdEvent();
		}
		if (WillCloseAdWithViewInfoEvent != null) {
			WillCloseAdWithViewInfoEvent(false);
		}
	}
}
