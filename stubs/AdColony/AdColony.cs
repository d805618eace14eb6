// Stand-in for the AdColony Unity SDK, which the AdColony adapter finds by reflection: a video is always available and plays to the end.
using System;

public static class AdColony {
	public static Action<bool, string> OnAdAvailabilityChange;
	public static Action OnVideoStarted;
	public static Action<bool> OnVideoFinished;

	public static void Configure(string appVersion, string appId, string[] zoneIds) {
	}

	public static bool IsVideoAvailable() {
		return true;
	}

	public static string StatusForZone(string zoneId) {
		return "active";
	}

	public static void ShowVideoAd() {
		if (OnVideoStarted != null) {
			OnVideoStarted();
		}
		if (OnVideoFinished != null) {
			OnVideoFinished(true);
		}
	}
}
