/*
 * Decides when to show an Android ratings prompt and stores the user's answers in PlayerPrefs.
 * Initialize creates the singleton, which loads the last prompt time and whether this app version
 * may still be prompted. ShowRatingsPromptMessage checks a server flag, that per-version
 * permission and session timing, then shows the prompt on the main thread. The native side replies
 * through NativeCodeComplete, which turns the answers into per-version or permanent opt-outs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Sauron
{
    public class RatingsPromptManager
    {
		private const string lastPromptedTimeKey = "RatingsPromptManager:lastPromptedTime";
		private const string lastRatedVersionKey = "RatingsPromptManager:lastRatedVersion";
		private const string choseLaterKey = "RatingsPromptManager:choseLater";
		private const string dontShowAgainKey = "RatingsPromptManager:dontShowAgain";

		long lastSessionMillis = 0;
		bool popupCanBeShown = false;

        /// <summary>
        /// In minutes: 20 of total session time before the first prompt, 15 more between prompts,
        /// and 2 since this launch.
        /// </summary>
        private const long requiredFirstTimeMillis = 1200000L;
        private const long millisBetweenShowing = 900000L;
        private const long requiredSessionMillisAfterLaunch = 120000L;

        private RatingsPromptManager()
        {
            Instance = this;
			// TryParse leaves 0 when no time is stored, so the first prompt only has to pass the
			// total-session threshold.
			long.TryParse(PlayerPrefs.GetString(lastPromptedTimeKey), out lastSessionMillis);
			popupCanBeShown = this.CanShowPopupForThisVersion();
        }

        public static RatingsPromptManager Instance { get; private set; }
        
        internal static void Initialize()
        {
            new RatingsPromptManager();
        }

        public void ShowRatingsPromptMessage( bool force = false )
        {
            // force skips every check, including the permanent opt-out.
            if ( force || ShouldShowRatingsPrompt() ) {
                ThreadingUtil.Instance.RunOnUnityMainThread( () => this.DoShowRatingsPrompt(), 0f );
            }
        }

        private bool ShouldShowRatingsPrompt() {
			// The prompt stays off unless ratingsPromptEnabled in the app dictionary is exactly
			// the string "true".
			bool serverEnabled = Sauron.Instance.GetAppDictionary().Get ("ratingsPromptEnabled", "false").Equals ("true");
			return serverEnabled && this.popupCanBeShown && this.SufficientSessionTimeElapsed ();
		}

		/// <summary>
		/// The opening question is on by default and is skipped once the user has chosen later in
		/// this version.
		/// </summary>
		private bool ShouldShowFirstPrompt () {
			bool serverEnabled = Sauron.Instance.GetAppDictionary().Get ("ratingsPromptFirstMessageEnabled", "true").Equals ("true");
			return serverEnabled && !this.AlreadyLikedThisVersion ();
		}

        private void DoShowRatingsPrompt() {
			// The time is saved before the prompt shows, so the interval counts from the prompt
			// whatever the answer.
			this.lastSessionMillis = TimeUtil.AppTotalSessionTime;
			PlayerPrefs.SetString (lastPromptedTimeKey, this.lastSessionMillis.ToString());
			bool firstTime = this.ShouldShowFirstPrompt ();
			using (AndroidJavaClass bridge = new AndroidJavaClass ("com.valdarel.unityjavabridge.RatingsPrompt")) {
                bridge.CallStatic("showRatingsPrompt", firstTime, Aragog.Instance.RegisterOneShotCallback(this.NativeCodeComplete));
			}
        }

        private void NativeCodeComplete(Dictionary<string,object> message)
        {
			string firstThoughts = message.Get( "thoughts", String.Empty );
			string rate = message.Get( "rate", String.Empty );

			// Positive or skipped first answers lead to the rate step. There, "No" disables the
			// prompt for good, "OK" opens the store and disables it for this version, and anything
			// else only marks chose-later, so the next prompt skips the first question. Negative
			// answers disable the prompt for good, and unknown answers disable it for this
			// version.
			if (firstThoughts == "Love it!" || firstThoughts == "Like it" || firstThoughts == "skipped") {
				// Rate it now
				if (rate == "No") {
					// Bail
					this.DisallowPopupForever ();
				}
				else if (rate == "OK") {
					// Do it
					AppStoreExtensions.OpenStore (Sauron.Instance.GetAppInstanceManager ().AppVariation.Store, null);
					this.DisallowPopupInThisVersion ();

				} else {
					this.ChoseLater ();
				}

			} else if (firstThoughts == "Not crazy about it" || firstThoughts == "Hate it") {
				// Bail forever
				this.DisallowPopupForever ();

			} else {
				// No idea what this is, I guess just postpone
				this.DisallowPopupInThisVersion ();
			}
        }

		/// <summary>
		/// A permanent opt-out wins; otherwise the prompt is allowed unless the last rated version
		/// equals the current version string.
		/// </summary>
		private bool CanShowPopupForThisVersion () {
			if (PlayerPrefs.GetString (dontShowAgainKey).Equals ("true")) {
				return false;
			}

			string lastVersion = PlayerPrefs.GetString (lastRatedVersionKey);
			if (lastVersion == null) {
				return true;
			}

			string currentVersion = AppVersion.VersionNumber;
			return !lastVersion.Equals (currentVersion);
		}

		/// <summary>
		/// Example: 150 s since launch passes the 120000 ms check. With 1300000 ms of total session
		/// time and the last prompt at 300000, the gap of 1000000 exceeds 900000, so this returns
		/// true.
		/// </summary>
		private bool SufficientSessionTimeElapsed () {
			if (Time.unscaledTime * 1000 < requiredSessionMillisAfterLaunch)
				return false;

			long currentSessionMillis = TimeUtil.AppTotalSessionTime;
			return currentSessionMillis > requiredFirstTimeMillis && (currentSessionMillis - lastSessionMillis) > millisBetweenShowing;
		}

		private bool AlreadyLikedThisVersion () {
			string choseLaterVersion = PlayerPrefs.GetString (choseLaterKey);
			return choseLaterVersion == AppVersion.VersionNumber;
		}

		private void ChoseLater () {
			// We decided to wait until later until we rate it. We won't ask them again about liking/not liking this version.
			PlayerPrefs.SetString (choseLaterKey, AppVersion.VersionNumber);
		}

		/// <summary>
		/// Clearing the in-memory flag stops any more prompts this session, and the stored version
		/// keeps them off after restarts of the same version.
		/// </summary>
		private void DisallowPopupInThisVersion () {
			this.popupCanBeShown = false;
			PlayerPrefs.SetString (lastRatedVersionKey, AppVersion.VersionNumber);
		}

		private void DisallowPopupForever () {
			this.DisallowPopupInThisVersion ();
			PlayerPrefs.SetString (dontShowAgainKey, "true");
		}

    }
}
