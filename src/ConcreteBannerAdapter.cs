/*
 * Adapts a ConcreteAd banner object to the banner adapter interface. Load, refresh, unload, show
 * and hide go straight to that object, and its load events become base-adapter notifications.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Rebar.Sauron {
	public class ConcreteBannerAdapter : BannerAdAdapter {
			
		ConcreteAd ad;
		
		/// <summary>
		/// Creates and configures a new ConcreteBannerAdapter using the specified configuration data. Once the ConcreteBannerAdapter
		/// has been created and configured, it is returned to the caller by this method.
		/// </summary>
		/// <param name="config">Configuration.</param>
		public ConcreteBannerAdapter (Dictionary<string, System.Object> config, AdPoint adPoint) : base(config) {
			// The config's "adPoint" entry wins; when it is missing or empty, the name of the
			// passed AdPoint is used.
			string inputAdPoint = Rebar.Util.DictionaryExtensions.Get<string, string, System.Object>(config, "adPoint", string.Empty);
			if (string.IsNullOrEmpty(inputAdPoint)) {
				inputAdPoint = adPoint.AdPointName;
			}
			ad = new ConcreteAd(inputAdPoint, true);
			ad.AdLoadSucceeded += HandleAdLoadSucceeded;
			ad.AdLoadFailed += HandleAdLoadFailed;
		}

		internal override void LoadAd(int maxBannerWidth, int maxBannerHeight) {
			ad.RequestAd();
		}

		void HandleAdLoadSucceeded(object sender, ConcreteAd.AdLoadEventArgs e) {
			LoadedAd();
		}
		
		void HandleAdLoadFailed(object sender, ConcreteAd.AdLoadEventArgs e) {
			// Only this exact, case-sensitive message counts as NotFilled; every other error is
			// MiscFail.
			if (e.Error == "No available ad inventory") {
				FailedToLoadAd(e.Error, false, AdLoadFailureType.NotFilled);
			} else {
				FailedToLoadAd(e.Error, false, AdLoadFailureType.MiscFail);
			}
		}
		
		public override string Type {
			get {
				return "ConcreteAd";
			}
		}

		public ConcreteAd Ad {
			get {
				return ad;
			}
		}

		/// <summary>
		/// Static, so shared by all instances; both fields are read on every show.
		/// </summary>
		public static string SortingLayerName;
		
		public static LayerMask GameObjectLayer;

		protected override void UnloadAd() {
			ad.UnloadAd ();
		}

		protected override void LoadFreshBannerAd(int maxBannerWidth, int maxBannerHeight) {
			ad.RequestAd ();
		}

		public override void InstallAdToScreen(int adAlignment, int maxBannerWidth, int maxBannerHeight) {
			// The alignment and size arguments are ignored. The ad is shown at Vector2.zero with
			// the shared sorting layer and the layer mask cast to int.
			ad.Show (Vector2.zero, 0, SortingLayerName, (int)GameObjectLayer, null);
		}

		public override void UpdateViewOnScreen(bool viewOnScreen) {
			if (viewOnScreen) {
				ad.Show(Vector2.zero, 0, SortingLayerName, (int)GameObjectLayer, null);
			} else {
				ad.Hide();
			}
		}
	}
}
