/// <summary>
/// Supplies the next ticker message for a given save game.
/// </summary>
public interface ITickerMessageSource
{
	ITickerMessage NextMessage(SaveGame saveGame);
}
