using System;

namespace Rebar.Util
{
	/// <summary>
	/// A timestamp in a number of different forms.
    /// </summary>
    public class Timestamp
    {
        public enum TimestampType
        {
			/// <summary>
			/// Time in UTC as provided by a server.
			/// </summary>
			ServerTime = 1,

			/// <summary>
			/// Unix time in UTC, from January 1, 1970.
			/// </summary>
			WallClockTime = 2,

			/// <summary>
			/// Time relative to a reference timestamp.
			/// </summary>
			TimeSinceNow = 3,

			/// <summary>
			/// Time since last device boot.
			/// </summary>
			ElapsedRealtime = 4,
        };

        public Timestamp(long timestamp, TimestampType timeType)
            : this(timestamp, 0, timeType)
        {
        }
        
        public Timestamp(long timestamp, long elapsedRealtimeTimestamp, TimestampType timeType)
        {
            TimestampMillis = timestamp;
            ElapsedRealtimeTimestamp = elapsedRealtimeTimestamp;
            TimeType = timeType;
            // For uptime stamps the second argument is ignored, and both fields hold the same
            // value.
            if (timeType == TimestampType.ElapsedRealtime)
            {
                ElapsedRealtimeTimestamp = timestamp;
            }
        }

        public static Timestamp NewElapsedRealtimeTimestamp()
        {
            return new Timestamp(TimeManager.GetElapsedRealtime(), TimestampType.ElapsedRealtime);
        }

        public static Timestamp NewCurrentWallClockTimestamp()
        {
            return new Timestamp(TimeManager.CurrentTimeMillis(), TimestampType.WallClockTime);
        }

        public long TimestampMillis { get; private set; }

        public TimestampType TimeType { get; private set; }
        public long ElapsedRealtimeTimestamp { get; private set; }

        /// <summary>
        /// Returns a new timestamp based on this timestamp's relation to some other event / timestamp.
        /// </summary>
        /// <returns>The new timestamp with `newTimeType`</returns>
        public Timestamp Convert(long referenceTimestamp, long actualTimestamp, TimestampType newTimeType)
        {
            // Only uptime stamps can be converted. Any other type logs a warning and returns this
            // instance unchanged.
            if (TimeType == TimestampType.ElapsedRealtime)
            {
                long newTimestamp;
                switch (newTimeType)
                {
                    case TimestampType.TimeSinceNow:
                        // Positive when this stamp is before the reference: reference 5,000 and
                        // this 3,000 give 2,000.
                        newTimestamp = referenceTimestamp - TimestampMillis;
                        break;
                    default:
                        // Shifts onto the other clock, where actualTimestamp is its reading at the
                        // reference uptime: 3,000 - 5,000 + 1,000,000 = 998,000.
                        newTimestamp = TimestampMillis - referenceTimestamp + actualTimestamp;
                        break;
                }
                // The original uptime is kept as the new stamp's ElapsedRealtimeTimestamp.
                return new Timestamp(newTimestamp, TimestampMillis, newTimeType);
            }
            else
            {
                Log.TagW("Timestamp", "Attempt to covert non-ElapsedRealtime timestamp");
                return this;
            }
        }

        /// <summary>
        /// Returns an integer that can be used for integer verification (checksum).
        /// </summary>
        public long Check()
        {
            // Whole seconds plus the type; the sub-second part and ElapsedRealtimeTimestamp are
            // ignored. 12,345 ms of wall clock (2) gives 12 + 2 = 14.
            return ((int)TimeType) + TimestampMillis / 1000;
        }

        public override string ToString()
        {
			return "Timestamp: " + TimestampMillis + " - " + TimeType;
		}

		public override int GetHashCode ()
		{
			// Built from a subset of the fields Equals compares, so equal stamps always share a
			// hash.
			return (int)(Check());
		}

		public override bool Equals (object other)
		{
			if (other is Timestamp)
			{
				Timestamp o = (Timestamp)other;
                return TimestampMillis == o.TimestampMillis && TimeType == o.TimeType && 
                    ElapsedRealtimeTimestamp == o.ElapsedRealtimeTimestamp;
			}
			return false;
        }
    }
}
