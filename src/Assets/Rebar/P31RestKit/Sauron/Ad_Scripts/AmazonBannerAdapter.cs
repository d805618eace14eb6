/*
 * Forwards banner calls to AmazonAdManager, found by reflection, and maps its static events to
 * base-adapter notifications. The constructor reads appID, substituting a fixed ID in sample mode.
 * The AmazonAppID setter subscribes this instance's handlers, then calls ConfigureAmazonAd and, in
 * sample mode, SetShouldLoadSampleAds. First loads and fresh reloads both pass the requested width
 * with a fixed height of 50.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Rebar.Sauron {
	public class AmazonBannerAdapter : BannerAdAdapter {
		
		/// <summary>
		/// Null when the manager type cannot be resolved; LoadAd then reports a failure instead of
		/// calling it.
		/// </summary>
		private Type amazonManagerClassReference;
		
		public AmazonBannerAdapter(Dictionary<string, object> config) : base(config) {
			try {
				amazonManagerClassReference = System.Type.GetType ("AmazonAdManager, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
			} catch (Exception) {
			}
			if (amazonManagerClassReference != null) {
				ConfigureAmazonBannerAdapter(config);
			}
		}
		
		void ConfigureAmazonBannerAdapter(Dictionary<string, object> config) {
			var appId = Rebar.Util.DictionaryExtensions.Get<string, string, object>(config, "appID", null);
			if (AdManager.Instance.ShouldLoadSampleAds()) {
				appId = "YOUR_AMAZON_SAMPLE_APP_ID";
			}
			// A missing or empty ID skips event subscription and manager configuration entirely.
			if (appId == null || appId.Length == 0) {
				return;
			}
			AmazonAppID = appId;
		}
		
		internal override void LoadAd(int maxBannerWidth, int maxBannerHeight) {
			if (amazonManagerClassReference == null) {
				FailedToLoadAd("Amazon class was not found.", true, AdLoadFailureType.AdditionalFail);
				return;
			}
			CallAmazonLoadAd(maxBannerWidth, maxBannerHeight);
		}
		
		public override string Type {
			get {
				return "Amazon";
			}
		}

		void CallAmazonLoadAd(int maxBannerWidth, int maxBannerHeight) {
			// maxBannerHeight is ignored, so a request 320 wide becomes LoadAd(320, 50).
			amazonManagerClassReference.GetMethod("LoadAd").Invoke(null, new object[] { maxBannerWidth, 50 /* regular banner height */});
		}
		
		protected override void UnloadAd() {
			amazonManagerClassReference.GetMethod ("UnloadAd").Invoke (null, null);
		}
		
		protected override void LoadFreshBannerAd(int maxBannerWidth, int maxBannerHeight) {
			CallAmazonLoadAd(maxBannerWidth, maxBannerHeight);
		}
		
		public override void InstallAdToScreen(int adAlignment, int maxBannerWidth, int maxBannerHeight) {
			amazonManagerClassReference.GetMethod ("ShowAd").Invoke (null, null);
		}
		
		public override void UpdateViewOnScreen(bool viewOnScreen) {
			amazonManagerClassReference.GetMethod ("SetViewOnScreen").Invoke (null, new object[] { viewOnScreen });
		}
		
		/// <summary>
		/// Write-only; setting it performs the whole configuration. Handlers are attached to static
		/// events, so every live instance receives every event.
		/// </summary>
		private string AmazonAppID {
			set {
				amazonManagerClassReference.GetEvent("AdViewDidCollapseEvent").AddEventHandler (null, Delegate.CreateDelegate(amazonManagerClassReference.GetEvent ("AdViewDidCollapseEvent").EventHandlerType, this, "HandleAdViewDidCollapseEvent"));
				amazonManagerClassReference.GetEvent("AdViewDidFailToLoadEvent").AddEventHandler (null, Delegate.CreateDelegate(amazonManagerClassReference.GetEvent ("AdViewDidFailToLoadEvent").EventHandlerType, this, "HandleAdViewDidFailToLoadEvent"));
				amazonManagerClassReference.GetEvent("AdViewDidLoadEvent").AddEventHandler (null, Delegate.CreateDelegate(amazonManagerClassReference.GetEvent ("AdViewDidLoadEvent").EventHandlerType, this, "HandleAdViewDidLoadEvent"));
				amazonManagerClassReference.GetEvent("AdViewWillExpandEvent").AddEventHandler (null, Delegate.CreateDelegate(amazonManagerClassReference.GetEvent ("AdViewWillExpandEvent").EventHandlerType, this, "HandleAdViewWillExpandEvent"));
				amazonManagerClassReference.GetMethod("ConfigureAmazonAd").Invoke(null, new string[] { value });
				if (AdManager.Instance.ShouldLoadSampleAds()) {
					amazonManagerClassReference.GetMethod("SetShouldLoadSampleAds").Invoke(null, new object[] { true });
				}
			}
		}
		
		/// <summary>
		/// Collapsing the expanded banner ends the modal view with both hide steps.
		/// </summary>
		void HandleAdViewDidCollapseEvent() {
			WillHideModalView();
			DidHideModalView();
		}
		
		void HandleAdViewDidFailToLoadEvent(string errorMessage) {
			// Messages containing "fill" in any case become NotFilled; all others become MiscFail.
			if (errorMessage.ToLower().IndexOf("fill") > -1) {
				FailedToLoadAd(errorMessage, false, AdLoadFailureType.NotFilled);
			} else {
				FailedToLoadAd(errorMessage, false, AdLoadFailureType.MiscFail);
			}
		}
		
		void HandleAdViewDidLoadEvent() { LoadedAd(); }
		/// <summary>
		/// Expansion counts as a click and opens the modal view with both show steps.
		/// </summary>
		void HandleAdViewWillExpandEvent() { AdClicked(); WillShowModalView(); DidShowModalView(); }
	}
}
