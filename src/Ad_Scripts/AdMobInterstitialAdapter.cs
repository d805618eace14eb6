/*
 * Loads and shows AdMob interstitials through the Google Mobile Ads API directly. LoadAd creates
 * the InterstitialAd lazily, wires its events to the Handle methods and requests an ad.
 * ShowInterstitial moves the loaded ad into displayingAd and clears ad, so the next load builds a
 * new object while the shown one is destroyed when it closes.
 */
using UnityEngine;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using System;

namespace Rebar.Sauron {
	public class AdMobInterstitialAdapter : InterstitialAdAdapter {
		
		private string adUnitID;
		private InterstitialAd ad;
		InterstitialAd displayingAd; // We need to store a reference to the ad we end up displaying, 
		                             // because the 'ad' might be loaded and ready for further showing.

		public AdMobInterstitialAdapter(Dictionary<string, object> config) : base(config) {
			ConfigureAdMobInterstitialAdapter(config);
		}

		void ConfigureAdMobInterstitialAdapter(Dictionary<string, object> config) {
			adUnitID = Rebar.Util.DictionaryExtensions.Get<string, String, System.Object>(config, "key", null);
			if (AdManager.Instance.ShouldLoadSampleAds()) {
				adUnitID = "YOUR_ADMOB_SAMPLE_AD_UNIT_ID";
			}
		}
		
		internal override void LoadAd() {
			if (String.IsNullOrEmpty(adUnitID)) {
				FailedToLoadAd("No Ad Unit ID provided", true, AdLoadFailureType.MiscFail);
				return;
			}
			// The same ad object is reused for repeated requests until it is shown. Its handlers
			// are attached only when it is created, so they are not added twice.
			if (ad == null) {
				ad = new InterstitialAd (adUnitID);
				ad.AdLoaded += HandleAdLoaded;
				ad.AdFailedToLoad += HandleAdFailedToLoad;
				ad.AdOpened += HandleAdOpened;
				ad.AdClosing += HandleAdClosing;
				ad.AdClosed += HandleAdClosed;
				ad.AdLeftApplication += HandleAdLeftApplication;
			}
			AdRequest.Builder builder = new AdRequest.Builder ();
			builder.AddTestDevice("YOUR_TEST_DEVICE_ID"); // Device used to test ads.
			ad.LoadAd(builder.Build());
		}
		
		public override string Type {
			get {
				return "AdMobInterstitial";
			}
		}
		
		protected override void ShowInterstitial() {
			WillShowModalView();
			if (ad != null && ad.IsLoaded()) {
				// The handlers stay attached after the move, so the shown ad's events still arrive
				// here.
				displayingAd = ad;
				ad = null;
				displayingAd.Show();
			}
		}
		
		// Events
		void HandleAdLoaded (object sender, System.EventArgs e) { LoadedAd(); }
		void HandleAdFailedToLoad (object sender, AdFailedToLoadEventArgs e) {
			if (e.Message.ToLower().IndexOf("fill") > -1) {
				FailedToLoadAd(e.Message, false, AdLoadFailureType.NotFilled);
			} else {
				FailedToLoadAd(e.Message, false, AdLoadFailureType.MiscFail);
			}
		}
		/// <summary>
		/// Raised when the shown ad opens, after ShowInterstitial has already raised will-show
		/// once.
		/// </summary>
		void HandleAdOpened (object sender, System.EventArgs e) { WillShowModalView(); DidShowModalView(); }
		void HandleAdClosing (object sender, System.EventArgs e) { WillHideModalView(); }
		void HandleAdClosed (object sender, System.EventArgs e) {
			// Destroys the shown ad and drops the reference; any fresh ad loaded in the meantime
			// is still held in ad.
			displayingAd.Destroy();
			displayingAd = null;
			DidHideModalView();
		}
		void HandleAdLeftApplication (object sender, System.EventArgs e) { WillHideModalView(); DidHideModalView(); }
	}	
}
