// Stand-in for the Amazon Mobile Ads plugin's AmazonAdManager, which the Amazon adapters find by reflection: ads load at once, a shown interstitial is dismissed.
using System;
using System.Collections.Generic;

public static class AmazonAdManager {
	private static readonly List<object> listeners = new List<object>();

	public static event Action AdViewDidLoadEvent;
	public static event Action<string> AdViewDidFailToLoadEvent;
	public static event Action AdViewWillExpandEvent;
	public static event Action AdViewDidCollapseEvent;

	public static void Init(string appId) {
	}

	public static void AddListeners(object listener) {
		listeners.Add(listener);
	}

	public static void LoadInterstitialAd() {
		Tell("InterstitialAdLoaded", "loaded");
	}

	public static void ShowInterstitialAd() {
		Tell("InterstitialAdDismissed", "dismissed");
	}

	public static void ConfigureAmazonAd(string appId) {
	}

	public static void SetShouldLoadSampleAds(bool shouldLoadSampleAds) {
	}

	public static void LoadAd(int width, int height) {
		if (AdViewDidLoadEvent != null) {
			AdViewDidLoadEvent();
		}
	}

	public static void UnloadAd() {
	}

	public static void ShowAd() {
	}

	public static void SetViewOnScreen(bool viewOnScreen) {
	}

	private static void Tell(string method, string message) {
		foreach (var listener in listeners.ToArray()) {
			var handler = listener.GetType().GetMethod(method);
			if (handler != null) {
				handler.Invoke(listener, new object[] { message });
			}
		}
	}
}
