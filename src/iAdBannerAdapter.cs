/*
 * Stub banner adapter: every load fails at once with AdditionalFail, and the unload, refresh,
 * install and visibility calls do nothing.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Rebar.Sauron {
	public class iAdBannerAdapter : BannerAdAdapter {

		public iAdBannerAdapter(Dictionary<string, object> config) : base(config) {

		}

		internal override void LoadAd(int maxBannerWidth, int maxBannerHeight) {
			// Reports the failure synchronously; no request is made.
			FailedToLoadAd("Trying to use iAds on Android", true, AdLoadFailureType.AdditionalFail);
		}

		public override string Type {
			get {
				return "iAd";
			}
		}

		protected override void UnloadAd() {
			
		}

		protected override void LoadFreshBannerAd(int maxBannerWidth, int maxBannerHeight) {
			
		}

		public override void InstallAdToScreen(int adAlignment, int maxBannerWidth, int maxBannerHeight) {
			
		}

		public override void UpdateViewOnScreen(bool viewOnScreen) {
			
		}





		private void OnBannerLoaded() {
			notified = true; // Don't start time-out handler
			LoadedAd();
		}

		private void OnBannerClicked() {
			AdClicked();
		}

		}
}
