/*
 * Extension methods that give a lake's probability for a weather type, draw a water condition from
 * a random number, and produce display text.
 */
using System.Collections.Generic;
using Rebar.Util;

public static class WeatherTypeAdditions
{
	public static float GetProbability(this WeatherType type, Dictionary<string, object> lakeDict)
	{
		// Reads the lake's weather dictionary under the enum name. The fallback value is 1 for
		// Sunny and 0 for every other type.
		return lakeDict.GetChildDictionary("weather").GetValueType<float>(type.ToString(), type == WeatherType.Sunny ? 1f : 0f);
	}

	public static WaterConditionType WaterCondition(this WeatherType type, float random)
	{
		switch (type)
		{
			case WeatherType.Sunny:
				// For a random value in 0..1, Sunny gives clear water three times in four and
				// LightRain once in four. HeavyRain and any other type always give murky water.
				return random < 0.75f ? WaterConditionType.Clear : WaterConditionType.Murky;
			case WeatherType.LightRain:
				return random < 0.25f ? WaterConditionType.Clear : WaterConditionType.Murky;
			default:
				return WaterConditionType.Murky;
		}
	}

	public static string Description(this WeatherType type)
	{
		switch (type)
		{
			case WeatherType.LightRain:
				return "Light Rain";
			case WeatherType.HeavyRain:
				return "Heavy Rain";
			default:
				return "Sunny";
		}
	}

	public static string Description(WeatherType type, int random, bool sentence)
	{
		if (!sentence)
		{
			return type.Description();
		}
		switch (type)
		{
			case WeatherType.LightRain:
				// Only the parity of random picks the wording, so any int works, including
				// negative ones.
				return random % 2 == 0 ? "A light rain is falling." : "It's drizzling today.";
			case WeatherType.HeavyRain:
				return random % 2 == 0 ? "It's pouring today." : "Heavy rain today.";
			default:
				return random % 2 == 0 ? "It's a sunny day." : "Clear skies today.";
		}
	}

	public static string Description(this WaterConditionType type)
	{
		return type == WaterConditionType.Murky ? "Murky" : "Clear";
	}
}
