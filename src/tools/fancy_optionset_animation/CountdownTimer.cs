/*
 * Shows the time left until ToDate in a Text, refreshing on a repeating invoke every
 * UpdateFrequency seconds, in edit mode as well. It raises OnTimeElapsed on each refresh, and once
 * the target passes it shows zeros, raises OnCountdownFinished and stops.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Rebar.Util;

[ExecuteInEditMode]
public class CountdownTimer : MonoBehaviour
{
    public Text Timer;
    [Range(0.5f, 30.0f)]
    public float UpdateFrequency = 1.0f;
    /// <summary>
    /// Arguments are total hours, minutes and seconds, so 26 h 5 m 3 s shows as "26:05:03".
    /// </summary>
    public string Format = "{0}:{1:D2}:{2:D2}";
    public event Action OnCountdownFinished;
    public event Action<TimeSpan> OnTimeElapsed;
    private bool started;
    private bool finished;
    private void Start()
    {
        started = true;
        ResetTimer();
    }
    private void OnEnable()
    {
        // Re-enabling restarts the updates only after Start has run and the countdown has not
        // finished.
        if (started && !finished) { ResetTimer(); }
    }
    private DateTime toDate;
    public DateTime ToDate
    {
        get { return toDate; }
        set
        {
            toDate = value;
            // A new target clears finished, so a completed timer can run again.
            finished = false;
            ResetTimer();
        }
    }
    private void OnDisable()
    {
        CancelInvoke("UpdateCountdown");
    }
    private void ResetTimer()
    {
        // Cancelling first prevents two repeating invokes from running at once.
        CancelInvoke("UpdateCountdown");
        UpdateCountdown();
        InvokeRepeating("UpdateCountdown", UpdateFrequency, UpdateFrequency);
    }

    private void UpdateCountdown()
    {
        DateTime now = GameTime.Now;
        var remaining = toDate - now;

        Timer.text = string.Format(Format, (int)remaining.TotalHours, remaining.Minutes, remaining.Seconds);
        if (OnTimeElapsed != null) { OnTimeElapsed(remaining); }

        // A remaining time of exactly zero does not count as finished, and the negative value has
        // already been shown and passed to OnTimeElapsed before the zeros replace it.
        if (remaining.Ticks < 0)
        {
            finished = true;
            CancelInvoke("UpdateCountdown");
            Timer.text = string.Format(Format, 0, 0, 0);
            if (OnCountdownFinished != null)
            {
                OnCountdownFinished();
            }
        }    
    }
}
