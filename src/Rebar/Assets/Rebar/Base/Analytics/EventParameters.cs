using System;
using System.Collections;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Analytics
{
	/// <summary>
	/// This class is an enumeration class for handling analytics parameters that makes it easier to enumerate the user-specified parameters.
	/// The constructors are such that if an event is related to something that might be fired across networks, it can be fired with static types to prevent the possibility of preparing the parameters but not sending it.
	/// In addtion to just wrapping the dictionary we already had, it provides for a simple way to centralize where the parameter keys are defined.
	/// </summary>
	public class EventParameters : IEnumerable
	{
		public String EventName;
		public String Action;
		public String Label;
		public long Amount;
		public Dictionary<String, object> Parameters;
		public AnalyticsTarget Target;

		public EventParameters(AnalyticsTarget target, String eventName, String action, String label, long? amount)
			: this(target, eventName)
		{
			Action = action;
			Label = label;
			Amount = amount ?? 0;
			if (!string.IsNullOrEmpty(Action))
			{
				Parameters["action"] = Action;
			}
			if (!string.IsNullOrEmpty(Label))
			{
				Parameters["label"] = Label;
			}
			if (amount.HasValue)
			{
				Parameters["amount"] = Amount;
			}
		}

		public EventParameters(AnalyticsTarget target, String eventName)
		{
			Target = target;
			EventName = eventName;
			Parameters = new Dictionary<String, object>();
		}

		public static EventParameters ToGoogle(String category, String action, String label, long? amount = null)
		{
			return new EventParameters(AnalyticsTarget.Google, category, action, label, amount);
		}


		public static EventParameters ToFacebook(String eventName, String parameterName = null, System.Object parameterValue = null)
		{
			EventParameters parameters = new EventParameters(AnalyticsTarget.Facebook, eventName);

			if (!string.IsNullOrEmpty(parameterName) && parameterValue != null)
			{
				parameters.Parameters[parameterName] = parameterValue;
			}
			return parameters;
		}

		public void Add(String key, object value)
		{
			Parameters.Add(key, value);
		}

		public object this[string key]
		{
			get { return Parameters.Get<object, string, object>(key, null); }
			set { Parameters[key] = value; }
		}


		public IEnumerator GetEnumerator()
		{
			return Parameters.GetEnumerator();
		}
	}
}
