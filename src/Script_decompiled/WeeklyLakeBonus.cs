/*
 * A config-loaded weekly bonus for one lake that names a lure and two attraction values. The lake
 * is parsed back out of its "week-lake" ID, and the lure's most strongly attracted fish are cached
 * on first use to fill the report text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar;
using Rebar.Config;
using Rebar.Util;

public class WeeklyLakeBonus : Item
{
	public readonly string LureID;
	public readonly float IncreaseLureTo;
	public readonly float DecreaseOthersTo;
	private List<string> affectedFish;
	private Lake lake;

	private const string FishTextTagInReport = "{fishName}";
	private const string LureTextTagInReport = "{lureName}";

	public WeeklyLakeBonus(Dictionary<string, object> dict, int index)
		: base(dict, index)
	{
		LureID = dict.Get("lureID", (string)null);
		IncreaseLureTo = dict.GetValueType<float>("increaseTo", 0f);
		DecreaseOthersTo = dict.GetValueType<float>("decreaseTo", 0f);
	}

	/// <summary>
	/// Fish tied for the lure's highest attraction, e.g. {bass:0.8, pike:0.8, carp:0.3} gives bass
	/// and pike. An unknown lure gets a fresh empty list that is not cached, so later calls look it
	/// up again.
	/// </summary>
	public List<string> AffectedFish
	{
		get
		{
			if (affectedFish == null)
			{
				Lure lure = (Lure)TackleBox.Instance.Inventory.Get(LureID);
				if (lure == null)
				{
					return new List<string>();
				}
				float maxAttraction = lure.FishAttraction.Max((KeyValuePair<string, float> e) => e.Value);
				affectedFish = lure.FishAttraction.Where((KeyValuePair<string, float> e) => e.Value >= maxAttraction).Select((KeyValuePair<string, float> e) => e.Key).ToList();
			}
			return affectedFish;
		}
	}

	public string ReportText
	{
		get
		{
			Lure lure = TackleBox.Instance.Inventory.Get<Lure>(LureID);
			string text = Description;
			if (AffectedFish.Count > 0)
			{
				Fish fish = TackleBox.Instance.Fish.Get(AffectedFish[0]);
				text = text.Replace(FishTextTagInReport, fish.Name);
			}
			if (lure != null)
			{
				text = text.Replace(LureTextTagInReport, lure.Name);
			}
			return text;
		}
	}

	public Lake Lake
	{
		get
		{
			if (lake == null)
			{
				// For "3-lakeA" this takes "lakeA"; with no hyphen IndexOf gives -1, so the whole
				// ID is used.
				int lakeIDStart = base.ID.IndexOf('-') + 1;
				string id = base.ID.Substring(lakeIDStart);
				lake = TackleBox.Instance.Lakes.Get(id);
			}
			return lake;
		}
	}

	protected override string GetDefaultID(Dictionary<string, object> dict)
	{
		return WeeklyLakeBonusDatabase.IDForLake(dict.Get("lakeID", string.Empty), dict.GetValueType<int>("weekIndex", 0));
	}
}
