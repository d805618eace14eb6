// Stand-in for the Google Mobile Ads Unity plugin (AdMob interstitials): an ad loads at once, and shown it opens and closes.
using System;

namespace GoogleMobileAds.Api {
	public class AdRequest {
		private AdRequest() {
		}

		public class Builder {
			public Builder AddTestDevice(string deviceId) {
				return this;
			}

			public AdRequest Build() {
				return new AdRequest();
			}
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs {
		public string Message { get; set; }
	}

	public class InterstitialAd {
		private bool loaded;

		public event EventHandler<EventArgs> AdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;
		public event EventHandler<EventArgs> AdOpened;
		public event EventHandler<EventArgs> AdClosing;
		public event EventHandler<EventArgs> AdClosed;
		public event EventHandler<EventArgs> AdLeftApplication;

		public InterstitialAd(string adUnitId) {
		}

		/// <summary>
		/// LoadAd raises AdLoaded at once, inside this call, and never raises AdFailedToLoad. The
		/// plugin instead loads the ad over the network and raises one of these events later.
		/// </summary>
		public void LoadAd(AdRequest request) {
			loaded = true;
			if (AdLoaded != null) {
				AdLoaded(this, EventArgs.Empty);
			}
		}

		public bool IsLoaded() {
			return loaded;
		}

		public void Show() {
			if (!loaded) {
				return;
			}
			loaded = false;
			if (AdOpened != null) {
				AdOpened(this, EventArgs.Empty);
			}
			if (AdClosing != null) {
				AdClosing(this, EventArgs.Empty);
			}
			if (AdClosed != null) {
				AdClosed(this, EventArgs.Empty);
			}
		}

		public void Destroy() {
			loaded = false;
		}
	}
}
