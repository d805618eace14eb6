/// <summary>
/// Inclusion levels ordered None, Public, All, valued zero to two.
/// </summary>
public enum InclusionStrategyLevel
{
	None,
	Public,
	All
}
