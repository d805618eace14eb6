/*
 * Identity provider built on the Facebook Unity SDK, exposed as a single instance created in the
 * static constructor. Login and session restore first wait for SDK initialization, then report to
 * the base through LoginFinished or RestorePreviousSessionFinished with an error or null; Logout
 * reports through LogoutFinished. A successful login or restore also fetches the user's profile
 * fields, which back the name and gender properties, while the user id and token come from the
 * current access token.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using Rebar.Identity;

namespace Rebar.Saving
{
	public class IdentityProviderFacebook : IdentityProvider
	{
		public static IdentityProviderFacebook Instance { get; private set; }

		static IdentityProviderFacebook()
		{
			Instance = new IdentityProviderFacebook();
		}

		private IdentityProviderFacebook() : base("Facebook", "Facebook", "graph.facebook.com")
		{
		}

		protected override void Login()
		{
			RunWhenInitialized(() => FB.LogInWithReadPermissions(ReadPermissions, result =>
			{
				// Cancellation is checked first, then an error or a missing token. Only a clean
				// result goes on to load the profile, and a failed profile load is reported as a
				// network error.
				if (result.Cancelled)
					LoginFinished(IdentityProviderError.UserCanceled);
				else if (!string.IsNullOrEmpty(result.Error) || result.AccessToken == null)
					LoginFinished(IdentityProviderError.AuthenticationError);
				else
					LoadProfile(LoginFinished);
			}));
		}

		protected override void RestorePreviousSession()
		{
			RunWhenInitialized(() =>
			{
				// The profile is loaded only when FB.IsLoggedIn is true; otherwise the restore
				// reports an authentication error.
				if (FB.IsLoggedIn)
					LoadProfile(RestorePreviousSessionFinished);
				else
					RestorePreviousSessionFinished(IdentityProviderError.AuthenticationError);
			});
		}

		protected override void Logout()
		{
			FB.LogOut();
			// Clears the cached profile, so the name and gender properties return null after
			// logout.
			profile = null;
			LogoutFinished(null);
		}

		public override string Identity
		{
			get { return AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.UserId : null; }
		}

		public override string HumanReadableIdentity
		{
			get { return ProfileValue("name"); }
		}

		public string ShortHumanReadableIdentity
		{
			get { return ProfileValue("first_name"); }
		}

		/// <summary>
		/// Both gender properties are false when the profile is missing or has no gender, so false
		/// from one does not mean true from the other.
		/// </summary>
		public bool ExplicitlyMale
		{
			get { return ProfileValue("gender") == "male"; }
		}

		public bool ExplicitlyFemale
		{
			get { return ProfileValue("gender") == "female"; }
		}

		internal override string Token
		{
			get { return AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.TokenString : null; }
		}

		private void RunWhenInitialized(Action action)
		{
			// When not yet initialized, the action is deferred into the callback passed to
			// FB.Init.
			if (FB.IsInitialized)
				action();
			else
				FB.Init(() => action());
		}

		private void LoadProfile(Action<IdentityProviderError?> finished)
		{
			FB.API("/me?fields=id,name,first_name,gender", HttpMethod.GET, result =>
			{
				// The profile is replaced only on success; on failure any earlier profile stays.
				if (!string.IsNullOrEmpty(result.Error) || result.ResultDictionary == null)
				{
					finished(IdentityProviderError.NetworkError);
					return;
				}
				profile = result.ResultDictionary;
				finished(null);
			});
		}

		private string ProfileValue(string key)
		{
			object value;
			// Returns null for a missing profile, a missing key or a null value, and converts any
			// other value with ToString.
			if (profile == null || !profile.TryGetValue(key, out value) || value == null)
				return null;
			return value.ToString();
		}

		private static readonly List<string> ReadPermissions = new List<string> { "public_profile", "user_friends" };

		private IDictionary<string, object> profile;
	}
}
