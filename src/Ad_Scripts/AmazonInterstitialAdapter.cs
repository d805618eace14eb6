/*
 * Forwards Amazon interstitial loading and showing to AmazonAdManager, found by reflection, and
 * turns its callbacks into base-adapter notifications. Configuration calls Init with the app ID
 * and passes this adapter to AddListeners. The public Interstitial methods, each taking a message
 * string, then report load, failure, click and dismissal.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Rebar.Sauron {
	public class AmazonInterstitialAdapter : InterstitialAdAdapter {
		
		private Type amazonManagerClassReference;
		private Type amazonAdsClassReference;

		public AmazonInterstitialAdapter(Dictionary<string, object> config) : base(config) {
			try {
				amazonManagerClassReference = System.Type.GetType ("AmazonAdManager, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
			} catch (Exception) {
			}
			if (amazonManagerClassReference != null) {
				ConfigureAmazonInterstitialAdapter(config);
			}
		}
		
		public override string Type {
			get {
				return "Amazon";
			}
		}

		void ConfigureAmazonInterstitialAdapter(Dictionary<string, object> config) {
			var appId = Rebar.Util.DictionaryExtensions.Get<string, string, System.Object>(config, "appID", null);
			amazonManagerClassReference.GetMethod("Init").Invoke(null, new string[] { appId });
			amazonManagerClassReference.GetMethod("AddListeners").Invoke(null, new object[] { this });
		}
		
		internal override void LoadAd() {
			amazonManagerClassReference.GetMethod("LoadInterstitialAd").Invoke(null, null);
		}
		
		/// <summary>
		/// Both show notifications are raised around the call itself rather than from a callback.
		/// </summary>
		protected override void ShowInterstitial() {
			WillShowModalView();
			amazonManagerClassReference.GetMethod("ShowInterstitialAd").Invoke(null, null);
			DidShowModalView();
		}

		public void InterstitialAdLoaded(string message) {
			LoadedAd();
		}

		public void InterstitialFailedToLoadAd(string message) {
			// Messages containing "fill" in any case become NotFilled; all others become MiscFail.
			if (message.ToLower().IndexOf("fill") > -1) {
				FailedToLoadAd(message, false, AdLoadFailureType.NotFilled);
			} else {
				FailedToLoadAd(message, false, AdLoadFailureType.MiscFail);
			}
		}
		/// <summary>
		/// Expanding the interstitial is counted as a click.
		/// </summary>
		public void InterstitialAdExpanded(string message) { AdClicked(); }
		public void InterstitialAdDismissed(string message) {
			WillHideModalView();
			DidHideModalView();
		}
	}
}
