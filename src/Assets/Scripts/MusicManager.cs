/*
 * Static music player that maps the current MusicSituation to a looping track and keeps at most
 * one music AudioSource. Setting CurrentSituation restarts music only when the mapped track name
 * changes. The static constructor subscribes to AudioUtil, so music stops while another app plays
 * audio and restarts for the current situation when that ends.
 */
using Rebar.Util;
using UnityEngine;

public class MusicManager
{
	private static AudioSource PlayingMusicSource;
	private static MusicSituation currentSituation;
	
	public static MusicSituation CurrentSituation
	{
		get
		{
			return currentSituation;
		}
		
		set
		{
			// Previous is ignored as a target. Moving between situations that share a track, such
			// as MainMenu to WorldMap, keeps the music running without a restart.
			if ( currentSituation != value && value != MusicSituation.Previous)
			{
				var oldMusicName = GetMusicResourceName(currentSituation);
				
				currentSituation = value;
				
				var newMusicName = GetMusicResourceName(currentSituation);
				if (oldMusicName != newMusicName)
				{
					StartPlayingMusic(newMusicName);
				}
			}
		}
	}
	
	static MusicManager()
	{
		AudioUtil.OtherAppPlayingAudioChanged += HandleOtherAppPlayingAudioChanged;
	}

	private static void HandleOtherAppPlayingAudioChanged(bool otherAppPlayingAudio)
	{
		if (otherAppPlayingAudio)
		{
			StopPlayingMusic();
		}
		else
		{
			StartPlayingMusic(GetMusicResourceName(currentSituation));
		}
	}

	private static string GetMusicResourceName(MusicSituation situation)
	{
		switch (situation)
		{
			case MusicSituation.MainMenu:
			case MusicSituation.WorldMap:
			case MusicSituation.LakeMap:
				return "MUS_Menu_Theme";
			
			case MusicSituation.NormalFish:
			case MusicSituation.LuckyFish:
			case MusicSituation.LegendaryFish:
				return "MUS_Gameplay_FishHooked";

			// Any other situation, such as Fishing, has no track, so StartPlayingMusic then only
			// stops the current music.
			default:
				return null;
		}
	}

	private static float GetVolume()
	{
		switch (CurrentSituation)
		{
			case MusicSituation.NormalFish:
			case MusicSituation.LuckyFish:
			case MusicSituation.LegendaryFish:
				return 1;
			default:
				// Hooked-fish situations play at full volume and everything else at half volume.
				return 0.5f;
		}
	}

	private static void StartPlayingMusic(string musicName)
	{
		// Stopping first keeps a single music source at a time, even when the new name is null.
		StopPlayingMusic();
	
		if (!AudioUtil.OtherAppPlayingAudio && !string.IsNullOrEmpty(musicName))
		{
			PlayingMusicSource = SoundManager.PlaySound(musicName, SoundCategory.Music, GetVolume(), false, 1f);
			if (PlayingMusicSource)
			{
				PlayingMusicSource.loop = true;
			}
		}
	}
	
	private static void StopPlayingMusic()
	{
		if (PlayingMusicSource != null)
		{
			PlayingMusicSource.Stop();
			PlayingMusicSource = null;
		}
	}
}
