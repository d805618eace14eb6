// Stand-in for the AdMob banner plugin's AdMobManager, which the AdMob banner adapter finds by reflection: a banner loads at once.
using System;

public static class AdMobManager {
	public static event Action ReceiveAdEvent;
	public static event Action<string> FailedToReceiveAdEvent;
	public static event Action WillPresentScreenEvent;
	public static event Action DidDismissScreenEvent;
	public static event Action WillDismissScreenEvent;
	public static event Action WillLeaveApplicationEvent;

	public static void ConfigureAdMobAd(string publisherId) {
	}

	public static void LoadAd() {
		if (ReceiveAdEvent != null) {
			ReceiveAdEvent();
		}
	}

	public static void UnloadAd() {
	}

	public static void ShowAd() {
	}

	public static void SetViewOnScreen(bool viewOnScreen) {
	}
}
