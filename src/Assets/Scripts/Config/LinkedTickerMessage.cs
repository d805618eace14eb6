/*
 * A simple ticker message that, when clicked, hands its link to the advertising events action
 * handler.
 */
using Rebar.Sauron;

public class LinkedTickerMessage : SimpleTickerMessage {
    public readonly string Link;

    public LinkedTickerMessage(string text, string link) : base(text) {
        Link = link;
    }

    public override void OnClicked() {
        AdvertisingEvents.Instance.ActivateAdvertisingAction(this, Link);
    }
}
