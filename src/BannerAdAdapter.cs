/*
 * Base for banner adapters. It counts loads since the last refresh request, so a refresh can be
 * skipped when the network has already refreshed the banner by itself.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Rebar.Sauron {
	public abstract class BannerAdAdapter : AdAdapter {

		internal abstract void LoadAd(int maxBannerWidth, int maxBannerHeight);
		protected abstract void UnloadAd();

		int adRefreshes = 0;

		protected BannerAdAdapter (Dictionary<string, System.Object> config) : base(config) {

		}

		protected override void LoadedAd() {
			adRefreshes++;
			base.LoadedAd();
		}

		public void DoLoadFreshBannerAd(int maxBannerWidth, int maxBannerHeight) {
			// A count of 2 or more means at least one self-refresh happened after the last
			// requested load. The count resets, and LoadedAd, which raises it to 1, reports the
			// current ad instead of requesting a new one.
			if (adRefreshes > 1) {
				Sauron.Instance.LogVerbose("Skipping reload of ad (" + this + ") because it has already refreshed itself since the last refresh request");
				adRefreshes = 0;
				LoadedAd();
			} else {
				adRefreshes = 0;
				LoadFreshBannerAd(maxBannerWidth, maxBannerHeight);
			}
		}

		protected abstract void LoadFreshBannerAd(int maxBannerWidth, int maxBannerHeight);

		public void DoUnloadAd() {
			AdReady = false;
			adRefreshes = 0;
			UnloadAd();
		}

		public abstract void InstallAdToScreen(int adAlignment, int maxBannerWidth, int maxBannerHeight);

		public abstract void UpdateViewOnScreen(bool viewOnScreen);
		
		public override AnalyticsAdCategory CurrentAdCategory { get { return AnalyticsAdCategory.Banner; } }

	}
}
