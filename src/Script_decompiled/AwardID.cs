/// <summary>
/// Award triggers: a great catch, a level-up and four daily catch sizes.
/// </summary>
public enum AwardID
{
	GreatCatch,
	LevelUp,
	DailyCatchMedium,
	DailyCatchLarge,
	DailyCatchMonster,
	DailyCatchLegendary
}
