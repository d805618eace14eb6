/*
 * Immutable event data with a quest's name, description and award data, all set once by the
 * constructor.
 */
using System;

namespace Rebar
{
	public class QuestEventArgs : EventArgs
	{
		public QuestEventArgs(string name, string description, string awardData)
		{
			Name = name;
			Description = description;
			AwardData = awardData;
		}

		public string Name { get; private set; }

		public string Description { get; private set; }

		public string AwardData { get; private set; }
	}
}
