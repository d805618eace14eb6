/*
 * Serves banner and interstitial ads through one manager instance that owns named ad points and
 * the network adapters behind them. Ad points are created lazily by name, stored in dictionaries
 * and never removed. Adapters are built from a configured type string and cached per type, either
 * once overall or once per ad point. Interstitial display is gated by a cooldown read from the
 * loaded configuration and two timestamps, and a fresh request is scheduled after each show.
 * Incentivized interstitials keep one pending callback per ad point, resolved by the first
 * failure, hide or completion event for that point.
 */
using System;
using System.Collections.Generic;
using Rebar.Analytics;
using Rebar.Util;

namespace Rebar.Sauron
{
	/// <summary>
	/// The main interface for serving ads.
	/// </summary>
	public class AdManager
	{
		/// <summary>
		/// Notification posted when the value of <see cref="Rebar.Sauron.AdManager.Rated"/> changes.
		/// </summary>
		/// <see cref="Rebar.Util.NotificationCenter"/>
		public const string RatedChangedNotification = "AdManagerRatedChangedNotification";

		private const string LastRatedVersionKey = "lastRatedVersion";
		
		/// <summary>
		/// Get the <see cref="AdManager"/>. Equivalent to <see cref="Rebar.Sauron.AdManager.Instance"/>.
		/// </summary>
		public static AdManager Instance { get; private set; }

		/// <summary>
		/// Private, so Initialize is the only way in; it publishes itself through Instance before
		/// anything else, so the event handlers wired below can run against a live singleton.
		/// </summary>
		private AdManager() 
		{
			Instance = this;
			
            // These collections must exist before the pause and config handlers are attached,
            // because those handlers iterate them.
            loadedAdapters = new Dictionary<string, Dictionary<string, AdAdapter>>();
	        interstitialPoints = new Dictionary<string, InterstitialAdPoint>();
	        bannerPoints = new Dictionary<string, BannerAdPoint>();
			
			// Stamps creation time so the first interstitial must wait a full timeout measured
			// from startup, not from time zero.
			zerothInterstitialDisplayedTime = UnityEngine.Time.time;

			// Resume and pause are forwarded to every ad point; the lambdas capture this instance,
			// so it stays referenced by the event source.
			Aragog.Instance.OnResume += () => HandleOnApplicationPauseEvent(false);
			Aragog.Instance.OnPause += () => HandleOnApplicationPauseEvent(true);
			
			NotificationCenter.DefaultCenter.AddObserver(AppConfigRefreshed, 
			                                             "ConfigurationLoadedNotification", null, false);

			//ads are also told to preload via the start app call, but if this is
			//not the first time the game starts, it may have already been called
			//ads will either be preloaded already or will prevent piling on its own
			//we're just doing a bit of extra help here
			var config = Sauron.Instance.GetConfig(false);
			// Runs only when a configuration is already cached; any exception from preloading is
			// swallowed so construction cannot fail here.
			if (config != null) {
				try {
					ForceLoadAdapter("Chartboost");
				} 
				catch (Exception) 
				{
				}
			}
		}

		internal static void Initialize()
		{
			new AdManager();
		}

		/// <summary>
		/// Walks every configured ad point and stops at the first one holding a network config of
		/// the given type, so at most one adapter is requested. Missing "adPoints" yields an empty
		/// dictionary and no work.
		/// </summary>
		private void ForceLoadAdapter(String type)
		{
			var config = Sauron.Instance.GetConfig(false);
			var emptyDict = new Dictionary<string, object>();
			var adPoints = config.Get("adPoints", emptyDict);
			
			foreach (var adPointName in adPoints.Keys)
			{
				if (ForceLoadAdapter(type, adPoints.Get(adPointName, emptyDict), emptyDict))
				{
					break;
				}
			}
		}

		/// <summary>
		/// Returns true as soon as a config entry's "type" equals the requested type exactly, after
		/// building or fetching its adapter; false means this ad point had no match.
		/// </summary>
		private bool ForceLoadAdapter(String type, Dictionary<string, object> adPointInfo, Dictionary<string, object> emptyDict)
		{
			var configs = adPointInfo.Get("configs", emptyDict);
			
			foreach (var network in configs.Keys)
			{
				var networkInfo = configs.Get(network, emptyDict);
				
				if (networkInfo.Get("type", String.Empty).Equals(type))
				{
					GetAdapter(null, type, networkInfo);
					return true;
				}
			}

			return false;
		}
		
		private enum CreationRule 
		{
			//Only one instance of the given ad network adapter class can be created, ever
			//No matter which ad point you use
			OnlyOne = 0,
			//Only one instance of the given ad network adapter can be created *per ad point*.
			//That adapter can thus be used for all configs in that ad point that use that network.
			OnePerAdPoint = 1
		}
		
		/// <summary>
		/// Types missing from this table fall back to OnlyOne in GetCreationRule.
		/// </summary>
		private Dictionary<string, CreationRule> creationRules = 
			new Dictionary<string, CreationRule>()
		{
	       { "AdMobInterstitial", CreationRule.OnePerAdPoint },
            { "TapjoyInterstitial", CreationRule.OnePerAdPoint },
				};
		
		private CreationRule GetCreationRule(string type)
		{
			CreationRule rule;
			if (creationRules.TryGetValue(type, out rule)) {
				return rule;
			}
			return CreationRule.OnlyOne;
		}
		
		/// <summary>
		/// Returns a cached adapter or builds one from config. Inner dictionaries are keyed by the
		/// empty string for OnlyOne and by ad point name for OnePerAdPoint. For example
		/// "AdMobInterstitial" asked for by points "A" and "B" gives two adapters, while "Vungle"
		/// for both returns the same instance. An unrecognised type returns null and nothing is
		/// stored.
		/// </summary>
		internal AdAdapter GetAdapter(AdPoint adPoint, string type, Dictionary<string, object> config)
		{
			var rule = GetCreationRule(type);
			//lookup the stored adapters for this type
			Dictionary<string, AdAdapter> adapters;
			// A newly created inner dictionary is not stored yet; it is added only after an
			// adapter is actually built.
			if (!loadedAdapters.TryGetValue(type, out adapters)) {
				adapters = new Dictionary<string, AdAdapter>();
			}
			AdAdapter adapter = null;
			
			//lookup the adapter using the given adapter rules 
			//for the given ad type, since not all of these ad networks
			//allow more than one ad to be loaded at a time of the same type.
			//Thus we must lookup under different keys depending on the rule type.
			if (rule == CreationRule.OnlyOne) {
				// The empty-string key stands for the single shared adapter of this type.
				adapters.TryGetValue(string.Empty, out adapter);
			}
			else if (rule == CreationRule.OnePerAdPoint) {
				adapters.TryGetValue(adPoint.AdPointName, out adapter);
			}

			//if we didn't find one...
			if (adapter == null) {
				//...create an adapter based on the configured type name
				if (type.Equals("adcolony"))
				{
					adapter = new AdColonyInterstitialAdapter(config);
				}
				else if (type.Equals("Vungle"))
				{
					adapter = new VungleInterstitialAdapter(config);
				}
				else if (type.Equals("Chartboost"))
				{
					adapter = new ChartboostInterstitialAdapter(config);
				}
                else if (type.Equals("TapjoyInterstitial"))
                {
                    adapter = new TapjoyInterstitialAdapter(config);
                }
                else if (type.Equals("AmazonInterstitial"))
                {
                    adapter = new AmazonInterstitialAdapter(config);
                }
                else if (type.Equals("InMobiInterstitial"))
				{
					adapter = new InMobiInterstitialAdapter(config);
				}
				else if (type.Equals("AdMob"))
				{
					adapter = new AdMobBannerAdapter(config);
				}
				else if (type.Equals("AdMobInterstitial"))
				{
					adapter = new AdMobInterstitialAdapter(config);
				}
				else if (type.Equals("iAd"))
				{
					adapter = new iAdBannerAdapter(config);
				}
				else if (type.Equals("ConcreteAdInterstitial"))
				{
					adapter = new ConcreteInterstitialAdapter(config, adPoint);
				}
				else if (type.Equals("ConcreteAd"))
				{
					adapter = new ConcreteBannerAdapter(config, adPoint);
				}

				//lastly, we need to store what we just created for later retrieval
				if (adapter != null) {
					if (rule == CreationRule.OnlyOne) {
						adapters.Put(string.Empty, adapter);
					}
					else if (rule == CreationRule.OnePerAdPoint) {
						adapters.Put(adPoint.AdPointName, adapter);
					}

					// Required for a fresh inner dictionary, which was never added to
					// loadedAdapters; for an existing one it re-stores the same reference.
					loadedAdapters.Put(type, adapters);
				}
			}

			return adapter;
		}
		
		/// <summary>
		/// Fires on the configuration-loaded notification and lets each banner point, then each
		/// interstitial point, re-read its settings.
		/// </summary>
		private void AppConfigRefreshed(Rebar.Util.Notification note)
		{
            foreach (var adPoint in bannerPoints.Values)
            {
                adPoint.AppConfigRefreshed();
            }
            foreach (var adPoint in interstitialPoints.Values)
            {
                adPoint.AppConfigRefreshed();
            }
		}
		
		void HandleOnApplicationPauseEvent(bool paused)
		{
            foreach (var adPoint in bannerPoints.Values)
            {
                adPoint.HandleOnApplicationPauseEvent(paused);
            }
            foreach (var adPoint in interstitialPoints.Values)
            {
                adPoint.HandleOnApplicationPauseEvent(paused);
            }
		}

		/*
		 * <summary>
		 * Gets a banner ad point object. This method does nothing if the specified ad point already exists.
		 * </summary>
		 */
		public BannerAdPoint GetBannerAdPoint(string adPointName, int maxBannerWidth, int maxBannerHeight)
		{
            // Name is the only key: later calls with different sizes get the first instance
            // unchanged.
            BannerAdPoint adPoint = bannerPoints.Get(adPointName, null);
            if (adPoint == null)
            {
                adPoint = new BannerAdPoint(adPointName, maxBannerWidth, maxBannerHeight);
                bannerPoints.Put(adPointName, adPoint);
            }
            return adPoint;

		}

		public void EnsureInterstitialLoading(string adPointName)
		{
			// Creating the point also triggers a request, because GetOrCreateInterstitialAdPoint
			// always asks for an ad.
			GetOrCreateInterstitialAdPoint(adPointName, false);
		}
		
		public bool IsInterstitialReady(string adPointName)
		{
			InterstitialAdPoint adPoint = interstitialPoints.Get(adPointName, null);
			// An unknown ad point reports not ready instead of being created.
			return adPoint != null && adPoint.IsInterstitialAdReady();
		}

		/// <summary>
		/// Shows only if the cooldown has passed or skipTimer is set, and the ad is ready;
		/// otherwise runWhenDone is still scheduled so callers are always continued.
		/// </summary>
		public void ShowInterstitial(string adPointName, Action runWhenDone, bool forceDisplay, bool skipTimer = false)
		{
			if (forceDisplay || ShouldShowAds()) {
				var adPoint = GetOrCreateInterstitialAdPoint(adPointName, false);
				
				var config = GetConfigForAdPoint(adPointName);
				
				var timeout = GetInterstitialAdTimeout(config);
				
				var cur = UnityEngine.Time.time;
				
				// Before the first timed show zeroth holds the startup time; afterwards it is 0,
				// so the last show time wins. For example startup at 5s, timeout 60, a call at 70s
				// gives elapsed 65 and is allowed.
				var lastShow = Math.Max(lastInterstitialDisplayedTime, zerothInterstitialDisplayedTime);
				
				var elapsed = cur - lastShow;
				
				if (skipTimer || elapsed > timeout) {
					if (adPoint.IsInterstitialAdReady()) {
						adPoint.ShowInterstitialAd(runWhenDone);
						// Shows with skipTimer leave both timestamps untouched, so they do not
						// restart the cooldown.
						if (!skipTimer) {
							zerothInterstitialDisplayedTime = 0;
							lastInterstitialDisplayedTime = cur;
						}
						
						// Read again because lastInterstitialDisplayedTime may have just left 0,
						// switching from the start interval to the general interval.
						var newInterstitialTimeOut = GetInterstitialAdTimeout(config);
						// The next request fires 60 seconds before the cooldown ends but never
						// sooner than 10 seconds: timeout 180 waits 120s, timeout 60 waits 10s.
						ThreadingUtil.Instance.RunOnUnityMainThread(() => adPoint.RequestInterstitialAd(), Math.Max(newInterstitialTimeOut - 60, 10));
						return;
					}
				}
			}
			
			if (runWhenDone != null) {
				// A zero delay still goes through the main-thread dispatcher rather than calling
				// back inline.
				ThreadingUtil.Instance.RunOnUnityMainThread(runWhenDone, 0);
			}
		}

		public void EnsureIncentivizedInterstitialLoading(string adPointName)
		{
			GetOrCreateInterstitialAdPoint(adPointName, true);
		}
		
		public InterstitialAdPointStatus GetAdPointStatus(string adPointName)
		{
			var adPoint = interstitialPoints.Get(adPointName, null);
			if (adPoint == null) {
				// Null means the ad point was never created through the interstitial entry points.
				return null;
			}
			return adPoint.GetStatus();
		}

		#region irregardless

		/// <summary>
		/// An ad point's incentivized flag is fixed on first creation; later use with the other
		/// flag throws InvalidOperationException instead of returning the point. Every successful
		/// call issues a new ad request.
		/// </summary>
		private InterstitialAdPoint GetOrCreateInterstitialAdPoint(string adPointName, bool incentivized)
		{
			var adPoint = interstitialPoints.Get(adPointName, null);
			if (adPoint == null) {
				adPoint = new InterstitialAdPoint(adPointName, incentivized);
				interstitialPoints.Put(adPointName, adPoint);
			}
			if (adPoint.Incentivized != incentivized) {
				throw new InvalidOperationException("Ad point " + adPointName + " earlier initialized " +
				                                    "as " + (incentivized ? "a non-" : "an ") + "incentivized ad point " +
				                                    "is being used as " + (!incentivized ? "a non-" : "an ") + "incentivized" +
				                                    " ad point. This is not supported or allowed.");
			}
			adPoint.RequestInterstitialAd();
			return adPoint;
		}

		bool ShouldShowAds()
		{
			return true;
		}
		
		private int GetLastBuildNumber()
		{
			return 588;
		}
		
		/// <summary>
		/// Returns the "app" section under adPoints/name, or null when no configuration has been
		/// loaded.
		/// </summary>
		private Dictionary<string, object> GetConfigForAdPoint(string adPointName)
		{
			var networksDict = Sauron.Instance.GetConfig(false);
			if (networksDict != null) {
				return networksDict.GetChildDictionary("adPoints", adPointName, "app");
			}
			return null;
		}
		
		/// <summary>
		/// Picks a cooldown in seconds. Global "app"/"adInfo" settings are combined with the ad
		/// point's settings via MergeDictionary, or the ad point settings alone are used. Before
		/// any timed show, "startAppTimeInterval" is tried (preceded by "firstTimeInterval" when
		/// GetLastBuildNumber returns 0), then "timeInterval". Missing keys return -1.
		/// </summary>
		private int GetInterstitialAdTimeout(Dictionary<string, object> configForAdPoint)
		{
			int timeOut = -1;
			var networksDict = Sauron.Instance.GetConfig(false);
			if (networksDict != null) {
				networksDict = networksDict.GetChildDictionary("app", "adInfo");
			}
			if (networksDict == null) {
				networksDict = configForAdPoint;
			}
			else {
				networksDict = networksDict.MergeDictionary(configForAdPoint);
			}
			
			if (networksDict != null) {
				if (lastInterstitialDisplayedTime == 0) {
					// Handle a first timeout
					if (GetLastBuildNumber() == 0) {
						timeOut = networksDict.Get("firstTimeInterval", -1);
					}
					if (timeOut == -1) {
						// Zeroth timeout
						timeOut = networksDict.Get("startAppTimeInterval", -1);
					}
				}
				if (timeOut == -1) {
					// General inter-ad timeout
					timeOut = networksDict.Get("timeInterval", -1);
				}
			}

			// Asign as min value on local cache if configuration fails (defaults to 60 seconds)
			if (timeOut < 1) {
				// Any result below 1, including the -1 sentinel and 0, becomes 60 seconds.
				timeOut = 60;
			}
			
			return timeOut;
		}

		#endregion

		#region sample
		
		public bool ShouldLoadSampleAds ()
		{
			return false;
		}
		#endregion
		
		/// <summary>
		/// Checks only adapters cached under one hard-coded type and returns the first such
		/// adapter's visibility; an adapter that throws is skipped and the next one is tried.
		/// </summary>
		public bool IsAnyNetworkHandlingTouches()
		{
			Dictionary<string, AdAdapter> adapters;
			if (loadedAdapters.TryGetValue("Chartboost", out adapters)) {
				foreach (AdAdapter anAdapter in adapters.Values) {
					var cbAdWrapper = anAdapter as ChartboostInterstitialAdapter;
					if (cbAdWrapper != null) {
						try {
							return cbAdWrapper.IsImpressionVisible();
						}
						catch (Exception) {}
					}
				}
			}
			return false;
		}

		#region Incentivized interstitials
		
		/// <summary>
		/// Tracks one pending incentivized request; Displayed stops a second show and makes later
		/// cancellation a no-op.
		/// </summary>
		private class IncentivizedAdInfo
		{
			public string AdPointName;
			public Action<string, IncentivizedAdResult> Callback;
			public bool Displayed;
		}
		
		/// <summary>
		/// A null callback aborts before analytics or loading. A pending request on the same point
		/// is cancelled synchronously and then replaced. If no ad is ready now, display waits for
		/// AdDidReceiveAd.
		/// </summary>
		public void LoadAndShowIncentivizedInterstitial(Rebar.Saving.CurrencyType currency, 
		                                                string adPoint, 
		                                                Action<string, IncentivizedAdResult> callback)
		{
			if (callback == null) {
				return;
			}

			RebarAnalyticsEvents.StartIncentivizedAd(currency, adPoint);

			IncentivizedAdInfo pendingInfo;
			if (incentivizedAdCallbacks.TryGetValue(adPoint, out pendingInfo)) {
				// If a pending callback exists for this ad point, abort it first
				pendingInfo.Callback(null, IncentivizedAdResult.Canceled);
			}
			
			IncentivizedAdInfo info = new IncentivizedAdInfo();
			info.AdPointName = adPoint;
			info.Callback = callback;
			info.Displayed = false;
			incentivizedAdCallbacks[adPoint] = info;
			
			var interstitialPoint = GetOrCreateInterstitialAdPoint(adPoint, true);
			if (interstitialPoint.IsInterstitialAdReady()) {
				info.Displayed = true;
				interstitialPoint.ShowInterstitialAd(null);
			}
		}
		
		public void CancelLoadAndShowIncentivizedInterstitial(string adPoint)
		{
			IncentivizedAdInfo info;
			if (incentivizedAdCallbacks.TryGetValue(adPoint, out info)) {
				// After display the request can no longer be cancelled; the outcome arrives
				// through the hide or completion events.
				if (!info.Displayed) {
                    incentivizedAdCallbacks.Remove(adPoint);
					info.Callback(null, IncentivizedAdResult.Canceled);
				}
			}
		}
		
		/// <summary>
		/// Shows the ad the moment it loads for a pending, not yet displayed request; points with
		/// no pending request are ignored.
		/// </summary>
		internal void AdDidReceiveAd(AdPoint adPoint)
		{
			// Handle any callbacks
			IncentivizedAdInfo info;
			if (incentivizedAdCallbacks.TryGetValue(adPoint.AdPointName, out info)) {
				if (!info.Displayed) {
					info.Displayed = true;
					var interstitialPoint = GetOrCreateInterstitialAdPoint(adPoint.AdPointName, true);
					interstitialPoint.ShowInterstitialAd(null);
				}
			}
		}

		internal void AdFailedToLoadAd(AdPoint adPoint)
		{
			DoIncentivizedAdCallback(adPoint.AdPointName, null, IncentivizedAdResult.ContentUnavailable);
		}

		internal void AdDidHideModal(AdPoint adPoint)
		{
			DoIncentivizedAdCallback(adPoint.AdPointName, null, IncentivizedAdResult.NotCompleted);
		}

		internal void AdDidCompleteIncentivizedAction(AdPoint adPoint)
		{
			DoIncentivizedAdCallback(adPoint.AdPointName, null, IncentivizedAdResult.Completed);
		}

		/// <summary>
		/// Removing the entry first means only the first of failure, hide or completion reaches the
		/// callback; later events find nothing. The callback runs through RunLater, and its first
		/// argument is always null.
		/// </summary>
		private void DoIncentivizedAdCallback(string adPoint, string adType, IncentivizedAdResult result)
		{
			IncentivizedAdInfo info;
			if (incentivizedAdCallbacks.TryGetValue(adPoint, out info)) {
                incentivizedAdCallbacks.Remove(adPoint);
				ThreadingUtil.Instance.RunLater(() => info.Callback(null, result), 0);
			}
		}
		
		/// <summary>
		/// Keyed by ad point name, so each point has at most one outstanding incentivized request.
		/// </summary>
		private Dictionary<string, IncentivizedAdInfo> incentivizedAdCallbacks = new Dictionary<string, IncentivizedAdInfo>();
		
		#endregion
		
		#region Member variables

        private bool rated;
		private Dictionary<string, InterstitialAdPoint> interstitialPoints;
		private Dictionary<string, BannerAdPoint> bannerPoints;

		private Dictionary<string, Dictionary<string, AdAdapter>> loadedAdapters;

		/// <summary>
		/// Startup timestamp used as the cooldown base until the first timed show, then reset to 0.
		/// </summary>
		private float zerothInterstitialDisplayedTime;
		/// <summary>
		/// Time of the last timed show; 0 means none yet, which also selects the start interval in
		/// GetInterstitialAdTimeout.
		/// </summary>
		private float lastInterstitialDisplayedTime;

		#endregion
	}
}
