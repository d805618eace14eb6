/*
 * Runs an AdMob banner through an AdMobManager class that is looked up by reflection at runtime,
 * so this adapter compiles whether or not that class is in the game assembly. When the constructor
 * finds the type, it reads the unit ID from config, subscribes to the manager's events and passes
 * the ID to ConfigureAdMobAd. Load, refresh, unload, show and visibility calls are forwarded as
 * static method invocations. The manager's events come back through the Handle methods, which turn
 * them into the base adapter's load, failure and modal-view notifications.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Rebar.Sauron {
	public class AdMobBannerAdapter : BannerAdAdapter {

		/// <summary>
		/// Null when the manager type is absent; LoadAd checks this and reports a failure instead
		/// of invoking anything.
		/// </summary>
		private Type admobManagerClassReference;

		public AdMobBannerAdapter(Dictionary<string, object> config) : base(config) {
			try {
				// Type.GetType returns null for a name it cannot resolve, and any exception is
				// swallowed, so either way the field stays null and configuration is skipped.
				admobManagerClassReference = System.Type.GetType ("AdMobManager, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
			} catch (Exception) {
			}
			if (admobManagerClassReference != null) {
				ConfigureAdMob(config);
			}
		}

		void ConfigureAdMob(Dictionary<string, object> config) {
			var unitId = Rebar.Util.DictionaryExtensions.Get<string, string, System.Object>(config, "key", null);
			if (AdManager.Instance.ShouldLoadSampleAds()) {
				unitId = "YOUR_ADMOB_SAMPLE_PUBLISHER_ID";
			}
			// A missing or empty key stops configuration here, so no events are subscribed and the
			// manager is never configured.
			if (unitId == null || unitId.Length == 0) {
				return;
			}
			AdMobPublisherID = unitId;
		}

		internal override void LoadAd(int maxBannerWidth, int maxBannerHeight) {
			if (admobManagerClassReference == null) {
				FailedToLoadAd("AdMob class was not found.", true, AdLoadFailureType.AdditionalFail);
				return;
			}
			admobManagerClassReference.GetMethod("LoadAd").Invoke(null, null);
		}

		public override string Type {
			get {
				return "AdMob";
			}
		}

		protected override void UnloadAd() {
			admobManagerClassReference.GetMethod ("UnloadAd").Invoke (null, null);
		}

		protected override void LoadFreshBannerAd(int maxBannerWidth, int maxBannerHeight) {
			admobManagerClassReference.GetMethod ("LoadAd").Invoke (null, null);
		}

		public override void InstallAdToScreen(int adAlignment, int maxBannerWidth, int maxBannerHeight) {
			admobManagerClassReference.GetMethod ("ShowAd").Invoke (null, null);
		}

		public override void UpdateViewOnScreen(bool viewOnScreen) {
			admobManagerClassReference.GetMethod ("SetViewOnScreen").Invoke (null, new object[] { viewOnScreen });
		}



		string AdMobPublisherID {
			set {
				// The events are static (null target), so each constructed adapter adds its own
				// handlers and every live instance receives every event.
				admobManagerClassReference.GetEvent ("ReceiveAdEvent").AddEventHandler (null, Delegate.CreateDelegate(admobManagerClassReference.GetEvent ("ReceiveAdEvent").EventHandlerType, this, "HandleReceiveAdEvent"));
				admobManagerClassReference.GetEvent ("FailedToReceiveAdEvent").AddEventHandler (null,  Delegate.CreateDelegate(admobManagerClassReference.GetEvent ("FailedToReceiveAdEvent").EventHandlerType, this, "HandleFailedToReceiveAdEvent"));
				admobManagerClassReference.GetEvent ("WillPresentScreenEvent").AddEventHandler (null,  Delegate.CreateDelegate(admobManagerClassReference.GetEvent ("WillPresentScreenEvent").EventHandlerType, this, "HandleWillPresentScreenEvent"));
				admobManagerClassReference.GetEvent ("DidDismissScreenEvent").AddEventHandler (null,  Delegate.CreateDelegate(admobManagerClassReference.GetEvent ("DidDismissScreenEvent").EventHandlerType, this, "HandleDidDismissScreenEvent"));
				admobManagerClassReference.GetEvent ("WillDismissScreenEvent").AddEventHandler (null,  Delegate.CreateDelegate(admobManagerClassReference.GetEvent ("WillDismissScreenEvent").EventHandlerType, this, "HandleWillDismissScreenEvent"));
				admobManagerClassReference.GetEvent ("WillLeaveApplicationEvent").AddEventHandler (null,  Delegate.CreateDelegate(admobManagerClassReference.GetEvent ("WillLeaveApplicationEvent").EventHandlerType, this, "HandleWillLeaveApplicationEvent"));
				admobManagerClassReference.GetMethod("ConfigureAdMobAd").Invoke(null, new string[] { value });
			}
		}	

		void HandleReceiveAdEvent() { LoadedAd(); }
		void HandleFailedToReceiveAdEvent(string errorMessage) {
			// Any message containing "fill" in any case counts as no inventory: "No fill" gives
			// NotFilled, while "Network error" gives MiscFail.
			if (errorMessage.ToLower().IndexOf("fill") > -1) {
				FailedToLoadAd(errorMessage, false, AdLoadFailureType.NotFilled);
			} else {
				FailedToLoadAd(errorMessage, false, AdLoadFailureType.MiscFail);
			}
			 }
		/// <summary>
		/// One event drives both show notifications, which are raised back to back.
		/// </summary>
		void HandleWillPresentScreenEvent() { WillShowModalView(); DidShowModalView(); }
		void HandleDidDismissScreenEvent() { DidHideModalView(); }
		void HandleWillDismissScreenEvent() { WillHideModalView(); }
		/// <summary>
		/// Leaving the application is reported as a full hide, with both hide steps.
		/// </summary>
		void HandleWillLeaveApplicationEvent() { WillHideModalView(); DidHideModalView(); }
	}
}
