/// <summary>
/// Plain-text ticker message that is valid whenever its text is non-empty and does nothing when
/// clicked; subclasses override either.
/// </summary>
public class SimpleTickerMessage : ITickerMessage {
    public SimpleTickerMessage(string text) {
        Text = text;
    }

    public string Text { get; private set; }

    public virtual bool IsValid(SaveGame saveGame) {
        return !string.IsNullOrEmpty(Text);
    }

    public virtual void OnClicked() {
    }
}
