/*
 * Game clock: TimeUtil's best-guess time once server time or a boot time is known, otherwise
 * CurrentDate plus TimeOffset.
 */
using System;

namespace Rebar.Util
{
	public static class GameTime
	{
		public static DateTime Now
		{
			get
			{
				if (TimeUtil.HasServerTime || TimeUtil.BootTime != 0) {
					return TimeUtil.BestGuessCurrentDateTime;
				}
				return TimeUtil.CurrentDate + TimeUtil.TimeOffset;
			}
		}
	}
}
