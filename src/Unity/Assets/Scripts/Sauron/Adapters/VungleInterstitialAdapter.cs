/*
 * Connects to a VungleManager type found by name at run time and works with it only through
 * reflection. Configuration subscribes private handlers to five static VungleManager events, then
 * calls ConfigureVungle on the Unity main thread. Those handlers turn Vungle events into
 * base-class load, show and hide notifications. LoadAd checks the cache on the main thread and
 * either reports a load at once or waits for the cached-ad event. The inherited notified flag is
 * set whenever a load result is reported.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Rebar.Util;

namespace Rebar.Sauron
{
	public class VungleInterstitialAdapter : InterstitialAdAdapter
	{

		/// <summary>
		/// Null when VungleManager is absent, in which case LoadAd fails at once.
		/// </summary>
		private Type vungleManagerClassReference;
		
		public VungleInterstitialAdapter(Dictionary<string, object> config) : base(config)
		{
			try {
				vungleManagerClassReference = System.Type.GetType("VungleManager, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
			}
			catch(Exception) {}
			
			if (vungleManagerClassReference != null) {
				ConfigureVungle(config);
			}
		}
		
		private void ConfigureVungle(Dictionary<string, object> config) {
			string appID = config.Get<string, string, object>("appID", null);
			
			// Sample-ad mode replaces the configured ID with a fixed sample ID before the empty
			// check.
			if (AdManager.Instance.ShouldLoadSampleAds()) {
				appID = "VUNGLE_SAMPLE_APP_ID";
			}
			
			// With no ID, no handlers are attached and Vungle is not configured. The type
			// reference stays set, though, so LoadAd still goes on to query the cache.
			if (appID == null || appID.Length == 0) {
				return;
			}
			
			// Set up vungle callbacks
			EventInfo cachedAdAvailable = vungleManagerClassReference.GetEvent("CachedAdAvailableEvent");
			// Handlers are bound by method name, so each private Handle... method must keep its
			// name and a signature matching its event's delegate type, or binding fails at run
			// time.
			Delegate cachedAdAvailableDel = Delegate.CreateDelegate(cachedAdAvailable.EventHandlerType, this, "HandleCachedAdAvailableEvent");
			// Null target because the events are static.
			cachedAdAvailable.AddEventHandler(null, cachedAdAvailableDel);
			
			EventInfo willShowAd = vungleManagerClassReference.GetEvent("WillShowAdEvent");
			Delegate willShowAdDel = Delegate.CreateDelegate(willShowAd.EventHandlerType, this, "HandleWillShowAdEvent");
			willShowAd.AddEventHandler(null, willShowAdDel);
			
			EventInfo willCloseAdWInfo = vungleManagerClassReference.GetEvent("WillCloseAdWithViewInfoEvent");
			Delegate willCloseAdWInfoDel = Delegate.CreateDelegate(willCloseAdWInfo.EventHandlerType, this, "HandleWillCloseAdWithViewInfoEvent");
			willCloseAdWInfo.AddEventHandler(null, willCloseAdWInfoDel);
			
			EventInfo willCloseProductSheet = vungleManagerClassReference.GetEvent("WillCloseProductSheetEvent");
			Delegate willCloseProductSheetDel = Delegate.CreateDelegate(willCloseProductSheet.EventHandlerType, this, "HandleWillCloseProductSheetEvent");
			willCloseProductSheet.AddEventHandler(null, willCloseProductSheetDel);
			
			EventInfo onAdUnavailable = vungleManagerClassReference.GetEvent("OnAdUnavailableEvent");
			Delegate onAdUnavailableDel = Delegate.CreateDelegate(onAdUnavailable.EventHandlerType, this, "HandleOnAdUnavailableEvent");
			onAdUnavailable.AddEventHandler(null, onAdUnavailableDel);
			
			// Queued for the main thread with no delay, after every handler is attached.
			ThreadingUtil.Instance.RunOnUnityMainThread(delegate() { 
				MethodInfo configureVungle = vungleManagerClassReference.GetMethod("ConfigureVungle"); 
				configureVungle.Invoke(null, new string[]{appID});
			}, 0f);
			
		}
		
		internal override void LoadAd()
		{
			if (vungleManagerClassReference == null) {
				FailedToLoadAd("Couldn't find VungleManager class reference.", true, AdLoadFailureType.AdditionalFail);
				return;
			}
			
			ThreadingUtil.Instance.RunOnUnityMainThread(delegate() {
				MethodInfo isAdCached = vungleManagerClassReference.GetMethod("IsAdCached"); 
				if ((bool)isAdCached.Invoke(null, null)) {
					// The flag is set before LoadedAd, as on the other paths that report a result.
					notified = true;
					LoadedAd();
				} else {
					// No ad is cached yet, so waiting is handed to the base class;
					// HandleCachedAdAvailableEvent reports the load once an ad is cached.
					BeginListeningForAdsLoading(1.0f);
				}
			}, 0f);
		}

		public override string Type
		{
			get{ return "Vungle"; }
		}
		
		protected override void ShowInterstitial()
		{
			WillShowModalView();
			MethodInfo showInterstitial = vungleManagerClassReference.GetMethod("ShowInterstitial");
			showInterstitial.Invoke(null, null);
		}
		
		private void HandleCachedAdAvailableEvent() {
			notified = true;
			LoadedAd();
		}
		
		/// <summary>
		/// Reported as did-show, because ShowInterstitial has already raised WillShowModalView.
		/// </summary>
		private void HandleWillShowAdEvent() {
			DidShowModalView();
		}
		
		/// <summary>
		/// When the user goes on to download, hiding waits for HandleWillCloseProductSheetEvent
		/// instead.
		/// </summary>
		private void HandleWillCloseAdWithViewInfoEvent(bool isGoingToDownload) {
			if(!isGoingToDownload)
			{
				WillHideModalView();
				DidHideModalView();
			}
		}
		
		private void HandleWillCloseProductSheetEvent() {
			WillHideModalView();
			DidHideModalView();
		}
			
		private void HandleOnAdUnavailableEvent(string errorMessage) {
			notified = true;
			// Same rule as elsewhere: any error containing "fill", ignoring case, counts as no
			// fill.
			if (errorMessage.ToLower().IndexOf("fill") > -1) {
				FailedToLoadAd(errorMessage, false, AdLoadFailureType.NotFilled);
			} else {
				FailedToLoadAd(errorMessage, false, AdLoadFailureType.MiscFail);
			}
		}
	}
}
