/*
 * Eases the global Time.timeScale to a target over real time and scales the physics step along
 * with it. Posts a notification when the target is reached.
 */
using UnityEngine;
using Rebar.Util;

public class TimeScaleController : MonoBehaviour
{
	public const string TimeScaleFinishedChangingNotification = "TimeScaleFinishedChangingNotification";

	private float targetScale;
	private float startingScale;
	private float remainingTime = 0;
	private float startingTime = 0;
	private bool animating = false;
	
	private float fullPhysicsDT;
	void Start()
	{
		// The full-speed base step, which every later step multiplies by the scale.
		fullPhysicsDT = Time.fixedDeltaTime;
	}

	public void SetSlowMotion(float scale, float time)
	{
		// A negative time, or a negative scale with a positive time, is ignored.
		if (scale >= 0 && time > 0)
		{
			startingTime = time;
			startingScale = Time.timeScale;
			targetScale = scale;
			remainingTime = time;
			animating = true;
		}
		else if (time == 0)
		{
			targetScale = scale;
			FinishScaling();
		}
	}

    void Update()
    {
        if (animating)
        {
            // Uses unscaled time so the easing isn't slowed by its own effect.
            remainingTime -= Time.unscaledDeltaTime;

            if (remainingTime <= 0f)
            {
                FinishScaling();
            }
            else
            {
                // For example, with time 2 after 0.5 s, remaining is 1.5 and percentage is 0.25.
                var percentage = 1 - remainingTime / startingTime;
                Time.timeScale = Mathf.SmoothStep(startingScale, targetScale, percentage);
                // For example, a base of 0.02 at scale 0.5 gives 0.01.
                Time.fixedDeltaTime = fullPhysicsDT * Time.timeScale;
            }
        }
    }
	
	void FinishScaling()
	{
		animating = false;
		remainingTime = 0f;
		NotificationCenter.DefaultCenter.PostNotification(TimeScaleFinishedChangingNotification, this);
		
		Time.timeScale = targetScale;
		Time.fixedDeltaTime = fullPhysicsDT * targetScale;
	}
}
