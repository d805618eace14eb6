using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Prime31;
using Rebar.Util;
using UnityEngine; 

namespace Rebar
{
	/// <summary>
	/// Social and identity manager for native game services (Google Play in particular)
	/// </summary>
	public static class GameServices
	{
		private const string ExplicitlyDontLogInKey = "ExplicitlyDontLogIn";

		private static bool LoggingIn;
		private static readonly List<Action> toRunWhenLoggedInUnlessFailure = new List<Action>();
		private static readonly List<Action> toRunWhenLoggedIn = new List<Action>();

		static GameServices()
		{
			GPGManager.authenticationSucceededEvent += str => OnAuthenticated();
			GPGManager.authenticationFailedEvent += OnAuthenticationFailure;
			GPGManager.userSignedOutEvent += ExplicitlyLoggedOut;

			AchievementsManager.GetMetadata(string.Empty); //Cause achievements to load (should be near app start to avoid delaying menus)
		}

		/// <summary>
		/// Occurs when this user is authenticated to the native game service
		/// </summary>
		public static event EventHandler<EventArgs> Authenticated;

		/// <summary>
		/// Occurs when login fails to the native game service (likely because the user cancelled it)
		/// </summary>
		public static event EventHandler<EventArgs> AuthenticationFailed;

		/// <summary>
		/// Occurs when the user is logged out of the native game service
		/// </summary>
		public static event EventHandler<EventArgs> UserSignedOut;


		/// <summary>
		/// True if the user has cancelled the login process (on initial load) and no longer wishes to log in
		/// Check this property and don't bug the user about logging in until they say they do want to.
		/// </summary>
		public static bool ExplicitlyDontLogIn
		{
			get { return PlayerPrefs.GetInt(ExplicitlyDontLogInKey) != 0; }
			private set { PlayerPrefs.SetInt(ExplicitlyDontLogInKey, value ? 1 : 0); }
		}

		private static void OnAuthenticated()
		{
			LoggingIn = false;
			ExplicitlyDontLogIn = false;

			foreach (var action in toRunWhenLoggedIn) action();
			foreach (var action in toRunWhenLoggedInUnlessFailure) action();

			toRunWhenLoggedIn.Clear();
			toRunWhenLoggedInUnlessFailure.Clear();

			if (Authenticated != null) Authenticated(typeof (GameServices), EventArgs.Empty);
		}

		private static void OnAuthenticationFailure(string error)
		{
			LoggingIn = false;
			toRunWhenLoggedInUnlessFailure.Clear();
			ExplicitlyDontLogIn = true;

			if (AuthenticationFailed != null) AuthenticationFailed(typeof (GameServices), EventArgs.Empty);
		}

		/// <summary>
		/// Attempt to log into the native game service. This should only be called in response to a user action
		/// (e.g. don't silently start logging in the first time the game loads). Successive calls are allowed,
		/// assuming the user is not currently logged in.
		/// </summary>
		public static void Authenticate()
		{
			if (LoggingIn) return;
			LoggingIn = true;
			PlayGameServices.authenticate();
		}

		/// <summary>
		/// Check if the user is logged into the native game service; if they are not, then you must call Authenticate.
		/// In the initialization for the app (e.g. the first time the splash loads), check ExplicitlyDontLogIn to
		/// avoid calling Authenticate after the user says they don't want to see the login flow anymore.
		/// </summary>
		/// <returns>True if the user is already logged in, false if we are not already logged in (then call Authenticate)</returns>
		public static bool IsLoggedIn()
		{
			return PlayGameServices.isSignedIn();
		}

		/// <summary>
		/// Wait for the user to be logged in to the native service if necessary, and then run an action.
		/// This is useful when using leaderboard/achievement services but you don't want to prompt the user
		/// to visibly log in.
		/// </summary>
		/// <param name="toRun">Action to run when this player is logged in (may be run now)</param>
		/// <param name="cancelOnFailure">True to avoid running the action if the login attempt fails</param>
		public static void RunWhenLoggedIn(Action toRun, bool cancelOnFailure = false)
		{
			if (IsLoggedIn()) toRun();
			else (cancelOnFailure ? toRunWhenLoggedInUnlessFailure : toRunWhenLoggedIn).Add(toRun);
		}

		/// <summary>
		/// Deauthenticates the user with this game from the native game service. This disables any further
		/// social achievement/leaderboard services (e.g. to sign in as a different player) and returns them
		/// to a default anonymous state.
		/// </summary>
		public static void LogOut()
		{
			PlayGameServices.signOut();
			ExplicitlyLoggedOut();
		}

		private static void ExplicitlyLoggedOut()
		{
			ExplicitlyDontLogIn = true;
			if (UserSignedOut != null) UserSignedOut(typeof(GameServices), EventArgs.Empty);
		}

		/// <summary>
		/// The native game service ID of the local player
		/// </summary>
		public static string PlayerID { get { return PlayGameServices.getLocalPlayerInfo().playerId; } }
		
		private static Dictionary<string, Action<Texture2D>> AvatarCallbacks;
		/// <summary>
		/// Load a player avatar as a Texture2D by its avatar URL (e.g. player.Avatar.AbsoluteUri).
		/// The texture may have already been loaded if this player was already displayed on a leaderboard.
		/// The callback is always called, and may pass a null texture if the avatar is not available.
		/// </summary>
		public static void LoadAvatar(string url, Action<Texture2D> callback)
		{
			if (string.IsNullOrEmpty(url))
			{
				callback(null); //No url at all
				return;
			}

			if (AvatarCallbacks == null)
			{
				GPGManager.profileImageLoadedAtPathEvent += LoadAvatarFinished;
				AvatarCallbacks = new Dictionary<string, Action<Texture2D>>();
			}

			//Key on the last directory and the file name rather than the full URL
			var idWithExtension = Path.GetFileName(url);
			var directory = Path.GetFileName(Path.GetDirectoryName(url));

			var id = directory + "-" + idWithExtension;

			if (AvatarCallbacks.ContainsKey(id))
			{
				AvatarCallbacks[id] += callback; //Already waiting for the callback
			}
			else
			{
				AvatarCallbacks[id] = callback;
				PlayGameServices.loadProfileImageForUri(url);
			}
		}

		private static void LoadAvatarFinished(string path)
		{
			var id = Path.GetFileNameWithoutExtension(path);
			if (AvatarCallbacks.ContainsKey(id))
			{
				var callback = AvatarCallbacks[id];
				AvatarCallbacks.Remove(id);
				var imgTex = new Texture2D(0, 0);
				var img = File.ReadAllBytes(path);
				imgTex.LoadImage(img);
				callback(imgTex);
			}
		}

		private static IEnumerator DownloadImageWithWWW(string url, Action<Texture2D> callback)
		{
			var request = new WWW(url);
			yield return request;
			if (!string.IsNullOrEmpty(request.error))
			{
				Debug.LogWarning("Error requesting Google Play avatar: " + request.error);
				callback(null);
				yield break;
			}
			var tex = request.texture;
			if (tex == null)
			{
				Debug.LogWarning("Invalid picture returned as Google Play avatar: " + request.text);
				yield break;
			}
			callback(tex);
		}

		/// <summary>
		/// Load this player's avatar from the Google Game Services
		/// </summary>
		public static void LoadPlayerAvatar(Action<Texture2D> callback)
		{
			var info = PlayGameServices.getLocalPlayerInfo();
			var uri = info.avatarUri;
			var url = info.avatarUrl;
			if (!string.IsNullOrEmpty(uri))
			{
				LoadAvatar(uri, callback);
			}
			else if (!string.IsNullOrEmpty(url))
			{
				ThreadingUtil.Instance.RunLater(DownloadImageWithWWW(url, callback), 0f);
			}
			else
			{
				callback(null); 
			}
		}

		/// <summary>
		/// Get native login prompt using reason-for-login prompt.
		/// </summary>
		public static string GetGameServicesLoginPrompt(string reason)
		{
			return !string.IsNullOrEmpty(reason)
				? "Log in to Google Play Games to " + reason + "."
				: "Log in to Google Play Games.";
		}

		/// <summary>
		/// Convenience method for prompting login if not all game service social services work
		/// </summary>
		public static void PromptLogin(string reason, Action onLoginComplete)
		{
			MessageQueue.SystemMessages.QueueMessage(new DialogMessage(GetGameServicesLoginPrompt(reason), "LOG IN", "Log In", "Cancel", null, null), result =>
			{
				if (result.Result == DialogResult.Yes)
				{
					RunWhenLoggedIn(onLoginComplete, true);
					PlayGameServices.authenticate(); //Prompt login
				}
			});
		}
	}
}
