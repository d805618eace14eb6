/*
 * Remembers in PlayerPrefs, per step name, which funnel steps were sent and whether the user
 * exited, so each step is sent at most once across runs. Nothing is sent before an order is set or
 * after ExitFunnel. A step's position in the order is added as "funnelStep", but earlier steps
 * need not have fired first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Analytics
{
	/// <summary>
	/// Logs each step of the new user funnel once, in the order set by <see cref="SetUserFunnelOrder"/>, until the user leaves the funnel.
	/// </summary>
	public static class UserFunnelLogger
	{
		private const string StepLoggedKeyPrefix = "UserFunnelLogger:logged:";
		private const string ExitedKey = "UserFunnelLogger:exited";
		private const string StepParameter = "funnelStep";

		public class UserFunnelOrder
		{
			internal readonly List<string> Steps = new List<string>();
			internal readonly Dictionary<string, EventParameters> StepParameters = new Dictionary<string, EventParameters>();

			public void Add(string name)
			{
				// Steps added by name alone target Unity and Facebook.
				Add(name, new EventParameters(AnalyticsTarget.UnityFacebook, name));
			}

			public void Add(string name, EventParameters parameters)
			{
				Steps.Add(name);
				// A repeated name gets a second list entry and replaces the stored parameters,
				// while IndexOf still reports its first position.
				StepParameters[name] = parameters;
			}
		}

		private static UserFunnelOrder order;

		public static void SetUserFunnelOrder(UserFunnelOrder funnelOrder)
		{
			order = funnelOrder;
		}

		public static void ActivateFunnelEvent(string name)
		{
			if (order == null || PlayerPrefs.GetInt(ExitedKey, 0) == 1)
			{
				return;
			}
			int step = order.Steps.IndexOf(name);
			if (step < 0 || PlayerPrefs.HasKey(StepLoggedKeyPrefix + name))
			{
				return;
			}
			// The step is marked and saved before the event is sent.
			PlayerPrefs.SetInt(StepLoggedKeyPrefix + name, 1);
			PlayerPrefs.Save();

			var parameters = order.StepParameters[name];
			// The step's position is written into the stored parameters: with order A, B, C,
			// activating "C" sends funnelStep 2.
			parameters[StepParameter] = step;
			AnalyticsManager.LogEvent(parameters);
		}

		public static void ExitFunnel()
		{
			PlayerPrefs.SetInt(ExitedKey, 1);
			PlayerPrefs.Save();
		}
	}
}
