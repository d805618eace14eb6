/*
 * Names the outcomes of showing a rewarded ad: completed, not completed, content unavailable or
 * canceled.
 */
namespace Rebar.Sauron
{
	public enum IncentivizedAdResult
	{
		Completed,
		NotCompleted,
		ContentUnavailable,
		Canceled
	}
}
