/*
 * Shows the outing clock, counting down in timed games and counting up otherwise. The text is
 * redrawn only when the whole second changes. In the last 30 seconds the clock blinks and ticks,
 * and the outing ends once the countdown passes zero.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GameTimeDisplayer : MonoBehaviour
{
	public PersistentStatusController Owner;

	public Text TimerText;
	public Text Title;

	protected void Start()
	{
		if (Owner.Lake.Game.TimedGame)
		{
			Title.text = "Outing\nTime Left";
		}
		else
		{
			Title.text = "Time\nElapsed";
		}
	}

	/// <summary>
	/// The last whole second drawn; -1 means nothing has been drawn yet or the outing has already
	/// ended.
	/// </summary>
	int lastTime = -1;
	protected void Update()
	{
		bool timedGame = Owner.Lake.Game.TimedGame;
		int seconds = (int)(timedGame ? Owner.Lake.Game.TimeRemaining : Owner.Lake.Game.TimeElapsed);
		bool ticking = timedGame && seconds <= 30;
		bool tickingFinal = ticking && seconds <= 5;

		if (timedGame && seconds <= 30)
		{
			// PingPong over 0.25 gives hidden and shown spans of 0.25 s each, so the text blinks
			// every half second.
			TimerText.color = new Color(1f, 1f, 1f, Mathf.PingPong(Owner.Lake.Game.TimeRemaining, 0.25f) <= 0.125f ? 0f : 1f);
		}
		else
		{
			TimerText.color = Color.white;
		}

		// The int cast truncates toward zero, so seconds goes negative only a full second past
		// zero. Resetting lastTime makes FinishFishing run once.
		if (timedGame && seconds < 0 && lastTime >= 0)
		{
			Owner.Lake.FinishFishing(true);
			lastTime = -1;
		}
		else if (seconds != lastTime)
		{
			var ts = TimeSpan.FromSeconds(seconds);
			TimerText.text = ts.Minutes + ":" + ts.Seconds.ToString("00");
			lastTime = seconds;

			if (tickingFinal)
			{
				SoundManager.PlaySound(SoundEffect.TournamentClockTickingDownFinal);
			}
			else if (ticking)
			{
				SoundManager.PlaySound(SoundEffect.TournamentClockTickingDown);
			}
		}
	}

	public void TimeAdded()
	{
		// For example, 40.3 s left stores 41, so the next frame's 40 differs and forces a redraw.
		lastTime = (int)Owner.Lake.Game.TimeRemaining + 1;
	}
}
