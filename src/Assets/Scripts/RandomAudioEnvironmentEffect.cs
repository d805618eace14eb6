/*
 * Plays randomly chosen ambience clips from a pooled AudioSource at random intervals. Each
 * schedule fires after the previous clip ends, and time already waited carries across a disable
 * and re-enable.
 */
using UnityEngine;

public class RandomAudioEnvironmentEffect : MonoBehaviour
{
	private AudioSource Source;
	public AudioClip[] Clips;
	public float[] VolumeOverrides;
	public float MinimumFrequency;
	public float MaximumFrequency;
	private float PreviousStart = 0f;
	private float ElapsedDelay = 0f;
	
	private void OnEnable()
	{
		Source = SoundManager.GetAudioSource(SoundCategory.Ambience);
		if (Clips != null)
		{
			ScheduleSound();
		}
	}
	
	private void Start()
	{
		// Small configured ranges are widened: a minimum up to 3 becomes 4–10 seconds, up to 7
		// becomes 10–15, and larger ones are kept.
		if (MinimumFrequency <= 3f)
		{
			MinimumFrequency = 4f;
			MaximumFrequency = 10f;
		}
		else if (MinimumFrequency <= 7f)
		{
			MinimumFrequency = 10f;
			MaximumFrequency = 15f;
		}
		// OnEnable already scheduled using the ranges from before this remapping, so its pending
		// call is cancelled first.
		CancelInvoke("ScheduleSound");
		if (Clips != null)
		{
			ScheduleSound();
		}
	}
	
	private void ScheduleSound()
	{
		// For example, picking 6 after 2 seconds were already waited before a disable starts the
		// clip 4 seconds out.
		var delay = Mathf.Max(0, Random.Range(MinimumFrequency, MaximumFrequency) - ElapsedDelay);
		ElapsedDelay = 0f;
		var index = Random.Range(0, Clips.Length);
		Source.clip = Clips[index];
		
		if (VolumeOverrides != null && VolumeOverrides.Length > index) {
			Source.volume = VolumeOverrides[index];
		} else {
			Source.volume = 1;
		}
		Source.PlayScheduled(AudioSettings.dspTime + delay);
		
		// Setting up the wait timer
		Invoke("ScheduleSound", delay + Source.clip.length);
		
		PreviousStart = Time.unscaledTime;
	}
	
	private void OnDisable()
	{
		if (Source)
		{
			Source.Stop();
			SoundManager.ReturnAudioSource(Source);
			Source = null;
			CancelInvoke();
			ElapsedDelay = Time.unscaledTime - PreviousStart;
		}
	}
}
