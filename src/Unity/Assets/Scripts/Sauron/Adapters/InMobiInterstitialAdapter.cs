/*
 * Drives an InMobi interstitial by reflection on an InMobiAdManager type looked up by name, so
 * this class compiles without it. When the type is found, the constructor calls its static Init
 * with the configured appID and registers this object through AddListeners. The public on...
 * methods map failure, load, show, dismiss and interaction events to the base-class notifications.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Rebar.Util;

namespace Rebar.Sauron
{
	public class InMobiInterstitialAdapter : InterstitialAdAdapter
	{
		private string appID;
		private Type inMobiManagerClassReference;
		
		public InMobiInterstitialAdapter(Dictionary<string, object> config) : base(config)
		{
			try {
				// GetType returns null when the type is absent, and the catch swallows lookup
				// exceptions too. Either way the reference stays null and the adapter is left
				// unconfigured.
				inMobiManagerClassReference = System.Type.GetType("InMobiAdManager, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
			}
			catch(Exception) {}
			
			if (inMobiManagerClassReference != null) {
				ConfigureInMobiInterstitialAdapter(config);
			}
		}

		public override string Type
		{
			get{ return "InMobi"; }
		}
		
		private void ConfigureInMobiInterstitialAdapter(Dictionary<string, object> config) {
			appID = config.Get<string, string, object>("appID", null);
			
			MethodInfo init = inMobiManagerClassReference.GetMethod("Init");
			// Static invocations with a null target. appID is null when the config has no "appID"
			// key.
			init.Invoke(null, new string[]{appID});
			
			MethodInfo addListeners = inMobiManagerClassReference.GetMethod("AddListeners");
			addListeners.Invoke(null, new object[]{this});
		}
		
		internal override void LoadAd()
		{
			MethodInfo loadAd = inMobiManagerClassReference.GetMethod("LoadInterstitialAd");
			loadAd.Invoke(null, new string[]{appID});
		}

		protected override void ShowInterstitial()
		{
			WillShowModalView();
			MethodInfo show = inMobiManagerClassReference.GetMethod("ShowInterstitialAd");
			show.Invoke(null, null);
		}
		
		/// <summary>
		/// A dismissal reports will-hide and did-hide together.
		/// </summary>
		public void onDismissInterstitialScreenEvent() {
			WillHideModalView();
			DidHideModalView();
		}
		
		public void onDismissInterstitialScreenEventWithError(string error) {
			WillHideModalView();
			DidHideModalView();
		}
		
		public void onInterstitialFailedEvent(string error) {
			// Any error text containing "fill", ignoring case, counts as no fill. For example, "No
			// Fill" becomes NotFilled, while "timeout" becomes MiscFail.
			if (error.ToLower().IndexOf("fill") > -1) {
				FailedToLoadAd(error, false, AdLoadFailureType.NotFilled);
			} else {
				FailedToLoadAd(error, false, AdLoadFailureType.MiscFail);
			}
		}
		
		public void onInterstitialInteractionEvent(Dictionary<string, object> data) {
			AdClicked();
		}
		
		public void onInterstitialLoadedEvent() {
			LoadedAd();
		}
		public void onShowInterstitialScreenEvent() {
			DidShowModalView();
		}
	}
}
