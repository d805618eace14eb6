/// <summary>
/// Weather types ordered by rain strength, with Sunny as zero.
/// </summary>
public enum WeatherType
{
	Sunny,
	LightRain,
	HeavyRain
}
