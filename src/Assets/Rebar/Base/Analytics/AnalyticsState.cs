/*
 * States an analytics backend reports through GetState.
 */
namespace Rebar.Analytics
{
	public enum AnalyticsState
	{
		Uninitialized,
		Running,
		Stopped
	}
}
