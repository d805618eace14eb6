/*
 * Leaderboard kinds as bit flags. OverallMVPs and ClanMVPs reuse the player and clan-member bits.
 */
using System;

namespace Rebar.Sauron.TeamPlay
{
    [Flags]
    public enum LeaderboardType : int
    {
        ClanRankings = 1,
        PlayerRankings = 2,
        OverallMVPs = PlayerRankings,
        ClanMemberRankings = 4,
        ClanMVPs = ClanMemberRankings,
    }
}
