/*
 * Drives a looping reel sound from a speed value and a fish-taking-off flag. It plays through an
 * AudioSource borrowed from SoundManager and returns that source on stop. A negative CurrentSpeed
 * means not reeling, and crossing to a non-negative value starts the PlayAudio coroutine, which
 * picks a slow loop, a fast loop or a transition clip on each step. The source is released when
 * speed goes negative while no fish is taking off, or when the component is disabled.
 */
using System.Collections;
using UnityEngine;
using Rebar.Util;

public class ReelSoundManager : MonoBehaviour
{
	private AudioSource Source;
	private static readonly SoundEffect[] Speeds = new SoundEffect[] {
		SoundEffect.ReelingSlow,
		SoundEffect.ReelingFast,
	};
	private static readonly SoundEffect[] Accelerations = new SoundEffect[] {
		SoundEffect.ReelingSlow2Fast,
	};
	private static readonly SoundEffect[] Decelerations = new SoundEffect[] {
		SoundEffect.ReelingFast2Slow,
	};
	
	private bool fishTakingOff = false;
	private float currentSpeed = -1f;
	
	public float CurrentSpeed
	{
		get
		{
			return currentSpeed;
		}

		set
		{
			// Stopping on negative speed is held off while the fish is taking off. The
			// FishTakingOff setter does the stop instead once the take-off ends.
			if (currentSpeed < 0 && value >= 0)
			{
				BeginPlaying();
			}
			else if (!fishTakingOff && currentSpeed >= 0 && value < 0)
			{
				StopPlaying();
			}

			currentSpeed = value;
		}
	}

	public bool FishTakingOff
	{
		get
		{
			return fishTakingOff;
		}

		set
		{
			if (fishTakingOff != value)
			{
				if (value)
				{
					BeginPlaying();
				}
				else if (!value && currentSpeed < 0)
				{
					StopPlaying();
				}
				fishTakingOff = value;
			}
		}
	}

	[ContextMenu("Play")]
	public void BeginPlaying()
	{
		// A live Source doubles as the playing flag, so repeated calls never start a second
		// coroutine.
		if (!Source)
		{
			Source = SoundManager.GetAudioSource(SoundCategory.Gameplay);
			Source.volume = 0.25f;
			Source.loop = true;
			StartCoroutine(PlayAudio());
		}
	}
	
	[ContextMenu("Stop")]
	public void StopPlaying()
	{
		if (Source)
		{
			StopAllCoroutines();
			Source.Stop();
			SoundManager.ReturnAudioSource(Source);
			
			Source = null;
		}
	}
	
	IEnumerator PlayAudio()
	{
		var activeIndex = 0;
		// Starting lastPlayed at an unrelated effect makes the first pass always play its chosen
		// sound.
		var lastPlayed = SoundEffect.UIButtonUp;
		var numSpeeds = Speeds.Length;
		while (Source)
		{
			var wait = false;
			SoundEffect soundToPlay;
			if (fishTakingOff)
			{
				soundToPlay = SoundEffect.ReelingFishTakingOff;
			}
			else
			{
				// Speed is bucketed into Speeds indices. With two speeds, 0.4 gives index 0
				// (slow), 0.5 or more gives 1 (fast), and a negative value clamps to 0.
				int currentIndex = Mathf.Clamp((int)(currentSpeed * numSpeeds), 0, numSpeeds - 1);
				// The index moves one step per transition clip and waits for that clip's full
				// length. A jump from slow to fast therefore plays the slow-to-fast clip before
				// the fast loop.
				if (activeIndex < currentIndex)
				{
					soundToPlay = Accelerations[activeIndex];
					wait = true;
					activeIndex++;
				}
				else if (activeIndex > currentIndex)
				{
					activeIndex--;
					wait = true;
					soundToPlay = Decelerations[activeIndex];
				}
				else
				{
					soundToPlay = Speeds[currentIndex];
				}
			}
			
			if (lastPlayed != soundToPlay)
			{
				lastPlayed = soundToPlay;
				Source.Stop();
				SoundManager.PlaySound(soundToPlay, Source);
			}

			if (wait)
			{
				yield return new WaitForSeconds(Source.clip.length);
			}
			else
			{
				yield return null;
			}
		}
	}
	
	private void OnDisable()
	{
		StopPlaying();
	}
}
