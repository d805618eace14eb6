/*
 * A banner ad point that adds screen visibility and timed auto-refresh on top of AdPoint's adapter
 * rollover. SetViewOnScreen and the app-wide modal notifications together decide whether the
 * banner counts as on screen. Becoming visible requests a fresh ad, and every ready ad restarts a
 * one-shot refresh timer. That timer calls RequestFreshAd on the main thread, which leads back to
 * AdReady, where the new adapter replaces the old one on screen.
 */
using System;
using Rebar.Util;
using Rebar.Analytics;
using System.Collections.Generic;
using System.Timers;

namespace Rebar.Sauron
{
	public class BannerAdPoint : AdPoint
	{
		Timer refreshTimer = new Timer();
		bool visible;
		bool allowViewOnScreen;
		bool viewOnScreen;
		bool refreshScheduled;
		int adAlignment;
		/// <summary>
		/// Seconds between auto-refreshes; 60 unless settings give "refreshInterval". A value of
		/// zero or less turns auto-refresh off.
		/// </summary>
		float refreshInterval;
		int maxBannerWidth;
		int maxBannerHeight;

		internal BannerAdPoint(string adPointName, int maxWidth, int maxHeight) : base(adPointName)
		{
			allowViewOnScreen = true;
			maxBannerWidth = maxWidth;
			maxBannerHeight = maxHeight;
			// No sender is given, so a modal from any adapter, including other ad points'
			// adapters, hides this banner until a modal is hidden.
			NotificationCenter.DefaultCenter.AddObserver(AnyAdapterWillShowModal, "AdapterWillShowModalNotification");
			NotificationCenter.DefaultCenter.AddObserver(AnyAdapterDidHideModal, "AdapterDidHideModalNotification");
		}
		
		protected override void FinishInitWithData(Dictionary<string, object> adPointInfo)
		{
			float interval = 60f;
			if (adPointInfo != null)
			{
				Dictionary<string, object> settings = adPointInfo.Get<Dictionary<string, object>>("settings", null);
				object refreshObj;
				if (settings!=null && settings != null && settings.TryGetValue("refreshInterval", out refreshObj))
				{
					interval = Convert.ToSingle(refreshObj);
				}
			}
			else
			{
				refreshInterval = 60f;
			}
			refreshInterval = interval;
			base.FinishInitWithData(adPointInfo);
		}
		
		/// <summary>
		/// Informs Sauron that the ad's container view has been added to the screen or removed from the screen
		/// </summary>
		/// <param name="onScreen">If true, the view has been added to the screen. Set to false if the view
		/// has been removed from the screen.</param>
		public void SetViewOnScreen(bool onScreen)
		{
			visible = onScreen;
			UpdateViewOnScreen();
		}

		/// <summary>
		/// Returns whether or not the ad's container view has been added to the screen previously via SetViewOnScreen
		/// </summary>
		/// <returns><c>true</c> if the view has already been added to the screen, false otherwise.</returns>
		public bool GetViewOnScreen()
		{
			return visible;
		}

		/// <summary>
		/// The handler is detached before it is reattached so that a single firing never runs
		/// twice. Scheduling needs a positive interval and the view to be on screen; for example,
		/// 60 seconds gives 60000 ms.
		/// </summary>
		void RescheduleRefreshTimer()
		{
			if (refreshScheduled)
				refreshTimer.Elapsed -= OnRefreshTimerElapsed;
			
			if (refreshInterval > 0 && viewOnScreen && allowViewOnScreen)
			{
				Sauron.Instance.LogVerbose ("Scheduling autorefresh in "+refreshInterval+" seconds");
				refreshScheduled = true;
				refreshTimer.Interval = refreshInterval * 1000;
				refreshTimer.AutoReset = false;
				refreshTimer.Elapsed += OnRefreshTimerElapsed;
				refreshTimer.Start();
			}
		}

		void OnRefreshTimerElapsed(object sender, ElapsedEventArgs e)
		{
			RefreshTimerFired();
		}

		/// <summary>
		/// Acts only when the combined visibility changes. Coming on screen with an existing
		/// adapter also asks for a fresh ad.
		/// </summary>
		void UpdateViewOnScreen()
		{
			bool viewOnScreenNow = visible && allowViewOnScreen;
			if (viewOnScreen != viewOnScreenNow)
			{
				viewOnScreen = viewOnScreenNow;
				if (currentAdapter != null)
					((BannerAdAdapter)currentAdapter).UpdateViewOnScreen(viewOnScreen);
				if (viewOnScreenNow && currentAdapter != null)
					RequestFreshAd();
				RescheduleRefreshTimer();
			}
		}

		void SetViewAllowedOnScreen(bool allow)
		{
			allowViewOnScreen = allow;
			UpdateViewOnScreen();
		}
		
		void AnyAdapterWillShowModal(Notification note)
		{
			SetViewAllowedOnScreen(false);
		}
		
		void AnyAdapterDidHideModal(Notification note)
		{
			SetViewAllowedOnScreen(true);
		}
		
		void RefreshTimerFired()
		{
			Sauron.Instance.LogVerbose("Refresh timer fired");
			ThreadingUtil.Instance.RunOnUnityMainThread(()=>{RequestFreshAd();}, 0);
		}
		
		/// <summary>
		/// Pausing detaches the refresh handler, so a pending firing does nothing; resuming
		/// schedules a new refresh before the base class handles its retry timer.
		/// </summary>
		internal override void HandleOnApplicationPauseEvent(bool paused)
		{
			if (paused)
			{
				if (refreshScheduled)
				{
					Sauron.Instance.LogVerbose("Canceling refresh timer.");
					refreshScheduled = false;
					refreshTimer.Elapsed -= OnRefreshTimerElapsed;
				}
			}
			else
			{
				RescheduleRefreshTimer();
			}
			base.HandleOnApplicationPauseEvent(paused);
		}

		/// <summary>
		/// Refreshes from an adapter other than the loading one are ignored. A newly chosen adapter
		/// unloads the previous banner and installs itself at the point's alignment and size
		/// limits; an adapter that refreshed itself stays in place.
		/// </summary>
		protected override void AdReady(AdAdapter genericAdapter)
		{
			BannerAdAdapter adapter = (BannerAdAdapter)genericAdapter;
			Sauron.Instance.LogVerbose("Adapter reports banner ad ready: "+adapter);
			if (adapter != loadingAdapter)
			{
				Sauron.Instance.LogVerbose("Current ad refreshed itself while trying to load a different ad. Refreshed ad = "+adapter);
				return;
			}

			if (adapter != currentAdapter)
			{
				if (currentAdapter != null)
					((BannerAdAdapter)currentAdapter).DoUnloadAd();
				(adapter).InstallAdToScreen(adAlignment, maxBannerWidth, maxBannerHeight);
			}
			
			base.AdReady(adapter);
			
			RebarAnalyticsEvents.AdDisplayed(this, adapter.Type, CurrentAdCategory);
			RescheduleRefreshTimer();
		}
		
		protected override void TellAdapterToLoad(AdAdapter adapter)
		{
			adapter.EnsureAdLoading(maxBannerWidth, maxBannerHeight);
		}

		/// <summary>
		/// Relies on RolloverAds having set loadingAdapter to a banner adapter before calling this.
		/// </summary>
		protected override void AskAdapterToLoadFreshAd() {
			((BannerAdAdapter)loadingAdapter).DoLoadFreshBannerAd(maxBannerWidth, maxBannerHeight);
		}
	}
}
