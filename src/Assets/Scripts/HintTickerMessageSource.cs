using System.Linq;

public class HintTickerMessageSource : ITickerMessageSource
{
    private readonly Lake Lake;

    public HintTickerMessageSource() : this(null)
    {
    }

    public HintTickerMessageSource(Lake lake)
    {
        Lake = lake;
    }

    public ITickerMessage NextMessage(SaveGame saveGame)
    {
        var messages = TackleBox.Instance.Hints
            .Where(hint => string.IsNullOrEmpty(hint.LakeID) || (Lake != null && hint.LakeID == Lake.ID))
            .Select(hint => hint.CreateMessage())
            .Where(message => message.IsValid(saveGame))
            .ToList();
        if (messages.Count == 0)
        {
            return null;
        }
        return messages[UnityEngine.Random.Range(0, messages.Count)];
    }
}
