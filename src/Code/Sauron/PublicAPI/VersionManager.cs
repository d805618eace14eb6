using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using Rebar.Util;
using Rebar;
using Rebar.Sauron;
using Rebar.Config;

namespace Rebar.Sauron
{
	/// configurationLoaded()
	/// -> read expired field from the config
	/// -> if it doesn't exist bail out
	/// -> read expiration level, if it is missing treat it as not critical
	/// -> build the error message, or use the passed translated message
	/// -> post a notification so observers can handle the expiration
	/// -> if no observer already finished the callback, ask NativeDialog to show the popup
	/// -> if the user selects a url goto that
	/// -> if the user selects upgrade after a critical message, then
	///		close the app.
	public class VersionManager {
		public const string VersionExpiredNotification = "VersionExpired";
		public const string CriticalExpirationKey = "critical";
		public const string DialogResultKey = "callback";
		public const string TitleKey = "title";
		public const string MessageKey = "message";
		public const string UpdateButtonKey = "update";
		public const string CancelButtonKey = "cancel";

		private VersionManager () {}
		private static VersionManager Instance {get;set;}

		internal static void Initialize ()
		{
			Instance = new VersionManager ();
			NotificationCenter.DefaultCenter.AddObserver (Instance.ConfigurationLoaded, "ConfigurationLoadedNotification", null, false);
		}

		private void ConfigurationLoaded(Notification note) {
			NotificationCenter.DefaultCenter.RemoveObserver (this);
			var config = Sauron.Instance.GetConfig (false);
			var expiredInfo = config.Get ("expired", (Dictionary<string, object>)null);
			if (expiredInfo != null) {
				FailVersionCheck (expiredInfo);
			}
			Instance = null;
		}

		private void FailVersionCheck(Dictionary<string, object> dict) {
			var critical = dict.Get (VersionManager.CriticalExpirationKey, false);

			var message = GetLocalizedString(dict.Get (VersionManager.MessageKey, null), null);
			if (message == null) {
				string appName = GetAppName ();
				if (appName == null) {
					appName = "this application";
				}
				if (critical) {
					message = "There is an important update available for " + appName + ". You need to update now.";
				} else {
					message = "There is an update available for " + appName + ".";
				}
			}
			string defaultTitle = null;
			if (critical) {
				defaultTitle = "Update Required";
			} else {
				defaultTitle = "Update Available";
			}
			var title = GetLocalizedString(dict.Get (VersionManager.TitleKey, null), defaultTitle);
			var buttonTitle = GetLocalizedString(dict.Get("buttonTitle", null), "Install Update Now");
			var cancel = "Continue";
			if (!critical) {
				cancel = GetLocalizedString(dict.Get("cancelTitle", null), "Continue");
			}
			var urlString = GetLocalizedString(dict.Get("url", null), null);

			bool callbackFinished = false;

			var callback = new System.Action<int>((int i) => {
				// cancel button
				if (i == 1) {
					callbackFinished = true;
					return;
				}
				if (callbackFinished) {
					return;
				}
				if (urlString != null) {
					Application.OpenURL(urlString);
				} else {
					Rebar.Sauron.Sauron.Instance.GetAppInstanceManager().AppVariation.Store.OpenStore();
				}
				// Defer quitting until later so that the store or url gets opened first.
				if (critical) {
					ThreadingUtil.Instance.RunLater(() => {
							Application.Quit();
					}, 0);
				}
				callbackFinished = true;
				return;
			});
			var notificationData = new Dictionary<string, object> {
				{VersionManager.CriticalExpirationKey, critical},
				{VersionManager.DialogResultKey, callback},
				{VersionManager.TitleKey, title},
				{VersionManager.MessageKey, message},
				{VersionManager.UpdateButtonKey, buttonTitle}
				};
			if (!critical) {
				notificationData [VersionManager.CancelButtonKey] = cancel;
			}

			NotificationCenter.DefaultCenter.PostNotification (VersionManager.VersionExpiredNotification, this, notificationData);

			if (!callbackFinished) {
				if (critical) {
					NativeDialog.Show (title, message, new string[] {buttonTitle}, callback);
				} else {
				NativeDialog.Show (title, message, new string[] {buttonTitle, cancel}, callback);
				}
			}
		}

		private string GetAppName() {
			return null;
		}

		private string GetLocalizedString(object value, string defaultValue) {
			// A nonlocalized string ready for use
			if (value is string) {
				return (string)value;
			}
			// A dictionary mapping valid locale codes to localized strings
			if (value is	Dictionary<string, object>) {
				var localizedDictionary = (Dictionary<string, object>)value;
				var currentCulture = CultureInfo.CurrentCulture;
				var cultureName = currentCulture.Name.ToLowerInvariant();
				var localizedString = localizedDictionary.Get (cultureName, (string)null);
				if (localizedString != null) {
					return localizedString;
				}
				cultureName = currentCulture.TwoLetterISOLanguageName.ToLowerInvariant();
				localizedString = localizedDictionary.Get (cultureName, (string)null);
				if (localizedString != null) {
					return localizedString;
				}
				localizedString = localizedDictionary.Get ("en", (string)null);
				if (localizedString != null) {
					return localizedString;
				}
			}

			return defaultValue;
		}
	}
}
