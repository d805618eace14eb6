/*
 * Wraps a ConcreteAd house ad as an interstitial adapter. The constructor picks the ad point name,
 * creates the ConcreteAd and wires each of its events to the matching base-class notification.
 * Loading, showing, closing and clicks therefore flow from ConcreteAd into the adapter lifecycle.
 * Display settings are static fields shared by every instance, and SetupAdPoint must set them
 * before ShowInterstitial reads them.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Sauron
{
	public class ConcreteInterstitialAdapter : InterstitialAdAdapter
	{
		/// <summary>
		/// Shared by all instances and unset until SetupAdPoint runs.
		/// </summary>
		public static string SortingLayerName;
        public static LayerMask GameObjectLayer;
        public static Transform AdParent;
        
		private ConcreteAd ad;
		public ConcreteInterstitialAdapter(Dictionary<string, object> config, AdPoint adPoint) : base(config)
		{
			// A non-empty "adPoint" config value overrides the ad point's own name. For example,
			// with no such key, AdPoint.AdPointName is used.
			string position = config.Get("adPoint", string.Empty);
			if(string.IsNullOrEmpty(position))
			{
				position = adPoint.AdPointName;				
			}
			// Automatic refresh is on, so the ConcreteAd constructor refreshes its list even when
			// a cached list was read from disk.
			ad = new ConcreteAd(position, true);
			ad.AdLoadSucceeded += HandleAdLoadSucceeded;
			ad.AdLoadFailed += HandleAdLoadFailed;
			ad.WillShow += HandleWillShow;
			ad.DidShow += HandleDidShow;
			ad.WillClose += HandleWillClose;
			ad.DidClose += HandleDidClose;
			ad.AdClicked += HandleAdClicked;
		}
		
		public static void SetupAdPoint(string sortingLayerName, LayerMask gameObjectLayer, Transform parent)
		{
			SortingLayerName = sortingLayerName;
			GameObjectLayer = gameObjectLayer;
			AdParent = parent;
		}
		
		internal override void LoadAd()
		{
			ad.RequestAd();
		}
		
		public override string Type
		{
			get { return "ConcreteAdInterstitial"; }
		}

		public override AnalyticsAdCategory CurrentAdCategory
		{
			get	{ return AnalyticsAdCategory.Promotional; }
		}
		
		public ConcreteAd Ad
		{
			get { return ad; }
		}
		
		private void HandleAdLoadSucceeded (object sender, ConcreteAd.AdLoadEventArgs e)
		{
			LoadedAd();
		}

		private void HandleAdLoadFailed (object sender, ConcreteAd.AdLoadEventArgs e)
		{
			// Matches exactly the message ConcreteAd raises when no listed ad qualifies, so that
			// case is reported as no fill.
			if(e.Error == "No available ad inventory")
			{
				FailedToLoadAd(e.Error, false, AdLoadFailureType.NotFilled);	
			}
			else
			{
				FailedToLoadAd(e.Error, false, AdLoadFailureType.MiscFail);
			}
		}

		private void HandleWillShow (object sender, System.EventArgs e)
		{
			WillShowModalView();
		}
		
		private void HandleDidShow (object sender, System.EventArgs e)
		{
			DidShowModalView();
		}

		private void HandleWillClose (object sender, System.EventArgs e)
		{
			WillHideModalView();
		}
		
		private void HandleDidClose (object sender, System.EventArgs e)
		{
			DidHideModalView();
		}

		private void HandleAdClicked (object sender, ConcreteAd.AdClickedEventArgs e)
		{
			AdClicked();
		}

		protected override void ShowInterstitial ()
		{
			// Shown at the origin with base sort order 0; the LayerMask is cast to int and passed
			// as the layer.
			ad.Show(Vector2.zero, 0, SortingLayerName, (int) GameObjectLayer, AdParent);
		}
	}
}
