/// <summary>
/// Asks the controller's message source, fetched once at construction, up to ten times for a
/// message that is non-null and valid for the current save, returning the first such message or
/// null.
/// </summary>
public class MainTickerMessageSource
{
    private const int Attempts = 10;

    private readonly SceneController Controller;
    private readonly ITickerMessageSource Source;

    public MainTickerMessageSource(SceneController controller)
    {
        Controller = controller;
        Source = controller.GetTickerMessages();
    }

    public ITickerMessage NextMessage()
    {
        SaveGame saveGame = Controller.SaveGame;
        for (int i = 0; i < Attempts; i++)
        {
            ITickerMessage message = Source.NextMessage(saveGame);
            if (message != null && message.IsValid(saveGame))
            {
                return message;
            }
        }
        return null;
    }
}
