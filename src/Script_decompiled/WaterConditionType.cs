/// <summary>
/// Water clarity states, with Clear as zero.
/// </summary>
public enum WaterConditionType
{
	Clear,
	Murky
}
