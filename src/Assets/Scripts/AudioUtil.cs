/*
 * Reports other apps' audio as never playing: the property always returns false.
 */
using System;

namespace Rebar.Util
{
	public static class AudioUtil
	{
		public static event Action<bool> OtherAppPlayingAudioChanged;

		public static bool OtherAppPlayingAudio
		{
			get { return false; }
		}
	}
}
