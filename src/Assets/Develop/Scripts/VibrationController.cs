/*
 * Plays TouchSense built-in effects for casting, bites, line snaps and jig steps, each subscribed
 * to a NotificationCenter event in Start. Update adds a repeating buzz during the fighting phase
 * while the player touches with line tension above 0.23. The buzz interval shrinks as tension
 * rises and the effect switches at higher tension. A new touch buzzes at once rather than waiting
 * for the countdown.
 */
using Rebar.Util;
using UnityEngine;

/// <summary>
/// Extremely lightweight script to handle all the touchsense effects.
/// </summary>
public class VibrationController : MonoBehaviour
{
    public LakeController LakeController;

    bool InputActive
    {
        get
        {
            return LakeController.Ring.Input.Touching;
        }
    }

    /// <summary>
    /// The interval scales linearly from the max at zero tension to the min at full tension.
    /// </summary>
    const float MaxBuzzRepeatTime = 0.7f;
    const float MinBuzzRepeatTime = 0.15f;

    float BuzzTime;
    float BuzzRepeatTime = MaxBuzzRepeatTime;

    bool InputActiveLastFrame;

    // Use this for initialization
    void Start()
    {
        NotificationCenter.DefaultCenter.AddObserver(LureCast, "GameFishingBegan");
        NotificationCenter.DefaultCenter.AddObserver(FishBitLure, "FishBitLureNotification");
        NotificationCenter.DefaultCenter.AddObserver(LineSnapped, "LineSnappedNotification");
        NotificationCenter.DefaultCenter.AddObserver(JigStep, "JigPatternStepCompletedNotification");
        NotificationCenter.DefaultCenter.AddObserver(JigSequence, "JigPatternFinishedNotification");

        // The countdown starts at the max interval.
        BuzzTime = BuzzRepeatTime;
    }

    // Update is called once per frame
    void Update()
    {
        if (LakeController.Input.CurrentPhase as FightingPhase != null)
        {
            float tension = LakeController.FishingLine.TensionPercent;
            if (InputActive && tension > 0.23f)
            {
                BuzzTime -= Time.deltaTime;
                if (!InputActiveLastFrame)
                {
                    // A touch that begins this frame resets the countdown, so the first buzz plays
                    // immediately.
                    BuzzTime = 0;
                }

                if (BuzzTime <= 0)
                {
                    if (tension < 0.8f)
                    {
                        TouchSense.instance.playBuiltinEffect(32);
                    }
                    else
                    {
                        TouchSense.instance.playBuiltinEffect(31);
                    }

                    // Example: tension 0.5 gives 0.15 + 0.55 × 0.5 = 0.425 seconds until the next
                    // buzz.
                    BuzzRepeatTime = MinBuzzRepeatTime + (MaxBuzzRepeatTime - MinBuzzRepeatTime) * (1 - tension);
                    BuzzTime = BuzzRepeatTime;
                }
            }
            else
            {
                // Releasing the touch or tension at 0.23 or below stops the effect; outside the
                // fighting phase nothing is stopped here.
                TouchSense.instance.stopPlayingBuiltinEffect();
            }
        }

        // Tracked every frame whatever the phase, so a touch held from before the fight is not
        // treated as new.
        InputActiveLastFrame = InputActive;
    }

    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    void LureCast(Notification note)
    {
        CastResult result = LakeController.Game.LastCastResult;
        // An accuracy of 1 or more picks one effect, and anything lower picks the other.
        if (result.Accuracy >= 1)
        {
            TouchSense.instance.playBuiltinEffect(39);
        }
        else
        {
            TouchSense.instance.playBuiltinEffect(41);
        }
    }

    void FishBitLure(Notification note)
    {
        TouchSense.instance.playBuiltinEffect(31);
    }

    void LineSnapped(Notification note)
    {
        TouchSense.instance.playBuiltinEffect(42);
    }

    void JigStep(Notification note)
    {
        TouchSense.instance.playBuiltinEffect(7);
    }

    void JigSequence(Notification note)
    {
        TouchSense.instance.playBuiltinEffect(76);
    }
}
