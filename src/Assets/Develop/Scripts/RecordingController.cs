/*
 * Records one fishing attempt at a time with Everyplay, driven by NotificationCenter events,
 * whenever always-on recording is off and the platform supports recording. Start subscribes to the
 * events only in that mode. A cast starts a clip, and a catch keeps the clip running until the
 * weight animation completes. Any other end stops the clip, and pause or resume events pause or
 * resume it. Static members switch to one continuous capped recording, or stop recording for
 * performance, each stopping the clip in progress first.
 */
using Rebar.Util;
using UnityEngine;

public class RecordingController : MonoBehaviour
{
    private static bool disabledForPerformance;

    /// <summary>
    /// Read only in Start, so changing the setting later neither adds nor removes the observers.
    /// </summary>
    private bool ShouldRecordSingleCatch()
    {
        return !GameplayConfigurationConstants.Instance.AlwaysOnRecording;
    }

    void Start()
    {
        if (Everyplay.IsSupported() && Everyplay.IsRecordingSupported() && ShouldRecordSingleCatch())
        {

            NotificationCenter.DefaultCenter.AddObserver(FishingBegan, "GameFishingBegan");
            NotificationCenter.DefaultCenter.AddObserver(FishingEnded, "GameFishingEnded");
            NotificationCenter.DefaultCenter.AddObserver(WeightAnimationComplete, "FishCaughtAnimationComplete");
            NotificationCenter.DefaultCenter.AddObserver(FishingPaused, "PausePhasePaused");
            NotificationCenter.DefaultCenter.AddObserver(FishingResumed, "PausePhaseResumed");
        }
    }

    void FishingBegan(Notification note)
    {
        if (!EveryplayDisabled)
        {
            Everyplay.StartRecording();
        }
    }

    void FishingEnded(Notification note)
    {
        // A missing reason falls back to None and stops the clip at once, while FishCaught leaves
        // it running so the weight animation is captured before WeightAnimationComplete stops it.
        GameFishingEndReason reason = note.UserInfo.Get("reason", GameFishingEndReason.None);
        if (reason != GameFishingEndReason.FishCaught)
        {
            if (Everyplay.IsRecording())
            {
                Everyplay.StopRecording();
            }
        }
    }

    void WeightAnimationComplete(Notification note)
    {
        if (Everyplay.IsRecording())
        {
            Everyplay.StopRecording();
        }
    }

    void FishingPaused(Notification note)
    {
        if (Everyplay.IsRecording())
        {
            Everyplay.PauseRecording();
        }
    }

    void FishingResumed(Notification note)
    {
        // Tests IsPaused rather than IsRecording, so a resume only acts after a pause.
        if (Everyplay.IsPaused())
        {
            Everyplay.ResumeRecording();
        }
    }

    void OnDestroy()
    {
        // Runs even when Start registered nothing.
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    public static void SetOnAlwaysOnRecording(bool on)
    {
        // Switching either way stops the current clip first; turning on then starts a new one
        // capped at two minutes.
        GameplayConfigurationConstants.Instance.AlwaysOnRecording = on;
        if (Everyplay.IsRecording())
        {
            Everyplay.StopRecording();
        }

        if (on)
        {
            Everyplay.SetMaxRecordingMinutesLength(2);
            Everyplay.StartRecording();
        }
    }

    public static bool EveryplayDisabled
    {
        get
        {
            // True only when the performance flag is set and recording is supported, so on
            // unsupported platforms this reads false even with the flag set.
            return EveryplayDisabledForPerformanceReasons && Everyplay.IsSupported() && Everyplay.IsRecordingSupported();
        }
    }

    public static bool EveryplayDisabledForPerformanceReasons
    {
        get
        {
            return disabledForPerformance;
        }
        set
        {
            // Setting true also stops a recording in progress; setting false starts nothing.
            disabledForPerformance = value;
            if (value)
            {
                if (Everyplay.IsRecording())
                {
                    Everyplay.StopRecording();
                }
            }
        }
    }
}
