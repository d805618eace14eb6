/*
 * Shows first-time fishing hints for each phase: swipe to cast, with a repeat reminder while idle,
 * swipe to set the hook, and hold or pull down to reel during fights. Fight input restarts a
 * 5-second idle timer that Update uses to bring the hold hint back.
 */
using Rebar;
using UnityEngine;

public class EarlyTutorials : TutorialsController.AbstractTutorialsDisplayer
{
	public GameObject SwipeUpToCast;
	public GameObject SwipeUpToSetHook;
	public GameObject HoldToReel;
	public GameObject PullDownToReelFaster;

	bool ShowedCastMessage;

	public override void SwitchedToPhase(GenericPhase phase)
	{
		// Every phase change cancels a pending cast reminder, so the reminder cannot appear in a
		// later phase.
		CancelInvoke("ShowSwipeToCast");

		if (phase is CastLinePhase)
		{
			if (!AnyShowing())
			{
				if (!ShowedCastMessage)
				{
					ShowedCastMessage = true;
					Display(SwipeUpToCast, 0.25f, 2f);
				}
				// The reminder is rescheduled on every cast phase, and it shows only if no hint is
				// showing when it fires.
				Invoke("ShowSwipeToCast", 6f);
			}
		}
		else if (phase is HookPhase)
		{
			Display(SwipeUpToSetHook, 0.25f, 0f);
		}
		else if (phase is FightingPhase)
		{
			LastFightInputTime = Time.time;
			Display(HoldToReel, 0.25f, 0f);
		}
	}

	protected void ShowSwipeToCast()
	{
		if (!AnyShowing())
		{
			Display(SwipeUpToCast, 0.25f, 0f);
		}
	}

	bool PulledDownInFight;
	float LastFightInputTime;

	public override Vector3 SetFightingPosition(Vector3 deltaPos)
	{
		LastFightInputTime = Time.time;

		Hide(HoldToReel, 0.25f);

		if (Mathf.Abs(deltaPos.y) > ((FightingPhase)CurrentPhase).RadialDeadZone)
		{
			PulledDownInFight = true;

			Hide(PullDownToReelFaster, 0.25f);
			// This cancels every pending Invoke on the component, not just the cast reminder.
			CancelInvoke();
		}

		return deltaPos;
	}

	void Update()
	{
		if (CurrentPhase is FightingPhase && !AnyShowing())
		{
			if (Time.time > LastFightInputTime + 5f)
			{
				Display(HoldToReel, 0.25f, 0f);
			}
			else if (!PulledDownInFight && !((FightingPhase)CurrentPhase).HookedFish.Fighting)
			{
				// The flag is set before the hint shows, so the pull-down hint appears at most
				// once for the life of the component.
				PulledDownInFight = true;
				Display(PullDownToReelFaster, 0.25f, 0f);
			}
		}
	}
}
