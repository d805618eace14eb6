/*
 * Base for full-screen ads: it shows a ready ad once and runs the caller's callback after the ad
 * is hidden.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Sauron {
	public abstract class InterstitialAdAdapter : AdAdapter {

		internal abstract void LoadAd();
		protected abstract void ShowInterstitial();

		public override AnalyticsAdCategory CurrentAdCategory { get { return AnalyticsAdCategory.Interstitial; } }

		Action runOnClose;

		protected InterstitialAdAdapter(Dictionary<string, System.Object> config) : base(config) {
			// A resume while a callback is pending counts as the ad being hidden, so the callback
			// still runs.
			Aragog.Instance.OnResume += () => {
				if (runOnClose != null) { DidHideModalView(); }
			};
		}

		protected override void DidHideModalView() {
			if (runOnClose != null) {
				// Runs the callback on the main thread and clears it, so it fires only once.
				ThreadingUtil.Instance.RunOnUnityMainThread(runOnClose, 0.0f);
				runOnClose = null;
			}

			base.DidHideModalView();
		}

		internal void DoShowInterstitial(Action runWhenDone) {
			if (AdReady) {
				if (AdReady) { 
					AdReady = false;
					runOnClose = runWhenDone;
					ShowInterstitial();
				} else if (runWhenDone != null) {
					ThreadingUtil.Instance.RunOnUnityMainThread(runWhenDone, 0.0f);
				}
			} else {
				// With no ready ad, the callback runs at once on the caller's thread.
				if (runWhenDone != null) {
					runWhenDone();
				}
			}
		}
	}
}
