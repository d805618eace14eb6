/*
 * Process-wide store of reference timestamps keyed by source name, used to convert
 * elapsed-realtime readings into timestamps. SetReceivedTimestampFromServer records a server time
 * together with the elapsed realtime at which it was received, then posts a change notification on
 * the main thread. ConvertElapsedRealtime converts against that source's stored reference, or
 * against the current device clock when the source is null or unknown. Every access to sources
 * takes a lock on the dictionary.
 */
using System;
using System.Collections.Generic;

namespace Rebar.Util
{
	public class TimeManager
	{
		private const string TimestampChangedNotification = "CSTimeManagerTimestampChanged";

		private static readonly TimeManager instance = new TimeManager();

		private readonly Dictionary<string, Timestamp> sources = new Dictionary<string, Timestamp>();

		public static TimeManager Instance
		{
			get { return instance; }
		}

		public static long CurrentTimeMillis()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}

		public static long GetElapsedRealtime()
		{
			// Milliseconds since system start, from a counter that does not follow changes to the
			// wall clock.
			return Environment.TickCount64;
		}

		public void SetReceivedTimestampFromServer(long timestamp, long elapsedRealtime, string source)
		{
			// A newer timestamp for the same source replaces the earlier one. The notification is
			// posted only after the lock is released.
			lock (sources) {
				sources[source] = new Timestamp(timestamp, elapsedRealtime, Timestamp.TimestampType.ServerTime);
			}
			NotificationCenter.DefaultCenter.PostNotificationOnMainThread(TimestampChangedNotification, this);
		}

		public string AnySourceForTimestampType(Timestamp.TimestampType type)
		{
			lock (sources) {
				// Returns the first match in dictionary enumeration order, which is not defined,
				// or null when no source matches.
				foreach (KeyValuePair<string, Timestamp> source in sources) {
					if (source.Value.TimeType == type) {
						return source.Key;
					}
				}
			}
			return null;
		}

		public bool HasServerTime()
		{
			return AnySourceForTimestampType(Timestamp.TimestampType.ServerTime) != null;
		}

		public Timestamp ConvertElapsedRealtime(Timestamp elapsedRealtime, string source)
		{
			Timestamp reference = null;
			if (source != null) {
				lock (sources) {
					sources.TryGetValue(source, out reference);
				}
			}
			// With no reference, the conversion is given the current elapsed realtime, the current
			// Unix time in milliseconds and the WallClockTime type.
			if (reference == null) {
				return elapsedRealtime.Convert(GetElapsedRealtime(), CurrentTimeMillis(), Timestamp.TimestampType.WallClockTime);
			}
			return elapsedRealtime.Convert(reference.ElapsedRealtimeTimestamp, reference.TimestampMillis, reference.TimeType);
		}

		public long CurrentTimeMillis(string source)
		{
			return ConvertElapsedRealtime(Timestamp.NewElapsedRealtimeTimestamp(), source).TimestampMillis;
		}

		public void StartNTPTimeUpdates()
		{
		}

		public void StopNTPTimeUpdates()
		{
		}
	}
}
