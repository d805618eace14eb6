/// <summary>
/// Hotspot kinds, with None as the zero value.
/// </summary>
public enum HotspotType
{
	None,
	Normal,
	Secret,
	SmartZone
}
