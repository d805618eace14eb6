using System;
using Rebar.Analytics;
using Rebar.Util;

public class InterstitialAdPointStatus
{
	public readonly string AdPointName;
	public readonly bool Incentivized;
	public readonly string CurrentAdAdapter;
	public readonly string LoadingAdAdapter;
	public readonly bool HasAd;
	
	public InterstitialAdPointStatus(string adPointName, bool incentivized, bool hasAd, string currentAdAdapter, string loadingAdAdapter)
	{
		AdPointName = adPointName;
		Incentivized = incentivized;
		HasAd = hasAd;
		CurrentAdAdapter = currentAdAdapter;
		LoadingAdAdapter = loadingAdAdapter;
	}
}

namespace Rebar.Sauron
{
	internal class InterstitialAdPoint : AdPoint
	{
		public readonly bool Incentivized;

		bool isShowingInterstitial;
		bool loadNewInterstitialWhenDone;

		internal InterstitialAdPoint(string adPointName, bool incentivized) : base(adPointName)
		{
			Incentivized = incentivized;
			RetryAdsAutomatically = !incentivized;
		}
		
		public InterstitialAdPointStatus GetStatus() {
			return new InterstitialAdPointStatus(
				AdPointName,
				Incentivized,
				currentAdapter != null && currentAdapter.AdReady,
				currentAdapter != null ? currentAdapter.Type : null,
                loadingAdapter != null ? loadingAdapter.Type : null);
		}

		/// <summary>
		/// Requests a fresh interstitial ad to become ready for showing. If the current interstitial ad is already ready,
		/// this method does nothing. Use ShowInterstitialAd or IsInterstitialAdReady to determine if the ad will show
		/// immediately or whether it needs to load first.
		/// </summary>
		public void RequestInterstitialAd()
		{
			if (!isShowingInterstitial)
			{
				loadNewInterstitialWhenDone = false;
				if (!IsInterstitialAdReady())
					RequestFreshAd();
			}
			else
			{
				loadNewInterstitialWhenDone = true;
			}
		}

		/// <summary>
		/// Returns whether the interstitial ad is ready for showing via ShowInterstitialAd
		/// </summary>
		/// <returns><c>true</c> if the interstitial ad is ready for showing, <c>false</c> otherwise.</returns>
		public bool IsInterstitialAdReady()
		{
			return currentAdapter != null && currentAdapter.AdReady;
		}

		/// <summary>
		/// Shows the interstitital ad if one is ready.
		/// </summary>
		/// <param name="runWhenDone">A method to run when the interstitial was closed, or null.</param>
		public void ShowInterstitialAd(Action runWhenDone)
		{
			if (IsInterstitialAdReady())
			{
				isShowingInterstitial = true;
				RebarAnalyticsEvents.AdDisplayed(this, currentAdapter.Type, CurrentAdCategory);
				Sauron.Instance.LogVerbose("Displaying interstitial ad of type "+currentAdapter.Type);
				((InterstitialAdAdapter)currentAdapter).DoShowInterstitial(runWhenDone);
			}
			else if (runWhenDone != null)
			{
				runWhenDone();
			}
		}

		protected override AnalyticsAdCategory CurrentAdCategory
		{
			get {return Incentivized ? AnalyticsAdCategory.Incentivized : base.CurrentAdCategory;}
		}

		protected override bool DefaultStrictOrdering
		{
			get { return Incentivized; }
		}

		protected override void AdapterDidHideModal(Notification note)
		{
			base.AdapterDidHideModal(note);
			isShowingInterstitial = false;
			if (loadNewInterstitialWhenDone)
			{
				RequestInterstitialAd();
				loadNewInterstitialWhenDone = false;
			}
		}
		
		protected override void AdapterAdClicked(Notification note)
		{
			if (isShowingInterstitial)
			{
				base.AdapterAdClicked(note);
			}
		}
		
		protected override void TellAdapterToLoad(AdAdapter adapter)
		{
			adapter.EnsureAdLoading(-1, -1);
		}
	}
}
