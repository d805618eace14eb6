// Stand-in for Unity's platform services (UnityEngine.Analytics, UnityEngine.SocialPlatforms): nothing is sent anywhere.
namespace UnityEngine.Analytics
{
	public enum Gender
	{
		Male = 0,
		Female = 1,
		Unknown = 2
	}

	public enum AnalyticsResult
	{
		Ok = 0,
		NotInitialized = 1,
		AnalyticsDisabled = 2
	}

	public static class Analytics
	{
		/// <summary>
		/// Each call here returns Ok, even where Unity would report NotInitialized or
		/// AnalyticsDisabled.
		/// </summary>
		public static AnalyticsResult SetUserGender(Gender gender)
		{
			return AnalyticsResult.Ok;
		}

		public static AnalyticsResult CustomEvent(string customEventName, System.Collections.Generic.IDictionary<string, object> eventData)
		{
			return AnalyticsResult.Ok;
		}

		public static AnalyticsResult Transaction(string productId, decimal amount, string currency)
		{
			return AnalyticsResult.Ok;
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public enum UserScope
	{
		Global = 0,
		FriendsOnly = 1
	}
}
