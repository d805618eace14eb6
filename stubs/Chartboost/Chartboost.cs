// Stand-in for the Chartboost Unity SDK, which the Chartboost adapter finds by reflection: an interstitial caches at once and shown it is displayed and closed.
using System;
using System.Collections.Generic;

namespace ChartboostSDK {
	public static class Chartboost {
		private static readonly HashSet<string> cached = new HashSet<string>();

		public static event Action<string, int> didFailToLoadInterstitial;
		public static event Action<string> didCacheInterstitial;
		public static event Action<string> didDisplayInterstitial;
		public static event Action<string> didClickInterstitial;
		public static event Action<string> didDismissInterstitial;
		public static event Action<string> didCloseInterstitial;

		public static void DoInitLikeValdaRelWantsToDo(string appId, string appSignature) {
		}

		public static bool hasInterstitial(string location) {
			return cached.Contains(location);
		}

		public static void cacheInterstitial(string location) {
			cached.Add(location);
			if (didCacheInterstitial != null) {
				didCacheInterstitial(location);
			}
		}

		public static void showInterstitial(string location) {
			cached.Remove(location);
			if (didDisplayInterstitial != null) {
				didDisplayInterstitial(location);
			}
			if (didDismissInterstitial != null) {
				didDismissInterstitial(location);
			}
			if (didCloseInterstitial != null) {
				didCloseInterstitial(location);
			}
		}

		/// <summary>
		/// Always false here, because showInterstitial displays and closes within the call.
		/// Chartboost reports true while an impression is on screen.
		/// </summary>
		public static bool isImpressionVisible() {
			return false;
		}

		public static bool EscapePressedIsChartboostUsing() {
			return false;
		}
	}
}
