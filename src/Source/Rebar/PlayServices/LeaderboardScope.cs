/*
 * The time span a leaderboard covers: daily, weekly or overall.
 */
namespace Rebar
{
	public enum LeaderboardScope
	{
		Daily,
		Weekly,
		Overall,
	}
}
