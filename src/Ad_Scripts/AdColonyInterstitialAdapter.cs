/*
 * Runs AdColony video interstitials through a class reached by reflection, configures that class
 * once per process, and reports its availability and playback callbacks to the base adapter. The
 * first instance to configure writes its own delegates into the class's static callback fields. It
 * then calls Configure on the Unity main thread with a version string, the app ID and a one-zone
 * array. LoadAd checks for a video that is already available before waiting for availability
 * changes. A show raises will-show, then did-show when the video starts, then both hide steps when
 * it finishes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Rebar.Sauron {
	public class AdColonyInterstitialAdapter : InterstitialAdAdapter {
		
		/// <summary>
		/// Shared by all instances. It is set before the ID checks, so the first configuration
		/// attempt is the only one, even when that attempt returns early for a missing ID.
		/// </summary>
		static bool adColonyConfigured = false;
		readonly Type adColonyClassReference;
		
		internal AdColonyInterstitialAdapter (Dictionary<string, System.Object> config) : base(config) {
			try {
				adColonyClassReference = System.Type.GetType ("AdColony, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
			} catch (Exception) {
			}
			if (adColonyClassReference != null) {
				ConfigureAdColony(config);
			}
		}

		void ConfigureAdColony(Dictionary<string, System.Object> config) {
			if (adColonyConfigured) {
				return;
			}
			adColonyConfigured = true;

			var appId = Rebar.Util.DictionaryExtensions.Get<string, string, System.Object> (config, "appID", null);
			if (appId == null || appId.Length == 0) {
				return; // no app id? No configuration for you! :(
			}
			var zoneId = Rebar.Util.DictionaryExtensions.Get<string, string, System.Object> (config, "zoneID", null);
			if (zoneId == null || zoneId.Length == 0) {
				return; // no zone id? No configuration for you! :(
			}

			// SetValue replaces whatever delegate the field held, so callbacks reach only the
			// instance that configured the class.
			Type delegateType = adColonyClassReference.GetField ("OnAdAvailabilityChange").FieldType;
			Delegate availChange = Delegate.CreateDelegate (delegateType, this, "OnAdAvailabilityChange");
			adColonyClassReference.GetField ("OnAdAvailabilityChange").SetValue (null, availChange);

			Type videoStartedType = adColonyClassReference.GetField ("OnVideoStarted").FieldType;
			Delegate videoStarted = Delegate.CreateDelegate (videoStartedType, this, "OnVideoStarted");
			adColonyClassReference.GetField ("OnVideoStarted").SetValue (null, videoStarted);

			Type videoFinishedType = adColonyClassReference.GetField ("OnVideoFinished").FieldType;
			Delegate videoFinished = Delegate.CreateDelegate (videoFinishedType, this, "OnVideoFinished");
			adColonyClassReference.GetField ("OnVideoFinished").SetValue (null, videoFinished);

			if (AdManager.Instance.ShouldLoadSampleAds()) {
				appId = "YOUR_ADCOLONY_SAMPLE_APP_ID"; zoneId = "YOUR_ADCOLONY_SAMPLE_ZONE_ID";
			}

			string storeExtra = string.Empty;
			// The version argument therefore becomes "version:1.0.1,store:google".
			storeExtra = ",store:google";

			Rebar.Util.ThreadingUtil.Instance.RunOnUnityMainThread(() => {
				adColonyClassReference.GetMethod ("Configure").Invoke (null, new object[] { 
					"version:1.0.1" + storeExtra, 
					appId, 
					new string[] { zoneId } 
				});
			}, 0.0f);
		}
		
		internal override void LoadAd() {
			if (adColonyClassReference == null) {
				FailedToLoadAd ("AdColony class was not found.", true, AdLoadFailureType.AdditionalFail);
				return;
			}
			Rebar.Util.ThreadingUtil.Instance.RunOnUnityMainThread(() => {
				// even thought the events are the way you're supposed to listen for ad loads and failures,
				// check right away because it might already be loaded from previous calls.
				if ((bool)adColonyClassReference.GetMethod ("IsVideoAvailable", new Type[] {}).Invoke (null, null)) {
					notified = true;
					LoadedAd ();
				} else {
					BeginListeningForAdsLoading (1.0f);
				}
			}, 0.0f);
		}
		
		public override string Type {
			get {
				return "adcolony";
			}
		}
		
		protected override void ShowInterstitial() {
			WillShowModalView();
			adColonyClassReference.GetMethod ("ShowVideoAd", new Type[] {}).Invoke (null, null);
		}
		
		void OnAdAvailabilityChange(bool available, string zoneId) {
			if (available) {
				notified = true; // Don't start time-out handler
				LoadedAd();
			} else {
				// An unavailable zone whose status is exactly "loading" is still loading, so
				// nothing is reported yet. Any other status ends the load as a failure, and a
				// status containing "fill" in any case maps to NotFilled.
				string status = (string)adColonyClassReference.GetMethod ("StatusForZone").Invoke (null, new object[]{ zoneId });
				if (!status.Equals("loading")) {
					notified = true;
					if (status.ToLower().IndexOf("fill") > -1) {
						FailedToLoadAd(status, false, AdLoadFailureType.NotFilled);
					} else {
						FailedToLoadAd(status, false, AdLoadFailureType.MiscFail);
					}
				}
			}
		}
		
		void OnVideoStarted () {
			DidShowModalView();
		}
		
		/// <summary>
		/// adShown is ignored; finishing always closes the modal view with both hide steps.
		/// </summary>
		void OnVideoFinished (bool adShown) {
			WillHideModalView();
			DidHideModalView();
		}
	}
}
