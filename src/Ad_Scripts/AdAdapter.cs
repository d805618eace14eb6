/*
 * Base for ad adapters: subclasses call the protected hooks to update the AdLoading and AdReady
 * flags, post the matching notification on the default NotificationCenter and, for fills and
 * failures, record analytics. EnsureAdLoading starts a request only when the adapter is neither
 * loading nor ready, sending it to the interstitial or banner LoadAd. BeginListeningForAdsLoading
 * arms a one-shot timer chain whose checks run through RunOnUnityMainThread and, after 20 checks,
 * report a timeout through FailedToLoadAd.
 */
using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Sauron {
	public abstract class AdAdapter {
		public const string AdapterLoadedNotification = "AdapterLoadedNotification";
		public const string AdapterFailedToLoadNotification = "AdapterFailedToLoadNotification";
		public const string AdapterClickedNotification = "AdapterClickedNotification";
		public const string AdapterExpiredNotification = "AdapterExpiredNotification";
		public const string IncentivizedActionCompletedNotification = "IncentivizedActionCompletedNotification";
		public const string AdapterWillShowModalNotification = "AdapterWillShowModalNotification";
		public const string AdapterDidShowModalNotification = "AdapterDidShowModalNotification";
		public const string AdapterWillHideModalNotification = "AdapterWillHideModalNotification";
		public const string AdapterDidHideModalNotification = "AdapterDidHideModalNotification";

		public const string DontRetryKey = "DontRetry";
		public const string FailureReasonKey = "FailureReason";

		public abstract string Type { get; }

		public abstract AnalyticsAdCategory CurrentAdCategory { get; }

		protected AdAdapter(Dictionary<string, object> configuration) { }

		internal bool AdLoading { get; private set; }

		public bool AdReady { get; protected set; }

		/// <summary>
		/// Counts watchdog checks since BeginListeningForAdsLoading reset it.
		/// </summary>
		int checkCount;
		protected bool notified;

		protected virtual void LoadedAd() {
			// Flags change before the post, so listeners that read AdReady or AdLoading see the
			// new state.
			AdReady = true;
			AdLoading = false;
			NotificationCenter.DefaultCenter.PostNotification(AdapterLoadedNotification, this);
			Rebar.Analytics.RebarAnalyticsEvents.AdFilled(Type);
		}

		/// <summary>
		/// Listeners always find DontRetry in userInfo; FailureReason is added only for a non-null
		/// error.
		/// </summary>
		protected void FailedToLoadAd(System.Object error, bool dontRetry, AdLoadFailureType type) {
			AdLoading = false;
			AdReady = false;
			Dictionary<string, System.Object> userInfo = new Dictionary<string, object>();
			userInfo.Put<string, System.Object>(DontRetryKey, dontRetry);
			if (error != null) {
				userInfo.Put<string, System.Object>(FailureReasonKey, error);
			}
			NotificationCenter.DefaultCenter.PostNotification(AdapterFailedToLoadNotification, this, userInfo);
			// Subclasses can override ShouldLogAdNotFilled to skip these analytics events; the
			// notification above is still posted.
			if (ShouldLogAdNotFilled()) {
				switch (type) {
				case AdLoadFailureType.NotFilled:
					Rebar.Analytics.RebarAnalyticsEvents.AdNotFilled(Type, error.SafeToString());
					break;
				case AdLoadFailureType.AdditionalFail:
					Rebar.Analytics.RebarAnalyticsEvents.AdRequestError(Type, error.SafeToString());
					break;
				case AdLoadFailureType.MiscFail:
					Rebar.Analytics.RebarAnalyticsEvents.AdRequestFailed(Type, error.SafeToString());
					break;
				default: System.Diagnostics.Debug.Assert(false, "AdLoadFailureType this disposition is not understood"); break;
				}
			}
		}

		protected void AdClicked() {
			NotificationCenter.DefaultCenter.PostNotification(AdapterClickedNotification, this);
		}

		protected void AdExpired() {
			// Clearing AdReady lets the next EnsureAdLoading call request a new ad.
			AdReady = false;
			NotificationCenter.DefaultCenter.PostNotification(AdapterExpiredNotification, this);
		}

		protected void IncentivizedActionCompleted() {
			NotificationCenter.DefaultCenter.PostNotification(IncentivizedActionCompletedNotification, this);
		}

		protected virtual void WillShowModalView() {
			NotificationCenter.DefaultCenter.PostNotification(AdapterWillShowModalNotification, this);
		}

		protected virtual void DidShowModalView() {
			NotificationCenter.DefaultCenter.PostNotification(AdapterDidShowModalNotification, this);
		}

		protected virtual void WillHideModalView() {
			NotificationCenter.DefaultCenter.PostNotification(AdapterWillHideModalNotification, this);
		}

		protected virtual void DidHideModalView() {
			NotificationCenter.DefaultCenter.PostNotification(AdapterDidHideModalNotification, this);
		}

		internal void EnsureAdLoading(int maxBannerWidth, int maxBannerHeight) {
			// Repeated calls while a request is pending or an ad is ready do nothing.
			if (!AdLoading && !AdReady) {
				AdLoading = true;
				Rebar.Analytics.RebarAnalyticsEvents.AdRequested(Type);
				try {
					// Any adapter that is not an interstitial is cast to BannerAdAdapter; a
					// failing cast throws inside the try and is handled like any other load
					// exception.
					if (this is InterstitialAdAdapter) {
				        ((InterstitialAdAdapter)this).LoadAd();
				    } else {
				        ((BannerAdAdapter)this).LoadAd(maxBannerWidth, maxBannerHeight);
				    }
				} catch (System.Exception e) {
					Sauron.Instance.LogVerbose("Exception thrown while trying to load ad " + Type +". " + e);
					// A synchronous load exception becomes a retryable AdditionalFail, which also
					// clears AdLoading.
					FailedToLoadAd(e, false, AdLoadFailureType.AdditionalFail);
				}
			}
		}

		public virtual bool RequiresNetworkConnection() {
			return true;
		}

		public virtual bool ShouldLogAdNotFilled() {
			return true;
		}



		private System.Timers.Timer loadAdTimer;


		protected void BeginListeningForAdsLoading(float secondsBetweenChecks) {
			checkCount = 0;
			notified = false;
			// Stops any timer from an earlier call before its reference is replaced.
			if (loadAdTimer != null) {
				loadAdTimer.Stop();
			}
			RunNextLoadAdTimer(secondsBetweenChecks);
		}

		void RunNextLoadAdTimer(float secondsBetweenChecks) {
			loadAdTimer = new System.Timers.Timer();
			loadAdTimer.Interval = secondsBetweenChecks * 1000;
			// AutoReset is false, so each timer fires once and each later check comes from a new
			// timer.
			loadAdTimer.AutoReset = false;
			loadAdTimer.Elapsed += (object sender, System.Timers.ElapsedEventArgs e) => { ThreadingUtil.Instance.RunOnUnityMainThread(()=>{ if (ShouldContinueChecking()) { RunNextLoadAdTimer(secondsBetweenChecks); } }, 0); };
			loadAdTimer.Start();
		}

		/// <summary>
		/// Each elapsed timer increments checkCount; checks 1 to 19 schedule another timer, and
		/// check 20 reports failure, so with 0.5 seconds between checks the timeout is posted after
		/// about 20 × 0.5 = 10 seconds.
		/// </summary>
		bool ShouldContinueChecking() {
			if (notified) { return false; } // We've already notified, we can stop checking now.
			checkCount++;
			if (checkCount < 20) { return true; } // Continue checking
			// We waited for 20 checks, we should let someone know that we are taking a bit too long
			notified = true; // Also set notified here, so that if the adAdapter does actually succeed in getting loaded,
			             // we won't notify all other listeners already registered for LoadedAdNotification otherwise
			checkCount = 0;
			// The timeout is reported with dontRetry false, so the DontRetry entry is false.
			FailedToLoadAd("Failed to load an ad in a timely manner.", false, AdLoadFailureType.AdditionalFail);
			return false; // Stop checking.
		}
	}
}
