using System;
using System.Globalization;

namespace Rebar.Util
{
	public static class TimeUtil
	{
		/// <summary>
		/// Field initialisers run before the static constructor body, so this uptime is already set
		/// when the reboot check below compares against it.
		/// </summary>
		private static long launchLocalTime = TimeManager.GetElapsedRealtime ();

		private static long lastDeviceBootTime;
		static TimeUtil ()
		{
			long.TryParse (UnityEngine.PlayerPrefs.GetString("bootTime"), out lastDeviceBootTime);
			const string lastUptimeRecKey = "lastUptime";
			long lastUptime;
			long.TryParse (UnityEngine.PlayerPrefs.GetString(lastUptimeRecKey), out lastUptime);
			// A saved uptime above the current one means the counter restarted. Boot time plus
			// last uptime is the wall time of the last save, e.g. 1,000,000 + 50,000 = 1,050,000,
			// and the new boot cannot be earlier than that.
			if ( lastUptime > launchLocalTime )
			{ // The device uptime was greater last time we were alive, so the device probably rebooted.
				SetBootTime(lastDeviceBootTime + lastUptime); // pass back in what we saved last time we found the device was alive.
			}

			if (!long.TryParse(UnityEngine.PlayerPrefs.GetString("totalPastSessionTime"), out totalPastSessionTime)) {
				totalPastSessionTime = 0;
			}

			Aragog.Instance.OnPause += HandleOnPause;
			// Shutdown reuses the pause handler, so the session total and uptime are saved on quit
			// as well.
			Aragog.Instance.OnShutdown += HandleOnPause;
			Aragog.Instance.OnResume += HandleOnResume;

			// Starts the first session. Both markers are still 0, so nothing is added to the past
			// total.
			HandleOnResume();
		}

		private static long sessionStartTime;
		private static long sessionEndTime;
		private static long totalPastSessionTime;
		private static void HandleOnPause() {
			UnityEngine.PlayerPrefs.SetString("lastUptime", TimeManager.GetElapsedRealtime().ToString());
			// Must be set before the total is saved, so that AppCurrentSessionTime uses the frozen
			// end marker instead of live uptime.
			sessionEndTime = TimeManager.GetElapsedRealtime();
			UnityEngine.PlayerPrefs.SetString("totalPastSessionTime", AppTotalSessionTime.ToString());
		}

		private static void HandleOnResume() {
			// True only after a pause. A resume with no pause in between adds nothing, so no
			// session is counted twice.
			if (sessionEndTime > sessionStartTime) {
				totalPastSessionTime += sessionEndTime - sessionStartTime;
			}
			sessionStartTime = TimeManager.GetElapsedRealtime();
		}

		// Will enable NTP and observer loops until server times have been received
		public static void NeedAccurateTime()
		{
            // No server time has been received and we are not yet waiting for one.
			if (!fetchingAccurateTime && !HasServerTime) {
				fetchingAccurateTime = true;
				NotificationCenter.DefaultCenter.AddObserver (new NotificationCenter.NotificationHandler(GotServerTime), "CSTimeManagerTimestampChanged", null, false);
				TimeManager.Instance.StartNTPTimeUpdates ();
				// Only GotServerTime clears the flag, so false here means server time arrived
				// while updates were starting.
				if (!fetchingAccurateTime) {
					TimeManager.Instance.StopNTPTimeUpdates ();
				}
			}
		}

		private static void GotServerTime (Notification note)
		{
			// The timestamp notification can fire before a server source exists, so keep observing
			// until one does.
			if (HasServerTime)
			{ // Server time is now known. Tell everyone.
				fetchingAccurateTime = false;
				NotificationCenter.DefaultCenter.RemoveObserver (typeof(TimeUtil), "CSTimeManagerTimestampChanged", null);
				TimeManager.Instance.StopNTPTimeUpdates ();
				NotificationCenter.DefaultCenter.PostNotification (ServerTimeReceivedNotification, null);

				// We should reset our boot time estimate.
				SetBootTime(CurrentTime - TimeManager.GetElapsedRealtime());
			}
		}
			
		public const string ServerTimeReceivedNotification = "CSServerTimeReceivedNotification";

		private static bool fetchingAccurateTime;

		public static long CurrentTime
		{
			get
			{
				return TimeManager.Instance.CurrentTimeMillis (TimeManager.Instance.AnySourceForTimestampType (Timestamp.TimestampType.ServerTime));
			}
		}

		public static DateTime CurrentDate
		{
			get
			{
				return ConvertMillisecondsSince1970ToDateTime (CurrentTime);
			}
		}

		public static bool HasServerTime
		{
		    get
		    {
		        return TimeManager.Instance.HasServerTime();
		    }
		}

		public static long AppRunningTime
		{
			get
			{ // Returns the time in milliseconds since the game was started
				// launchLocalTime is captured when TimeUtil is first initialised, so this counts
				// from that moment.
				return TimeManager.GetElapsedRealtime () - launchLocalTime;
			}
		}

		public static long AppCurrentSessionTime {
			get {
				// While paused the session is frozen at end minus start; while running it grows
				// with uptime.
				if (sessionEndTime > sessionStartTime) {
					return sessionEndTime - sessionStartTime;
				} else {
					return TimeManager.GetElapsedRealtime() - sessionStartTime;
				}
			}
		}

		public static long AppTotalSessionTime {
			get {
				return totalPastSessionTime + AppCurrentSessionTime;
			}
		}

		public static DateTime ConvertSecondsSince1970ToDateTime (double secondsSince1970)
		{
			DateTime unixEpoch = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			return unixEpoch.AddSeconds (secondsSince1970);
		}

		public static DateTime ConvertMillisecondsSince1970ToDateTime (long millisecondsSince1970)
		{
			long ticks;
			DateTime unixEpoch = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			ticks = unixEpoch.Ticks;
			// There are 10,000 ticks per millisecond, so 1,500 ms adds 15,000,000 ticks. A result
			// outside DateTime's range makes the constructor throw.
			ticks += millisecondsSince1970 * TimeSpan.TicksPerMillisecond;
			return new DateTime (ticks, DateTimeKind.Utc);
		}

		public static double ToSecondsSince1970 (this DateTime date)
		{
		    DateTime unixEpoch = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		    // ToUniversalTime treats a DateTime of unspecified kind as local time.
		    return (date.ToUniversalTime() - unixEpoch).TotalSeconds;
		}

		public static DateTime BestGuessCurrentDateTime
		{
			get
			{
				var source = TimeManager.Instance.AnySourceForTimestampType(Timestamp.TimestampType.ServerTime);
				if (source != null) {
					return ConvertMillisecondsSince1970ToDateTime (
						TimeManager.Instance.CurrentTimeMillis (source)
					) + TimeOffset;
				} else {
					// Without a server source, wall time is estimated as boot time plus uptime.
					// Before any boot time is known this is 0 + uptime, a date in January 1970.
					return ConvertMillisecondsSince1970ToDateTime (lastDeviceBootTime + TimeManager.GetElapsedRealtime ()) + TimeOffset;
				}
			}
		}

		public static TimeSpan TimeOffset
		{
			get;
			set;
		}

		/// <summary>
		/// Stores the estimated boot time of the device and persists it together with the current uptime.
		/// </summary>
		/// <param name="bootTime">Boot time in milliseconds since 1970 (UTC).</param>
		static void SetBootTime(long bootTime)
		{
			lastDeviceBootTime = bootTime;

			// PlayerPrefs is touched only on the main thread. The lambda reads the boot time and
			// uptime when it runs, so the saved pair stays consistent for the reboot check.
			ThreadingUtil.Instance.RunOnUnityMainThread (() => {
				UnityEngine.PlayerPrefs.SetString ("lastUptime", TimeManager.GetElapsedRealtime ().ToString ());
				UnityEngine.PlayerPrefs.SetString ("bootTime", lastDeviceBootTime.ToString ());
			}, 0);
		}

		/// <summary>
		/// Retrieves the estimated boot time of the device in milliseconds since 1970 / 1 / 1 (UTC).
		/// </summary>
		public static long BootTime
		{
			get
			{
				return lastDeviceBootTime;
			}
		}

		/// <summary>
		/// Utility that returns the next date with reference to date and corresponding day of week
		/// </summary>
		/// <param name="referenceDate">Reference date, day is getting switched while time stays the same relative to reference</param>
		/// <param name="day">Day of week to search next time for.</param>
		/// <returns></returns>
        public static DateTime GetNextDateOnDayOfWeek(DateTime referenceDate, DayOfWeek day)
		{
		    // The invariant calendar keeps the weekday independent of the device culture.
		    Calendar cal = System.Globalization.CultureInfo.InvariantCulture.Calendar;
			DayOfWeek current = cal.GetDayOfWeek(referenceDate);

			int incr = day - current;
			// The same weekday moves a full week ahead. From Wednesday (3) to Monday (1): -2 + 7 =
			// 5 days.
			if (incr <= 0) {
				incr += 7;
			}

			return referenceDate.AddDays(incr);
		}

	    /// <summary>
	    /// Utility that returns last date with reference to date and corresponding day of week
	    /// </summary>
	    /// <param name="referenceDate">Reference date, day is getting switched while time stays the same relative to reference</param>
	    /// <param name="day">Day of week to search last time for.</param>
	    /// <returns></returns>
	    public static DateTime GetLastDateOnDayOfWeek(DateTime referenceDate, DayOfWeek day)
	    {
		    Calendar cal = System.Globalization.CultureInfo.InvariantCulture.Calendar;
		    DayOfWeek current = cal.GetDayOfWeek(referenceDate);

		    var incr = current - day;
			// The same weekday returns the reference date unchanged. From Wednesday (3) back to
			// Friday (5): -2 + 7 = 5 days.
			if (incr < 0) {
				incr += 7;
			}

			return referenceDate.AddDays(-incr);
	    }
	}
}
