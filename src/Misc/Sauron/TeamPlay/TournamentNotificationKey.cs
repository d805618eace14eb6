/*
 * Wraps a timestamp as a serializable value key whose equality, hash code and == and != operators
 * all come from that timestamp alone.
 */
using System;

namespace Rebar.Sauron.TeamPlay
{
    [Serializable]
    public struct TournamentNotificationKey : IEquatable<TournamentNotificationKey>
    {
        private DateTime timestamp;

        public TournamentNotificationKey(DateTime timestamp)
        {
            this.timestamp = timestamp;
        }

        public DateTime Timestamp
        {
            get { return timestamp; }
        }

        public bool Equals(TournamentNotificationKey other)
        {
            // DateTime equality compares ticks and ignores Kind, so a UTC time and a local time
            // with the same ticks give equal keys.
            return timestamp == other.timestamp;
        }

        public override bool Equals(object obj)
        {
            return obj is TournamentNotificationKey && Equals((TournamentNotificationKey)obj);
        }

        public override int GetHashCode()
        {
            return timestamp.GetHashCode();
        }

        public static bool operator ==(TournamentNotificationKey a, TournamentNotificationKey b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(TournamentNotificationKey a, TournamentNotificationKey b)
        {
            return !a.Equals(b);
        }
    }
}
