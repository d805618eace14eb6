/*
 * Picks and loads an ad network adapter for one named ad point from the app configuration, then
 * tracks which adapter is showing. Configuration arrives through FinishLoading, either at
 * construction or later via AppConfigRefreshed; FinishInitWithData then builds the config list and
 * starts RolloverAds. RolloverAds takes candidates from validConfigurations, in list order or
 * weighted by frequency, until an adapter reports a loaded ad through NotificationCenter. On
 * success AdReady makes that adapter current. When every candidate has been tried, a one-shot
 * timer retries with growing delays. Subclasses supply how an adapter is told to load and may
 * override the notification handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Util;
using Rebar.Analytics;
using System.Timers;

namespace Rebar.Sauron
{
	public abstract class AdPoint
	{
		/// <summary>
		/// Name used as the key into the config's "adPoints" dictionary and in log messages.
		/// </summary>
		string			adPointName;
		/// <summary>
		/// Every usable config from "configs". Entries are removed permanently when no adapter
		/// exists for their type or the adapter asks not to be retried.
		/// </summary>
		List<Dictionary<string, object>> configurations;
		bool 			strictOrdering;
		/// <summary>
		/// Candidates left in the current round; each pick removes one, and
		/// ResetValidConfigurations refills it from configurations.
		/// </summary>
		List<Dictionary<string, object>> validConfigurations;
		bool 			waitingForRollover;
		/// <summary>
		/// Seconds used for the previous retry wait; doubling starts from here, and AdReady resets
		/// it to 0.
		/// </summary>
		float 			lastRolloverDelay;
		Timer 			rolloverAdsTimer = new Timer();
		protected AdAdapter currentAdapter;
		protected AdAdapter loadingAdapter;

		Random random;
		bool finishedLoading;

		/// <summary>
		/// The ad point's name, which must be unique for the application
		/// </summary>
		/// <value>The ad point name as it was specified in the initializer</value>
		public string AdPointName
		{
			get { return adPointName; }
		}

		/// <summary>
		/// The name of the current content of the currently showing adapter. If an ad network has an
		/// "ad set" as configured in their dashboard for an ad point, this is the name of the ad set
		/// currently being served.
		/// </summary>
		/// <value>The ad content name</value>
		public string AdContentName
		{
			get
			{
				// Returns null when no adapter is current or it is neither concrete type.
				if (currentAdapter is ConcreteBannerAdapter)
					return ((ConcreteBannerAdapter)currentAdapter).Ad.CurrentAd;
				if (currentAdapter is ConcreteInterstitialAdapter)
					return ((ConcreteInterstitialAdapter)currentAdapter).Ad.CurrentAd;
				return null;
			}
		}

		/// <summary>
		/// Like AdContentName, but this is the ad's number instead of its name.
		/// If the ad content whose name is "Zzyzx Parlor" has a content number of 7348,
		/// this will return 7348 if the Zzzyx Parlor ad is what is currently being shown.
		/// </summary>
		/// <value>The ad content number</value>
		public int AdContentID
		{
			get
			{
				if (currentAdapter is ConcreteBannerAdapter)
					return ((ConcreteBannerAdapter)currentAdapter).Ad.CurrentAdID;
				if (currentAdapter is ConcreteInterstitialAdapter)
					return ((ConcreteInterstitialAdapter)currentAdapter).Ad.CurrentAdID;
				return 0;
			}
		}

		/// <summary>
		/// If Sauron already holds a configuration, setup finishes now; otherwise it waits for
		/// AppConfigRefreshed.
		/// </summary>
		protected AdPoint (string adPointName)
		{
			this.adPointName = adPointName;
			random = new Random();
			finishedLoading = false;
			RetryAdsAutomatically = true;

			if (Sauron.Instance != null && Sauron.Instance.GetConfig() != null)
			{
				FinishLoading();
			}
		}

		/// <summary>
		/// Specifies whether loading of ads after a failure should be done automatically.
		/// Defaults to true.
		/// </summary>
		/// <value><c>true</c> if retry ads automatically; otherwise, <c>false</c>.</value>
		public bool RetryAdsAutomatically { get; set; }

		protected virtual bool DefaultStrictOrdering
		{
			get { return false; }
		}

		/// <summary>
		/// finishedLoading is set as soon as any config exists, even if it has no entry for this ad
		/// point, so a later refresh will not load again.
		/// </summary>
		void FinishLoading()
		{
			Dictionary<string, object> config = Sauron.Instance.GetConfig();
			if (config == null)
				return;
			finishedLoading = true;

			Dictionary<string, object> adPoints = config.Get<Dictionary<string, object>>("adPoints", null);
			if (adPoints != null)
			{
				Dictionary<string, object> adPoint = adPoints.Get<Dictionary<string, object>>(adPointName, null);
				if (adPoint != null)
				{
					FinishInitWithData(adPoint);
					return;
				}
			}
			Sauron.Instance.LogVerbose("No configuration found for "+adPointName);
		}

		internal void AppConfigRefreshed()
		{
			if (!finishedLoading)
				FinishLoading();
		}

		/// <summary>
		/// A null info is treated as an empty one, giving an empty config list and default
		/// settings. A rollover starts only when nothing is current or loading, so a refreshed
		/// config never replaces an ad in progress.
		/// </summary>
		protected virtual void FinishInitWithData(Dictionary<string, object> adPointInfo)
		{
			if (adPointInfo == null)
				adPointInfo = new Dictionary<string, object>();
			Dictionary<string, object> configDictionary = adPointInfo.Get<Dictionary<string, object>>("configs", null);
			configurations = ConvertDictionaryToArray(configDictionary);

			Dictionary<string, object> settings = adPointInfo.GetChildDictionary("settings");
			strictOrdering = settings.Get<bool>("strictOrdering", DefaultStrictOrdering);

			if (currentAdapter == null && loadingAdapter == null && RetryAdsAutomatically)
			{
				Sauron.Instance.LogVerbose("Rolling over ads because a new configuration was loaded.");
				CancelWaitingForRollover();
				ResetValidConfigurations();
				RolloverAds();
			}
			else if (loadingAdapter != null)
			{
				Sauron.Instance.LogVerbose("Not rolling over ads because unsafe to do so while an adapter is still loading an ad");
			}
		}

		protected void ResetValidConfigurations()
		{
			if (validConfigurations == null)
				validConfigurations = new List<Dictionary<string, object>>();
			else
				validConfigurations.Clear();
			if (configurations == null || configurations.Count == 0)
				return;
			// A config without "frequency" counts as 100; zero or negative frequencies are left
			// out entirely.
			validConfigurations.AddRange(configurations.Where (dict => dict.Get<int>("frequency", 100) > 0));
		}
		
		/// <summary>
		/// One rollover attempt. It drops any adapter still loading, takes the next candidate, and
		/// asks AdManager for an adapter of that type. With no candidates left it either schedules
		/// a delayed retry or reports failure to AdManager, depending on RetryAdsAutomatically.
		/// </summary>
		void RolloverAds()
		{
			if (configurations == null || configurations.Count == 0)
			{
				Sauron.Instance.LogVerbose("Not refreshing ad because no configuration is loaded for "+adPointName);
				if (RetryAdsAutomatically)
				{
				}
				else
				{
					AdManager.Instance.AdFailedToLoadAd(this);
				}
				return;
			}

			if (loadingAdapter != null)
			{
				UnsubscribeFromLoadingNotifications(loadingAdapter);
				loadingAdapter = null;
			}

			Dictionary<string, object> config = NextConfig();
			if (config == null)
			{
				Sauron.Instance.LogVerbose("Exhausted all available ad networks");
				if (RetryAdsAutomatically)
				{
					RetryRolloverAdsAfterDelay();
				}
				else
				{
					AdManager.Instance.AdFailedToLoadAd(this);
				}
				return;
			}

			string adapterType = (string)config["type"];
			Sauron.Instance.LogVerbose("Rollover ads for ad point "+adPointName+". Trying adapter of type: "+adapterType);

			loadingAdapter = AdManager.Instance.GetAdapter(this, adapterType, config);
			if (loadingAdapter == null)
			{
				Sauron.Instance.LogVerbose("Failed to get adapter for type "+adapterType+". Skipping.");
				// The config is dropped for good, and the recursive call moves on to the next
				// candidate. NextConfig has already removed this one from validConfigurations, so
				// the recursion ends once the candidates run out.
				configurations.Remove(config);
				RolloverAds();
				return;
			}

			if (!loadingAdapter.AdReady)
			{
				SubscribeToLoadingNotifications(loadingAdapter);
				TellAdapterToLoad(loadingAdapter);
			}
			else
			{
				// An adapter that is already ready is used as is, except a banner, which is asked
				// for a fresh ad and reaches AdReady through its loaded notification.
				if (loadingAdapter is BannerAdAdapter)
				{
					SubscribeToLoadingNotifications(loadingAdapter);
					AskAdapterToLoadFreshAd();
				}
				else
				{
					AdReady(loadingAdapter);
				}
			}
		}

		Dictionary<string, object> NextConfig()
		{
			if (strictOrdering)
			{
				return NextConfigIgnoringFrequency();
			}
			else
			{
				return NextRandomConfigBasedOnFrequency();
			}
		}

		/// <summary>
		/// Weighted pick. For example, with frequencies 50, 100 and 25 the total is 175. A roll of
		/// 120 leaves the running sum at 50 after the first entry, which is not above 120, and 150
		/// after the second, which is, so the second entry is chosen. The chosen entry is removed
		/// so it is not retried this round.
		/// </summary>
		Dictionary<string, object> NextRandomConfigBasedOnFrequency()
		{
			if (validConfigurations == null || validConfigurations.Count == 0)
				return null;

			int totalFrequency = 0;
			foreach (Dictionary<string, object> dict in validConfigurations)
				totalFrequency += dict.Get<int>("frequency", 100);

			int randomNumber = random.Next(0, totalFrequency);
			int runningFrequency = 0;
			Dictionary<string, object> chosen = null;
			foreach (Dictionary<string, object> dict in validConfigurations)
			{
				runningFrequency += dict.Get<int>("frequency", 100);
				if (runningFrequency > randomNumber)
				{
					chosen = dict;
					break;
				}
			}
			
			validConfigurations.Remove(chosen);
			return chosen;
		}

		Dictionary<string, object> NextConfigIgnoringFrequency()
		{
			if (validConfigurations == null || validConfigurations.Count == 0)
				return null;
			var ret = validConfigurations[0];
			validConfigurations.RemoveAt(0);
			return ret;
		}

		/// <summary>
		/// Notifications from an adapter that is no longer the loading one are ignored. The
		/// previous current adapter loses all its subscriptions, and the new one swaps its load
		/// subscriptions for use subscriptions.
		/// </summary>
		protected virtual void AdReady(AdAdapter adapter)
		{
			if (adapter != loadingAdapter)
				return;
			lastRolloverDelay = 0;
			UnsubscribeFromAllNotifications(currentAdapter);
			UnsubscribeFromLoadingNotifications(loadingAdapter);
			currentAdapter = adapter;
			SubscribeToUseNotifications(currentAdapter);
			loadingAdapter = null;
			Sauron.Instance.LogVerbose("Ad ready for ad point "+adPointName+". Current adapter type: "+currentAdapter.Type);
			AdManager.Instance.AdDidReceiveAd(this);
		}

		/// <summary>
		/// Refills the candidates and schedules a rollover on the Unity main thread, unless a load
		/// is already in progress.
		/// </summary>
		protected void RequestFreshAd()
		{
			if (loadingAdapter == null)
			{
				Sauron.Instance.LogVerbose("Scheduling rollover because fresh ad was requested");
				ResetValidConfigurations();
				ThreadingUtil.Instance.RunOnUnityMainThread(()=>{RolloverAds();}, 0);
			}
			else
			{
				Sauron.Instance.LogVerbose("Already refreshing ad! Currently loading adapter = "+loadingAdapter);
			}
		}

		void RetryRolloverAdsAfterDelay()
		{
			// The wait doubles each time, stays at least 10 seconds and is capped at 900 seconds.
			// Starting from 0 it runs 10, 20, 40, up to 640, then 900.
			float delay = lastRolloverDelay = Math.Min(Math.Max(10, lastRolloverDelay*2f), 900);

			// Cancelling first avoids attaching the Elapsed handler twice.
			if (waitingForRollover)
			{
				CancelWaitingForRollover();
			}

			rolloverAdsTimer.Interval = delay * 1000;
			rolloverAdsTimer.AutoReset = false;
			rolloverAdsTimer.Elapsed += OnRolloverAdsTimerElapsed;
			rolloverAdsTimer.Start();
			waitingForRollover = true;
			Sauron.Instance.LogVerbose("Waiting "+delay+" seconds before retrying ads.");
		}

		void OnRolloverAdsTimerElapsed(object sender, ElapsedEventArgs e)
		{
			RolloverAdsDelayTimer();
		}

		/// <summary>
		/// System.Timers raises Elapsed on a thread-pool thread, so the rollover itself is sent
		/// back to the Unity main thread. The handler detaches itself because the timer fires only
		/// once.
		/// </summary>
		void RolloverAdsDelayTimer()
		{
			rolloverAdsTimer.Elapsed -= OnRolloverAdsTimerElapsed;
			Sauron.Instance.LogVerbose("Rollover delay timer fired");
			ResetValidConfigurations();
			waitingForRollover = false;
			ThreadingUtil.Instance.RunOnUnityMainThread(()=>{RolloverAds();}, 0);
		}

		void CancelWaitingForRollover()
		{
			
			rolloverAdsTimer.Enabled = false;
			rolloverAdsTimer.Elapsed -= OnRolloverAdsTimerElapsed;
			waitingForRollover = false;
		}

		/// <summary>
		/// On pause, the timer stops but waitingForRollover is set back to true, which marks that a
		/// retry is owed. On resume, setting the last delay to 5 makes the next wait exactly 10
		/// seconds.
		/// </summary>
		internal virtual void HandleOnApplicationPauseEvent(bool paused)
		{
			if (waitingForRollover)
			{
				if (paused)
				{
					Sauron.Instance.LogVerbose("Cancelling roll over waiting timer");
					CancelWaitingForRollover();
					waitingForRollover = true;
				}
				else
				{
					lastRolloverDelay = 5;
					RetryRolloverAdsAfterDelay();
				}
			}
		}


		void UnsubscribeFromLoadingNotifications(AdAdapter adapter)
		{
			NotificationCenter.DefaultCenter.RemoveObserver(this, "AdapterLoadedNotification", adapter);
			NotificationCenter.DefaultCenter.RemoveObserver(this, "AdapterFailedToLoadNotification", adapter);
		}

		void SubscribeToLoadingNotifications(AdAdapter adapter)
		{
			NotificationCenter.DefaultCenter.AddObserver(AdapterLoadedAd, "AdapterLoadedNotification", adapter);
			NotificationCenter.DefaultCenter.AddObserver(AdapterFailedToLoadAd, "AdapterFailedToLoadNotification", adapter);
		}

		void UnsubscribeFromAllNotifications(AdAdapter adapter)
		{
			UnsubscribeFromLoadingNotifications(adapter);
			NotificationCenter.DefaultCenter.RemoveObserver(this, "AdapterClickedNotification", adapter);
			NotificationCenter.DefaultCenter.RemoveObserver(this, "AdapterExpiredNotification", adapter);
			NotificationCenter.DefaultCenter.RemoveObserver(this, "IncentivizedActionCompletedNotification", adapter);
			NotificationCenter.DefaultCenter.RemoveObserver(this, "AdapterWillShowModalNotification", adapter);
			NotificationCenter.DefaultCenter.RemoveObserver(this, "AdapterDidShowModalNotification", adapter);
			NotificationCenter.DefaultCenter.RemoveObserver(this, "AdapterWillHideModalNotification", adapter);
			NotificationCenter.DefaultCenter.RemoveObserver(this, "AdapterDidHideModalNotification", adapter);
		}

		void SubscribeToUseNotifications(AdAdapter adapter)
		{
			NotificationCenter.DefaultCenter.AddObserver(AdapterAdClicked, "AdapterClickedNotification", adapter);
			NotificationCenter.DefaultCenter.AddObserver(AdapterAdExpired, "AdapterExpiredNotification", adapter);
			NotificationCenter.DefaultCenter.AddObserver(AdapterAdIncentivizedActionCompleted, "IncentivizedActionCompletedNotification", adapter);
			NotificationCenter.DefaultCenter.AddObserver(AdapterWillShowModal, "AdapterWillShowModalNotification", adapter);
			NotificationCenter.DefaultCenter.AddObserver(AdapterDidShowModal, "AdapterDidShowModalNotification", adapter);
			NotificationCenter.DefaultCenter.AddObserver(AdapterWillHideModal, "AdapterWillHideModalNotification", adapter);
			NotificationCenter.DefaultCenter.AddObserver(AdapterDidHideModal, "AdapterDidHideModalNotification", adapter);
		}

		void AdapterLoadedAd(Notification note)
		{
			AdAdapter adapter = (AdAdapter)note.Sender;
			AdReady(adapter);
		}

		/// <summary>
		/// If the loading adapter reports DontRetry as true in its info, the first config with the
		/// same type is removed from both lists. Then another rollover is scheduled.
		/// </summary>
		void AdapterFailedToLoadAd(Notification note)
		{
			AdAdapter adapter = (AdAdapter)note.Sender;
			Sauron.Instance.LogVerbose("Scheduling rollover because "+adapter+" failed to load an ad. (Reason: "+note.UserInfo.Get("FailureReason", "Not specified")+")");
			IDictionary<string, object> args = note.UserInfo;

			Dictionary<string, object> reconfig = null;
			if (adapter == loadingAdapter && args != null && (bool)(args["DontRetry"]) == true)
			{
				reconfig = ConfigForAdapter(adapter);
			}
			if (reconfig != null)
			{
				configurations.Remove(reconfig);
				validConfigurations.Remove(reconfig);
			}
			ThreadingUtil.Instance.RunOnUnityMainThread(()=>{RolloverAds();}, 0);
		}

		protected virtual AnalyticsAdCategory CurrentAdCategory
		{
			get {return currentAdapter.CurrentAdCategory;}
		}
		
		protected virtual void AdapterAdClicked(Notification note)
		{
			RebarAnalyticsEvents.AdClicked(this, currentAdapter.Type, CurrentAdCategory);
		}

		void AdapterAdExpired(Notification note)
		{
		}

		protected virtual void AdapterAdIncentivizedActionCompleted(Notification note)
		{
			AdManager.Instance.AdDidCompleteIncentivizedAction(this);
		}

		protected virtual void AdapterWillShowModal(Notification note) {}
		protected virtual void AdapterDidShowModal(Notification note) {}
		protected virtual void AdapterWillHideModal(Notification note) {}
		protected virtual void AdapterDidHideModal(Notification note)
		{
			AdManager.Instance.AdDidHideModal(this);
		}

		protected abstract void TellAdapterToLoad(AdAdapter adapter);
		protected virtual void AskAdapterToLoadFreshAd() {}

		/// <summary>
		/// Converts the "configs" dictionary into a list, storing each entry's key on that entry
		/// under "CSDatabaseID". The list follows the dictionary's enumeration order, which
		/// strictOrdering then uses as priority.
		/// </summary>
		List<Dictionary<string, object>> ConvertDictionaryToArray(Dictionary<string, object> dictionary)
		{
			List<Dictionary<string, object>> ret = new List<Dictionary<string, object>>();
			if (dictionary != null)
			{
				foreach (KeyValuePair<string, object> kvp in dictionary)
				{
					Dictionary<string, object> dict = (Dictionary<string, object>)kvp.Value;
					
					//add the database id to the config dictionary
					dict.Put("CSDatabaseID", kvp.Key);

					ret.Add(dict);
				}
			}
			return ret;
		}

		/// <summary>
		/// Returns the first config whose "type" equals the adapter's Type, or null if none does.
		/// </summary>
		Dictionary<string, object> ConfigForAdapter(AdAdapter adapter)
		{
			foreach (Dictionary<string, object> dictionary in configurations)
			{
				if (dictionary["type"].Equals(adapter.Type))
					return dictionary;
			}
			return null;
		}
	}
}
