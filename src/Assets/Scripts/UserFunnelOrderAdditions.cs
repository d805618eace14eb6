/*
 * Extension that registers a funnel step under the given name. The step is backed by a "Tutorial
 * Message Shown" event carrying that name as its message parameter, and the method returns those
 * parameters.
 */
using Rebar.Analytics;

internal static class UserFunnelOrderAdditions
{
	private const string TutorialShownEvent = "Tutorial Message Shown";
	private const string MessageKey = "message";

	public static EventParameters AddTutorial(this UserFunnelLogger.UserFunnelOrder order, string message)
	{
		var parameters = new EventParameters(AnalyticsTarget.UnityFacebook, TutorialShownEvent);
		parameters.Add(MessageKey, message);
		order.Add(message, parameters);
		return parameters;
	}
}
