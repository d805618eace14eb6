// Stand-in for the Facebook Unity SDK: a local test identity (TestUserId) logs in when the player asks for it, and the login is kept in the data folder until LogOut, so that FB.Init finds it in the next process; the Graph API answers that identity and blank pictures; requests succeed; shares succeed and are kept; app events are kept by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity {
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod {
		GET,
		POST,
		DELETE
	}

	public interface IResult {
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult {
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult {
		Texture2D Texture { get; }
	}

	public interface IAppRequestResult : IResult {
		IEnumerable<string> To { get; }
	}

	public interface IShareResult : IResult {
	}

	public class AccessToken {
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }
		public string UserId { get; private set; }

		internal AccessToken(string tokenString, string userId, IEnumerable<string> permissions) {
			TokenString = tokenString;
			UserId = userId;
			Permissions = permissions;
		}
	}

	internal class FacebookResult : ILoginResult, IGraphResult, IAppRequestResult, IShareResult {
		public string Error { get; set; }
		public string RawResult { get; set; }
		public bool Cancelled { get; set; }
		public AccessToken AccessToken { get; set; }
		public Texture2D Texture { get; set; }
		public IEnumerable<string> To { get; set; }

		public IDictionary<string, object> ResultDictionary {
			get { return MiniJSON.Json.Deserialize(RawResult) as Dictionary<string, object>; }
		}

		public override string ToString() {
			return Error ?? RawResult;
		}
	}

	public static class FB {
		private const string TestFriendId = "100000000000002";

		private static int requestCount;

		public static readonly List<Dictionary<string, object>> SharedLinks = new List<Dictionary<string, object>>();

		public static readonly List<string> LoggedAppEvents = new List<string>();

		public static string TestUserId { get; set; } = "100000000000001";

		public static bool IsInitialized { get; private set; }

		private static string TokenFile {
			get { return Path.Combine(Application.persistentDataPath, "facebook-login.json"); }
		}

		public static bool IsLoggedIn {
			get { return AccessToken.CurrentAccessToken != null; }
		}

		/// <summary>
		/// Ignores authResponse and never calls onHideUnity. The login comes from the saved file,
		/// not from Facebook.
		/// </summary>
		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null) {
			IsInitialized = true;
			if (File.Exists(TokenFile)) {
				var saved = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(TokenFile));
				AccessToken.CurrentAccessToken = new AccessToken((string)saved["access_token"], (string)saved["user_id"], ((List<object>)saved["permissions"]).Cast<string>().ToList());
			}
			if (onInitComplete != null) {
				onInitComplete();
			}
		}

		/// <summary>
		/// No dialog is shown and the player cannot cancel. The test identity logs in at once with
		/// every permission asked for, unlike the SDK, which asks the player through Facebook.
		/// </summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) {
			var token = new AccessToken("local-test-token-" + TestUserId, TestUserId, (permissions ?? Enumerable.Empty<string>()).ToList());
			AccessToken.CurrentAccessToken = token;
			File.WriteAllText(TokenFile, MiniJSON.Json.Serialize(new Dictionary<string, object> {
				{ "user_id", token.UserId },
				{ "access_token", token.TokenString },
				{ "permissions", token.Permissions }
			}));
			if (callback != null) {
				callback(new FacebookResult {
					AccessToken = token,
					RawResult = MiniJSON.Json.Serialize(new Dictionary<string, object> {
						{ "user_id", token.UserId },
						{ "access_token", token.TokenString },
						{ "permissions", string.Join(",", token.Permissions) }
					})
				});
			}
		}

		public static void LogOut() {
			AccessToken.CurrentAccessToken = null;
			File.Delete(TokenFile);
		}

		/// <summary>
		/// The method and form data are ignored here. A picture request without redirect=false
		/// gives an empty result with no Texture, where the Graph API returns the image.
		/// </summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null) {
			var result = new FacebookResult();
			if (!IsLoggedIn) {
				result.Error = "An active access token must be used to query information about the current user.";
			} else {
				var parts = query.Split(new[] { '?' }, 2);
				var path = parts[0].Trim('/').Split('/');
				var arguments = parts.Length > 1 ? parts[1] : string.Empty;
				var userId = AccessToken.CurrentAccessToken.UserId;
				if (path.Length == 1 && (path[0] == "me" || path[0] == userId)) {
					result.RawResult = MiniJSON.Json.Serialize(new Dictionary<string, object> {
						{ "id", userId },
						{ "name", "Test Angler" },
						{ "first_name", "Test" },
						{ "last_name", "Angler" },
						{ "gender", "female" }
					});
				} else if (path.Length == 2 && path[1] == "picture") {
					result.RawResult = arguments.Contains("redirect=false")
						? "{\"data\":{\"is_silhouette\":true,\"url\":\"\"}}"
						: string.Empty;
				} else {
					result.Error = "Unsupported Graph path: " + query;
				}
			}
			if (callback != null) {
				callback(result);
			}
		}

		/// <summary>
		/// No request dialog opens. When no recipients are given, the request goes to one fixed
		/// test friend.
		/// </summary>
		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null) {
			var result = new FacebookResult();
			if (!IsLoggedIn) {
				result.Error = "Not logged in";
			} else {
				result.To = to != null ? to.ToList() : new List<string> { TestFriendId };
				result.RawResult = MiniJSON.Json.Serialize(new Dictionary<string, object> { { "request", (++requestCount).ToString() }, { "to", result.To } });
			}
			if (callback != null) {
				callback(result);
			}
		}

		public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null) {
			var postId = TestUserId + "_" + (++requestCount);
			SharedLinks.Add(new Dictionary<string, object> {
				{ "link", contentURL },
				{ "name", contentTitle },
				{ "description", contentDescription },
				{ "picture", photoURL }
			});
			if (callback != null) {
				callback(new FacebookResult { RawResult = MiniJSON.Json.Serialize(new Dictionary<string, object> { { "postId", postId } }) });
			}
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null) {
			LoggedAppEvents.Add(logEvent);
		}

		/// <summary>
		/// Purchases are dropped in this stub and not kept like app events. The SDK reports them to
		/// Facebook.
		/// </summary>
		public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null) {
		}
	}
}
