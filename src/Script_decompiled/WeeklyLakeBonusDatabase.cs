/*
 * Loads bonuses from a list of weeks and picks the current week by cycling the calendar week
 * number through them, keyed as "week-lake".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rebar.Config;

public class WeeklyLakeBonusDatabase : ItemDatabase<WeeklyLakeBonus>
{
	public const DayOfWeek FirstDayOfWeeklyBonus = DayOfWeek.Thursday;

	private int Weeks;

	public WeeklyLakeBonusDatabase(List<object> itemDefinitions, TackleBox config)
		: base(GenerateProperItemList(itemDefinitions), config)
	{
		Weeks = ((itemDefinitions != null) ? itemDefinitions.Count : 0);
	}

	private static IEnumerable<object> GenerateProperItemList(List<object> list)
	{
		if (list == null)
		{
			return null;
		}
		// Flattens the weeks into one sequence, writing each week's position into its dictionaries
		// as "weekIndex"; entries that are not lists or dictionaries are dropped.
		return list.OfType<List<object>>().SelectMany((List<object> e, int index) => e.OfType<Dictionary<string, object>>().Select(delegate(Dictionary<string, object> dict)
		{
			dict["weekIndex"] = index;
			return dict;
		})).Cast<object>();
	}

	public static string IDForLake(string lakeID, int weekIndex)
	{
		return string.Format("{0}-{1}", weekIndex, lakeID);
	}

	public int GetWeekIndex(DateTime date)
	{
		if (Weeks == 0)
		{
			return 0;
		}
		// Weeks start on Thursday and week 1 holds January 1; e.g. week 10 with 4 configured weeks
		// gives index 2.
		int weekOfYear = CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(date, CalendarWeekRule.FirstDay, FirstDayOfWeeklyBonus);
		int num = weekOfYear % Weeks;
		return num;
	}

	public WeeklyLakeBonus GetFromLake(string lakeID, DateTime time)
	{
		return Get(IDForLake(lakeID, GetWeekIndex(time)));
	}

	protected override WeeklyLakeBonus MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
	{
		return new WeeklyLakeBonus(dict, index);
	}
}
