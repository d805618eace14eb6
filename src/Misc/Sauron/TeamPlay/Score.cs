/*
 * Holds leaderboard entries tied to a TeamPlay session. A shared base carries the score value,
 * tournament, clan ID and name; a player entry adds overall and clan ranks, their changes, score
 * data and social network IDs; a clan entry adds a rank and its change. Setters are internal, so
 * values are filled inside this assembly, and a player entry can fetch its full player through the
 * session's player factory.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Sauron.TeamPlay
{
    public abstract class Score : SessionObject
    {
        protected Score(TeamPlaySession session) : base(session)
        {
        }

        public long Value { get; internal set; }

        public Tournament Tournament { get; internal set; }

        public ulong ClanID { get; internal set; }

        public string Name { get; internal set; }
    }

    public class PlayerScore : Score
    {
        private Dictionary<SocialNetwork, string> socialNetworkIDs = new Dictionary<SocialNetwork, string>();

        public PlayerScore(TeamPlaySession session) : base(session)
        {
        }

        public ulong PlayerID { get; internal set; }

        public int OverallRank { get; internal set; }

        public int OverallRankChange { get; internal set; }

        public int ClanRank { get; internal set; }

        public int ClanRankChange { get; internal set; }

        public string ScoreData { get; internal set; }

        public bool DisplaySocialImage { get; internal set; }

        public DateTime LastOnlineDate { get; internal set; }

        /// <summary>
        /// A PlayerID of 0 never counts as local, even if the session's local player also has ID 0,
        /// so an entry whose ID was never filled cannot match.
        /// </summary>
        public bool IsLocalPlayerScore
        {
            get { return PlayerID != 0 && PlayerID == Session.LocalPlayer.PlayerID; }
        }

        /// <summary>
        /// Keeps one ID per network; a later call for the same network replaces the earlier ID.
        /// </summary>
        public void SetSocialNetworkID(SocialNetwork network, string id, bool isMain)
        {
            socialNetworkIDs[network] = id;
        }

        public void GetPlayer(TeamPlayCallback<Player> callback)
        {
            // With a tournament set, the lookup is scoped by that tournament's schedule ID and
            // tournament ID; without one a default context is used. The factory also receives a
            // time one hour before TimeUtil.BestGuessCurrentDateTime.
            var context = Tournament == null ? new PlayerFetchContext()
                : new PlayerFetchContext(Tournament.TournamentSchedule.TournamentScheduleID, Tournament.TournamentID);
            Session.PlayerFactory.Get(PlayerID, TimeUtil.BestGuessCurrentDateTime.AddHours(-1), context, callback);
        }
    }

    public class ClanScore : Score
    {
        public ClanScore(TeamPlaySession session) : base(session)
        {
        }

        public int Rank { get; internal set; }

        public int RankChange { get; internal set; }
    }
}
