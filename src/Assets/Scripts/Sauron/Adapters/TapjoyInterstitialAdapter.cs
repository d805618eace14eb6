/*
 * Adapts a Tapjoy placement event to the interstitial adapter base. LoadAd builds and sends a
 * TapjoyEvent for the configured placement. The ITapjoyEvent callbacks turn the send result into
 * LoadedAd or FailedToLoadAd, and ShowInterstitial then presents the preloaded content. The appear
 * and disappear callbacks bracket the display with modal-view notifications, and a
 * video-completion handler is attached only while content is on screen.
 */
using System;
using System.Collections.Generic;
using Rebar;
using Rebar.Util;

namespace Rebar.Sauron
{
	public class TapjoyInterstitialAdapter : InterstitialAdAdapter, ITapjoyEvent
	{
		TapjoyEvent tapjoyEvent;
		string eventName;

		internal TapjoyInterstitialAdapter(Dictionary<string, object> config) : base(config)
		{
			ConfigureTapjoy(config);
		}

		void ConfigureTapjoy(Dictionary<string, object> config)
		{
			// A missing "placement" key leaves eventName null, which LoadAd reports as a load
			// failure instead of failing here.
			eventName = config.Get<string, string, object>("placement", null);
		}
		internal override void LoadAd()
		{
			if (String.IsNullOrEmpty(eventName)) {
				FailedToLoadAd("No eventName for Tapjoy ad", true, AdLoadFailureType.MiscFail);
				return;
			}

			tapjoyEvent = new TapjoyEvent(eventName, this);
			// Auto-present is off and preload is on, so content is cached and appears only when
			// ShowInterstitial calls Show.
			tapjoyEvent.EnableAutoPresent(false);
			tapjoyEvent.EnablePreload(true);
			tapjoyEvent.Send ();
		}
		public override string Type {
			get {
				return "TapjoyInterstitial";
			}
		}
		protected override void ShowInterstitial()
		{
			WillShowModalView();
			// Uses the event created by the most recent LoadAd.
			tapjoyEvent.Show();
		}
		public void SendEventSucceeded(TapjoyEvent tapjoyEvent, bool contentIsAvailable)
		{
			if (contentIsAvailable) {
				LoadedAd();
			} else {
				// A successful send that returns no content counts as no fill rather than a
				// general failure.
				FailedToLoadAd("Tapjoy succeeded but had no content", false, AdLoadFailureType.NotFilled);
			}
		}
		public void SendEventFailed(TapjoyEvent tapjoyEvent, string error)
		{
			FailedToLoadAd(error, false, AdLoadFailureType.MiscFail);
		}
		public void ContentIsReady(TapjoyEvent tapjoyEvent, int status)
		{
		}
		public void ContentDidAppear(TapjoyEvent tapjoyEvent)
		{
			DidShowModalView();
			// This handler is removed again in ContentDidDisappear, so it receives completions
			// only during this showing.
			TapjoyPlugin.videoAdCompleted += HandleVideoAdCompleted;
		}

		void HandleVideoAdCompleted ()
		{
			IncentivizedActionCompleted();
		}
		public void ContentDidDisappear(TapjoyEvent tapjoyEvent)
		{
			WillHideModalView();
			DidHideModalView();
			TapjoyPlugin.videoAdCompleted -= HandleVideoAdCompleted;
		}
		public void DidRequestAction(TapjoyEvent tapjoyEvent, TapjoyEventRequest tapjoyEventRequest)
		{
		}
	}
}
