/*
 * Bit flags choosing analytics backends, tested by masking with &.
 */
using System;

namespace Rebar.Analytics
{
	[Flags]
	public enum AnalyticsTarget
	{
		None = 0,
		Google = 1,
		Facebook = 2,
		Unity = 4,
		UnityGoogle = Unity | Google,
		UnityFacebook = Unity | Facebook,
		All = Google | Facebook | Unity
	}
}
