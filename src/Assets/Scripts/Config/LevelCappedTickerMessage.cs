/// <summary>
/// Decorates another ticker message with an inclusive player-level range: it is valid only when the
/// level lies between MinLevel and MaxLevel and the wrapped message is valid, so a range of 5 to 10
/// accepts 10 but not 11.
/// </summary>
public class LevelCappedTickerMessage : ITickerMessage {
    private readonly ITickerMessage Message;
    private readonly int MinLevel;
    private readonly int MaxLevel;

    public LevelCappedTickerMessage(ITickerMessage message, int minLevel, int maxLevel) {
        Message = message;
        MinLevel = minLevel;
        MaxLevel = maxLevel;
    }

    public string Text { get { return Message.Text; } }

    public bool IsValid(SaveGame saveGame) {
        int level = saveGame.GameData.Player.Level;
        return level >= MinLevel && level <= MaxLevel && Message.IsValid(saveGame);
    }

    public void OnClicked() {
        Message.OnClicked();
    }
}
