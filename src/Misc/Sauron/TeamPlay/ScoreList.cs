/*
 * Groups scores for a tournament and clan: ScoreList<T> holds the ranked Scores array and a
 * separate PlayerScore entry. ScoreListIdentifier is a value key made of schedule ID, tournament
 * ID and clan ID that compares and hashes by all three.
 */
using System;

namespace Rebar.Sauron.TeamPlay
{
    public abstract class ScoreList : SessionObject
    {
        protected ScoreList(TeamPlaySession session) : base(session)
        {
        }

        public Tournament Tournament { get; internal set; }

        public ulong ClanID { get; internal set; }
    }

    public class ScoreList<T> : ScoreList where T : Score
    {
        public ScoreList(TeamPlaySession session) : base(session)
        {
        }

        public T PlayerScore { get; internal set; }

        public T[] Scores { get; internal set; }
    }

    public struct ScoreListIdentifier : IEquatable<ScoreListIdentifier>
    {
        public readonly long ScheduleID;
        public readonly long TournamentID;
        public readonly ulong ClanID;

        public ScoreListIdentifier(long scheduleID, long tournamentID, ulong clanID)
        {
            ScheduleID = scheduleID;
            TournamentID = tournamentID;
            ClanID = clanID;
        }

        /// <summary>
        /// Two identifiers are equal only when all three fields match.
        /// </summary>
        public bool Equals(ScoreListIdentifier other)
        {
            return ScheduleID == other.ScheduleID && TournamentID == other.TournamentID && ClanID == other.ClanID;
        }

        public override bool Equals(object obj)
        {
            return obj is ScoreListIdentifier && Equals((ScoreListIdentifier)obj);
        }

        public override int GetHashCode()
        {
            // Scaling the tournament ID by 31 and the clan ID by 17 keeps swapped values apart:
            // (1, 2, 0) hashes to 1 ^ 62 = 63, while (2, 1, 0) hashes to 2 ^ 31 = 29.
            return ScheduleID.GetHashCode() ^ (TournamentID.GetHashCode() * 31) ^ (ClanID.GetHashCode() * 17);
        }
    }
}
