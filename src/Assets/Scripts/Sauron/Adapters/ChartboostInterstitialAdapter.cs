/*
 * Connects the ad system to a Chartboost SDK class that is found by name at runtime and used only
 * through reflection, so the adapter builds and runs whether or not that class is present. The
 * constructor looks up the type. If the lookup succeeds, it reads credentials, registers a
 * back-button override, subscribes private handlers to the SDK's static interstitial events and
 * invokes the SDK's init method. LoadAd and ShowInterstitial then call static SDK methods for the
 * "Default" location. The results come back through the event handlers, which report them to the
 * base class as load, show, hide and click calls.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Sauron
{
	public class ChartboostInterstitialAdapter : InterstitialAdAdapter
	{
		/// <summary>
		/// Read from the config and replaced by sample values in sample-ad mode; configuration
		/// stops if either is null or empty.
		/// </summary>
		private string appID;
		private string appSignature;
		
		/// <summary>
		/// Stays null when the type lookup fails or throws; LoadAd then reports an AdditionalFail
		/// instead of calling into the SDK.
		/// </summary>
		private Type chartboostClass;
		/// <summary>
		/// Set only when invoking the init method throws; from then on every LoadAd fails at once.
		/// </summary>
		private bool nativeFailure;
		
		internal ChartboostInterstitialAdapter(Dictionary<string, object> config) : base(config)
		{
			// Any exception from the lookup is swallowed, so the adapter is still built with
			// chartboostClass null.
			try {
				chartboostClass = System.Type.GetType("ChartboostSDK.Chartboost, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
			}
			catch(Exception) {}
			
			if (chartboostClass != null) {
				ConfigureChartboost(config);
			}
		}
		
		private void ConfigureChartboost(Dictionary<string, object> config) {
			appID = config.Get<string, string, object>("appID", null);
			appSignature = config.Get<string, string, object>("appSignature", null);
			
			if (AdManager.Instance.ShouldLoadSampleAds()) {
				appID = "CHARTBOOST_SAMPLE_APP_ID";
        		appSignature = "CHARTBOOST_SAMPLE_APP_SIGNATURE";
			}
			
			// Returning here skips the back override, the event handlers and init, but leaves
			// nativeFailure false, so LoadAd still calls hasInterstitial on the SDK.
			if (appID == null || appSignature == null || appID.Length == 0 || appSignature.Length == 0) {
				return;
			}
			
			SauronBehaviour.AssignBackButtonOverride(BackPressedInterruptionListener);
			
			// Each handler is bound to this instance and added to a static event, hence the null
			// target. The handler names are strings, so renaming those private methods makes
			// CreateDelegate fail at runtime.
			EventInfo didFailToLoadEvent = chartboostClass.GetEvent("didFailToLoadInterstitial");
			MethodInfo didFailToLoadMethod = typeof(ChartboostInterstitialAdapter).GetMethod("DidFailToLoadInterstitialEvent", BindingFlags.NonPublic | BindingFlags.Instance);
			Delegate didFailToLoadHandler = Delegate.CreateDelegate(didFailToLoadEvent.EventHandlerType, this, didFailToLoadMethod);
			didFailToLoadEvent.AddEventHandler(null, didFailToLoadHandler);
			
			EventInfo didDismissEvent = chartboostClass.GetEvent("didDismissInterstitial");
			Delegate didDismissHandler = Delegate.CreateDelegate(didDismissEvent.EventHandlerType, this, "DidDismissInterstitialEvent");
			didDismissEvent.AddEventHandler(null, didDismissHandler);
			
			EventInfo didCloseEvent = chartboostClass.GetEvent("didCloseInterstitial");
			Delegate didCloseHandler = Delegate.CreateDelegate(didCloseEvent.EventHandlerType, this, "DidCloseInterstitialEvent");
			didCloseEvent.AddEventHandler(null, didCloseHandler);
			
			EventInfo didClickEvent = chartboostClass.GetEvent("didClickInterstitial");
			Delegate didClickHandler = Delegate.CreateDelegate(didClickEvent.EventHandlerType, this, "DidClickInterstitialEvent");
			didClickEvent.AddEventHandler(null, didClickHandler);
			
			EventInfo didCacheEvent = chartboostClass.GetEvent("didCacheInterstitial");
			Delegate didCacheHandler = Delegate.CreateDelegate(didCacheEvent.EventHandlerType, this, "DidCacheInterstitialEvent");
			didCacheEvent.AddEventHandler(null, didCacheHandler);
			
			EventInfo didDisplayEvent = chartboostClass.GetEvent("didDisplayInterstitial");
			Delegate didDisplayHandler = Delegate.CreateDelegate(didDisplayEvent.EventHandlerType, this, "DidShowInterstitialEvent");
			didDisplayEvent.AddEventHandler(null, didDisplayHandler);
			
			// Only the init call is guarded; a missing event above throws out of the constructor
			// instead.
			try {
				MethodInfo initMethod = chartboostClass.GetMethod("DoInitLikeValdaRelWantsToDo");
				initMethod.Invoke(null, new string[]{appID, appSignature});
			}
			catch(Exception e) {
				nativeFailure = true;
				UnityEngine.Debug.LogError("Unable to initialize chartboost: " + e);
			}
		}
		
		private void RegisterEvent(string eventName, string delegateName) {
			EventInfo evt = chartboostClass.GetEvent(eventName);
			Delegate del = Delegate.CreateDelegate(evt.EventHandlerType, this, delegateName);
			evt.AddEventHandler(null, del);
		}

		internal override void LoadAd ()
		{	
			if (nativeFailure) {
				FailedToLoadAd("Chartboost native initialization failed.", true, AdLoadFailureType.AdditionalFail);
				return;
			}
			
			if (chartboostClass == null) {
				FailedToLoadAd("Chartboost class was not found.", true, AdLoadFailureType.AdditionalFail);
				return;
			}
			
			// A cached ad is reported loaded at once. Otherwise caching is requested, and the
			// outcome arrives later through DidCacheInterstitialEvent or
			// DidFailToLoadInterstitialEvent.
			MethodInfo hasInterstitial = chartboostClass.GetMethod("hasInterstitial");
			bool hasAd = (bool)hasInterstitial.Invoke(null, new string[]{"Default"});
			if (hasAd) {
				LoadedAd();
			} else {
				MethodInfo cacheInterstitial = chartboostClass.GetMethod("cacheInterstitial");
				cacheInterstitial.Invoke(null, new string[]{"Default"});
			}
		}
	
		public override string Type {
			get {
				return "Chartboost";
			}
		}

		protected override void ShowInterstitial ()
		{
			// Called before the check so that, when no ad is cached, the else branch can still
			// give listeners a complete show and hide sequence at once.
			WillShowModalView();
			
			MethodInfo hasInterstitial = chartboostClass.GetMethod("hasInterstitial");
			bool hasAd = (bool)hasInterstitial.Invoke(null, new string[]{"Default"});
			if (hasAd) {
				MethodInfo showInterstitial = chartboostClass.GetMethod("showInterstitial");
				showInterstitial.Invoke(null, new string[]{"Default"});
			} else {
				DidShowModalView();
				WillHideModalView();
				DidHideModalView();
			}
		}
	
		/// <summary>
		/// Inverts the SDK's answer: it returns false when the SDK reports it used the escape
		/// press, and true otherwise.
		/// </summary>
		private bool BackPressedInterruptionListener() {
			MethodInfo escapePressed = chartboostClass.GetMethod("EscapePressedIsChartboostUsing");
			bool pressed = (bool)escapePressed.Invoke(null, null);
			if (pressed) {
				return false;
			} else {
				return true;
			}
		}
		
		// Chartboost delegate method for when an interstitial fails to load
		void DidFailToLoadInterstitialEvent(string location, int errorCode) {
			// Code 6 maps to NotFilled and every other code to MiscFail; both pass false, unlike
			// the true used for the setup failures in LoadAd.
			if (errorCode == 6) {
				FailedToLoadAd("Chartboost failed to load an ad with error code: " + errorCode, false, AdLoadFailureType.NotFilled);
			} else {
				FailedToLoadAd("Chartboost failed to load an ad with error code: " + errorCode, false, AdLoadFailureType.MiscFail);
			}
		}

		// Chartboost delegate method for when an interstitial is about to close
		void DidDismissInterstitialEvent(string location) {
			WillHideModalView();
		}

		// Chartboost delegate method for when an interstitial has closed
		void DidCloseInterstitialEvent(string location) {
			DidHideModalView();
		}

		// Chartboost delegate method for when an interstitial is clicked
		void DidClickInterstitialEvent(string location) {
			AdClicked();
			// A click also reports the view as hidden, so the hide may be signalled both here and
			// by the close event.
			DidHideModalView();
		}

		// Chartboost delegate method for when an interstitial has been successfully loaded
		void DidCacheInterstitialEvent(string location) {
			LoadedAd();
		}

		// Chartboost delegate method for when an interstitial is shown
		void DidShowInterstitialEvent(string location) {
			DidShowModalView();
		}
		
		public bool IsImpressionVisible() {
			MethodInfo isImpressionVisible = chartboostClass.GetMethod("isImpressionVisible");
			return (bool)isImpressionVisible.Invoke(null, null);
		}
	}
}
