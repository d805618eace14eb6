/*
 * Hands the inspector-assigned AudioMixer to SoundManager.Initialize.
 */
using UnityEngine;
using UnityEngine.Audio;

public class InitializeSounds : MonoBehaviour
{
	public AudioMixer Mixer;

	private void DoInitialization()
	{
		SoundManager.Initialize(Mixer);
	}
}
