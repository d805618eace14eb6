/// <summary>
/// Three award kinds, numbered zero to two in declaration order.
/// </summary>
internal enum AldedexAwardType
{
	Raputation,
	TournamentPoints,
	Durability
}
