/*
 * Waits for the player to flick upward while the attacking fish bites. A good flick hooks the line
 * and starts a FightingPhase with that fish, and a fish that stops biting sends play back to
 * JiggingPhase.
 */
using UnityEngine;
using Rebar.Util;

// When a fish bites and AttackingFish is set higher in the controller.
public class HookPhase : InputPhase
{
	private bool CanHook;
	
	private FishSwimBehavior attackingFish;
	public FishSwimBehavior AttackingFish
	{
		get { return attackingFish; }
		set { attackingFish = value; Lake.Status.CurrentFish = value; }
	}
	
	public float FlickDistance = 0.5f;
	
	protected override void OnEnable()
	{
		base.OnEnable();
		// In the tutorial a press already held on entry cannot hook; CanHook turns true on its
		// release.
		CanHook = !(Lake.Game is TutorialGame) || !InputActive;
	}
	
	protected override void Update()
	{
		base.Update();
		
		float percent;
		if (CanHook && CheckFlicked(FlickDistance, Mathf.Infinity, out percent))
		{
			float currentAngle = GetCurrentAngle();
			
			// Check it was an upward flick
			bool goodFlick = Mathf.Abs(Mathf.DeltaAngle(currentAngle, 0)) < 90;
			
			if (goodFlick)
			{
				Lure.AttachedLine.Hooked();
				Lake.Findicator.SetShowFishNotLure(true);
				
				SwitchToPhase<FightingPhase>().StartFight(AttackingFish, true);
			}
		}

		if(InputEnded)
		{
			CanHook = true;
		}

		if(!AttackingFish.IsBiting)
		{
			HookFailed();
		}
	}
	
	private void HookFailed()
	{
		// Switches only while still enabled, in case this phase was already left.
		if (enabled) {
			SwitchToPhase<JiggingPhase>();
		}
	}
}
