/// <summary>
/// Situations that select music, plus Previous and None entries.
/// </summary>
public enum MusicSituation
{
	BeforeLaunch,
	MainMenu,
	WorldMap,
	LakeMap,
	Fishing,
	NormalFish,
	LuckyFish,
	LegendaryFish,
	Previous,
	None
}
