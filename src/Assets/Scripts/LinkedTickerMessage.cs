public class LinkedTickerMessage : SimpleTickerMessage
{
    public readonly string Action;

    public LinkedTickerMessage(string text, string action) : base(text)
    {
        Action = action;
    }

    public override void OnClicked()
    {
        AdvertisingEvents.Instance.ActivateAdvertisingAction(this, Action);
    }
}
