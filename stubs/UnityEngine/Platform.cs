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
		public static AnalyticsResult SetUserGender(Gender gender)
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
