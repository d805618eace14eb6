// Stand-in for Unity's audio (AudioSource, AudioClip, AudioListener, UnityEngine.Audio mixers): plain holders of the values that the code sets and reads; nothing is heard.
using System;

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
	}

	public sealed class AudioSource : Behaviour
	{
	}

	public sealed class AudioListener : Behaviour
	{
	}

	public sealed class AudioSettings
	{
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
	}

	public class AudioMixerGroup : Object
	{
	}
}
