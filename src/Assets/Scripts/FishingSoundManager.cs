/*
 * Drives fishing-session sound effects from phase changes reported by the sibling
 * GamePhaseController. SwitchedToPhase pauses the looping sounds on entering a paused phase and
 * resumes them on leaving one. Otherwise it stops loops whose phases are no longer enabled, and
 * AfterSwitchedToPhase then sets the music and plays event sounds. The casting and reeling loops
 * share two slot-indexed arrays.
 */
using Rebar;
using Rebar.Ui;
using Rebar.Util;

using UnityEngine;

[RequireComponent(typeof(GamePhaseController))]
public class FishingSoundManager : MonoBehaviour
{	
	/// <summary>
	/// Row i lists the phase types in which managed slot i may keep playing; rows follow the order
	/// of the slot constants.
	/// </summary>
	private static System.Type[][] ManagedSoundActivePhases = new System.Type[][] {
		new System.Type[] { typeof(BeforeJiggingPhase) },
		new System.Type[] { typeof(JiggingPhase), typeof(HookPhase) },
	};
	
#region Methods

	private void Start()
	{
		Controller = GetComponent<GamePhaseController>();
	}

	public void SetHighTension(bool highTension)
	{
		if (highTension) {
			PlayManagedSound(ManagedSoundReeling, SoundEffect.ReelingRedTension);
		} else {
			StopManagedSound(ManagedSoundReeling);
		}
	}
	
	public void SwitchedToPhase(GenericPhase phase)
	{
		if (Controller == null)
		{
			return;
		}
		
		if (phase is PausedPhase)
		{
			PauseManagedSounds();
			MusicManager.CurrentSituation = phase.MusicSituation;
		}
		else
		{
			if (Controller.PreviousPhase is PausedPhase)
			{
				ResumeManagedSounds();
			}
			else
			{
				CheckManagedSounds();
			}			
			// The lambda reads Controller.PreviousPhase when it runs, not when it is added.
			this.AddAction(() => AfterSwitchedToPhase(phase, Controller.PreviousPhase));
		}
	}
	
	private void AfterSwitchedToPhase(GenericPhase phase, GenericPhase prevPhase)
	{
		MusicManager.CurrentSituation = phase.MusicSituation;
		
		// The tournament start sound plays only when entering the cast phase from equipment choice
		// within the first half second of a tournament game.
		if (phase is CastLinePhase && prevPhase is ChooseEquipmentPhase && Controller.LakeController.Game is TournamentGame && Controller.LakeController.Game.TimeElapsed <= 0.5f)
	{
			SoundManager.PlaySound(SoundEffect.TournamentStart);
		}			
		else if (phase is BeforeJiggingPhase)
		{
			Cast();
		}
		else if (phase is JiggingPhase && prevPhase is BeforeJiggingPhase)
		{
			Splash();
			
			// The first fish in child order that is legendary or carries a lure decides the single
			// sound, and later fish are not checked.
			foreach (var fish in Controller.LakeController.LakeCastArea.PopulationArea.GetComponentsInChildren<FishSwimBehavior>())
			{
				if (fish.FishEntry.IsLegendary)
				{
					SoundManager.PlaySound(SoundEffect.LegendaryFishNear);
					break;
				}
				else if (fish.AwardedLure != null)
				{
					SoundManager.PlaySound(SoundEffect.LuckyFishNear);
					break;
				}				
			}
		}
		else if (phase is HookPhase && prevPhase is JiggingPhase)
		{
			PlayFishSound(SoundEffect.FishStrikeMedium, ((HookPhase)phase).AttackingFish.FishEntry);
		}
		else if (phase is FishCaughtPhase)
		{
			if (((FishCaughtPhase)phase).LastFishAwardedLure)
			{
				SoundManager.PlaySound(SoundEffect.FishCaughtLucky);
			}
			
			PlayFishSound(SoundEffect.FishCaughtMedium, ((FishCaughtPhase)phase).LastCaughtFish);
		}
	}
	
	private void Cast()
	{
		var castResult = Controller.LakeController.Game.LastCastResult;
		// Normal or Secret hotspots count as a perfect cast; any other hotspot value plays the
		// plain casting sound.
		var hitHotspot = castResult.Hotspot == HotspotType.Normal || castResult.Hotspot == HotspotType.Secret;
		PlayManagedSound(ManagedSoundCasting, hitHotspot ? SoundEffect.PerfectCast : SoundEffect.Casting);
	}
	
	private void Splash()
	{
		// Relies on three consecutive enum entries starting at LureSplash1; Random.Range with ints
		// excludes 3, giving offsets 0 to 2.
		SoundManager.PlaySound(SoundEffect.LureSplash1 +  Random.Range(0, 3));
	}
	
	private void PlayFishSound(SoundEffect mediumSizeFishEffect, FishEntry fish)
	{
		// Fish sounds are consecutive enum entries offset by FishLevel, so a level of 2 selects
		// the entry two past the given medium effect.
		SoundEffect effect = mediumSizeFishEffect + (int)fish.Size.FishLevel;
		SoundManager.PlaySound(effect);
	}
	
	private void PauseManagedSounds()
	{
		for (int i = 0; i < NumberOfManagedSounds; i++)
		{
			var source = ActiveManagedSounds[i];
			if (source && source.isPlaying)
			{
				source.Pause();
			}
			else
			{
				ActiveManagedSounds[i] = null;
			}
		}
	}
	
	private void ResumeManagedSounds()
	{
		foreach (var source in ActiveManagedSounds)
		{
			if (source)
			{
				source.UnPause();
			}
		}
	}
	
	private void CheckManagedSounds()
	{
		for (int i = 0; i < ActiveManagedSounds.Length; i++)
		{
			if (ActiveManagedSounds[i])
			{
				var active = false;
				foreach (var type in ManagedSoundActivePhases[i])
				{
					// Each listed phase type must be a component on this object, and the slot
					// survives if any of them is enabled.
					if (((MonoBehaviour)GetComponent(type)).enabled)
					{
						active = true;
						break;
					}
				}
				
				if (!active)
				{
					StopManagedSound(i);
				}
			}
		}
	}
	
	private void StopManagedSound(int sound)
	{
		if (ActiveManagedSounds[sound])
		{
			ActiveManagedSounds[sound].Stop();
			ActiveManagedSounds[sound] = null;
		}
	}
	
	private void PlayManagedSound(int sound, SoundEffect effect)
	{
		// Requesting the same effect while it is still playing leaves it running instead of
		// restarting it.
		if (LastPlayedSounds[sound] == effect && ActiveManagedSounds[sound] && ActiveManagedSounds[sound].isPlaying)
		{
			return;
		}
		
		StopManagedSound(sound);
		
		LastPlayedSounds[sound] = effect;
		ActiveManagedSounds[sound] = SoundManager.PlaySound(effect);
	}
	
	private void OnDestroy()
	{
		foreach (var source in ActiveManagedSounds)
		{
			if (source)
			{
				source.Stop();
			}
		}
	}
	
#endregion

#region Fields

	private const int ManagedSoundCasting = 0;
	private const int ManagedSoundReeling = 1;
	private const int NumberOfManagedSounds = 2;
	
	private GamePhaseController Controller;

	private AudioSource[] ActiveManagedSounds = new AudioSource[NumberOfManagedSounds];
	private SoundEffect[] LastPlayedSounds = new SoundEffect[NumberOfManagedSounds];

#endregion
}
