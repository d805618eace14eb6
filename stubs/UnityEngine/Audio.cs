// Stand-in for Unity's audio (AudioSource, AudioClip, AudioListener, UnityEngine.Audio mixers): plain holders of the values that the code sets and reads; nothing is heard.
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine.Audio;

namespace UnityEngine
{
	public enum AudioRolloffMode
	{
		Logarithmic = 0,
		Linear = 1,
		Custom = 2
	}

	public sealed class AudioClip : Object
	{
		public float length { get; set; }
	}

	public sealed class AudioSource : Behaviour
	{
		private bool paused;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public float time { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public AudioRolloffMode rolloffMode { get; set; }
		public float spatialBlend { get; set; }
		public float dopplerLevel { get; set; } = 1f;
		public AudioMixerGroup outputAudioMixerGroup { get; set; }
		public bool isPlaying { get; private set; }

		public void Play()
		{
			time = 0f;
			paused = false;
			isPlaying = clip != null;
		}

		public void PlayScheduled(double time)
		{
			// The scheduled time is ignored and playback starts at once.
			Play();
		}

		public void Stop()
		{
			paused = false;
			isPlaying = false;
		}

		public void Pause()
		{
			paused = isPlaying;
			isPlaying = false;
		}

		public void UnPause()
		{
			isPlaying = paused;
			paused = false;
		}
	}

	public sealed class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
	}

	public sealed class AudioSettings
	{
		private static readonly Stopwatch clock = Stopwatch.StartNew();

		public static double dspTime
		{
			get { return clock.Elapsed.TotalSeconds; }
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

		public List<AudioMixerGroup> groups { get; } = new List<AudioMixerGroup>();

		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			return groups.FindAll(g => g.name != null && g.name.Contains(subPath)).ToArray();
		}

		public bool SetFloat(string name, float value)
		{
			// Any name is accepted and true is returned, whereas Unity returns false for a
			// parameter that the mixer does not expose.
			parameters[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			return parameters.TryGetValue(name, out value);
		}
	}

	public class AudioMixerGroup : Object
	{
		public AudioMixer audioMixer { get; set; }
	}
}
