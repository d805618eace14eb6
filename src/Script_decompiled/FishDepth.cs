/// <summary>
/// Fish depths, where Middle and Over share the values of Medium and Low.
/// </summary>
public enum FishDepth
{
	Undefined,
	High,
	Medium,
	Low,
	Middle = Medium,
	Over = Low
}
