/// <summary>
/// Ticker entry with text, a validity check against a save, and click handling.
/// </summary>
public interface ITickerMessage
{
	string Text { get; }

	bool IsValid(SaveGame saveGame);

	void OnClicked();
}
