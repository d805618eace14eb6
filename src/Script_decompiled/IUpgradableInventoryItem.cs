/// <summary>
/// Item whose level is exposed as a string.
/// </summary>
public interface IUpgradableInventoryItem
{
	string Level { get; }
}
