/*
 * Shows a live readout of several clocks, along with controls that change how time runs. The
 * constructor adds a time-scale slider and local-time settings whose callbacks assign the gameplay
 * constants. On every call, OnGUI redraws text lines for the Rebar TimeUtil values, the
 * server-time offset, Unity's clocks, .NET DateTime.Now and GameTime.Now.
 */
using System;
using Rebar.Util;
using Rebar.Util.DesignConsole;
using UnityEngine;

/// <summary>
/// A screen used to view local, server and engine timers and to adjust time settings.
/// </summary>
public class DesignConsoleTimeScreen : DesignConsoleScreen
{
	public DesignConsoleTimeScreen()
		: base("Time")
	{
		// The range of 0 to 1 lets time be slowed or frozen, but not sped up.
		AddSlider("Time Scale", 0, 1, () => Time.timeScale, v => Time.timeScale = v);

		AddToggle("Use Local Device Time", Consts.UseLocalTime, value => Consts.UseLocalTime = value);
		// The day offset runs from -3 to 30, and the float from the slider is truncated to an int.
		AddIntSlider("Day Offset", -3, 30, Consts.LocalTimeDayOffset, value => Consts.LocalTimeDayOffset = (int)value);
	}

	private GameplayConfigurationConstants Consts
	{
		get
		{
			return GameplayConfigurationConstants.Instance;
		}
	}

	private void ShowDateTime(string label, DateTime dateTime)
	{
		// Appends DateTime.Kind so Local, Utc and Unspecified values can be told apart.
		DesignConsoleTextControl.DisplayOnce(string.Format("  {0}: {1} {2}", label, dateTime, dateTime.Kind));

	}

	public override void OnGUI(DesignConsoleDisplayer displayer)
	{
		base.OnGUI(displayer);

		DesignConsoleTextControl.DisplayOnce("<b>Rebar Time Util</b>");
		DesignConsoleTextControl.DisplayOnce("  App Running Time: " + TimeUtil.AppRunningTime);
		ShowDateTime("Best Guess Current Date/Time", TimeUtil.BestGuessCurrentDateTime);
		DesignConsoleTextControl.DisplayOnce("  Boot Time: " + TimeUtil.BootTime);
		DesignConsoleTextControl.DisplayOnce("  Current Time: " + TimeUtil.CurrentTime);
		ShowDateTime("Current Date", TimeUtil.CurrentDate);
		DesignConsoleTextControl.DisplayOnce("  Has Server Time: " + TimeUtil.HasServerTime);

		string timeSource = TimeManager.Instance.AnySourceForTimestampType(Timestamp.TimestampType.ServerTime);
		DesignConsoleTextControl.DisplayOnce("  Time Source: " + timeSource);

		Timestamp elapsedTime = Timestamp.NewElapsedRealtimeTimestamp();
		Timestamp wallClockTime = TimeManager.Instance.ConvertElapsedRealtime(elapsedTime, "wallClock");
		// Both conversions start from one elapsed-realtime sample, so their difference is only the
		// gap between sources. For example, a server 1500 ms ahead of the wall clock gives +1.500
		// s.
		Timestamp serverTime = TimeManager.Instance.ConvertElapsedRealtime(elapsedTime, timeSource);

		double offset = (serverTime.TimestampMillis - wallClockTime.TimestampMillis) / 1000.0;

		// A plus sign is added for zero or positive offsets, while negative offsets carry their
		// own minus sign.
		DesignConsoleTextControl.DisplayOnce("  Server Time offset: " + (offset >= 0 ? "+" : string.Empty) + offset.ToString("F3") + " s");

		DesignConsoleTextControl.DisplayOnce("<b>Unity Time</b>");
		DesignConsoleTextControl.DisplayOnce("  Time:" + Time.time);
		DesignConsoleTextControl.DisplayOnce("  Unscaled Time:" + Time.unscaledTime);
		DesignConsoleTextControl.DisplayOnce("  Fixed Time:" + Time.fixedTime);
		DesignConsoleTextControl.DisplayOnce("  Realtime Since Startup:" + Time.realtimeSinceStartup);
		DesignConsoleTextControl.DisplayOnce("  Time Since Level Load:" + Time.timeSinceLevelLoad);

		DesignConsoleTextControl.DisplayOnce("<b>.NET DateTime</b>");
		ShowDateTime("Now", DateTime.Now);

		DesignConsoleTextControl.DisplayOnce("<b>Aldedex GameTime</b>");
		ShowDateTime("Now", GameTime.Now);
	}
}
