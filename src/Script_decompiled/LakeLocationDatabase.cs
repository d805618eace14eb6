/*
 * Location database that builds LakeLocation items from config entries and filters them by unlock
 * level.
 */
using System.Collections.Generic;
using System.Linq;
using Rebar;
using Rebar.Config;

public class LakeLocationDatabase : ItemDatabase<LakeLocation>
{
	public LakeLocationDatabase(List<object> list, TackleBox config)
		: base(list, config)
	{
	}

	protected override LakeLocation MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
	{
		return new LakeLocation(dict, index);
	}

	/// <summary>
	/// Lazy filter: returns locations with UnlockLevel at or below currentLevel, evaluated again
	/// each time the result is enumerated.
	/// </summary>
	public IEnumerable<LakeLocation> GetAllUnlocked(int currentLevel)
	{
		return this.Where((LakeLocation loc) => loc.UnlockLevel <= currentLevel);
	}

	/// <summary>
	/// Half-open range: oldLevel 3 and level 5 yield unlock levels 4 and 5. When oldLevel is at or
	/// above level, nothing is returned.
	/// </summary>
	public IEnumerable<LakeLocation> GetUnlockedBetweenLevels(int oldLevel, int level)
	{
		return this.Where((LakeLocation loc) => loc.UnlockLevel > oldLevel && loc.UnlockLevel <= level);
	}
}
