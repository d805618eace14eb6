/*
 * Binds a ticker message to the Text on the same GameObject and forwards pointer clicks on that
 * label to the message's OnClicked.
 */
using Rebar.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TickerMessageDisplayer : MonoBehaviour, IPointerClickHandler
{
    private ITickerMessage message;
    public ITickerMessage Message
    {
        get { return message; }
        set
        {
            message = value;
            // Assigning null leaves the current text untouched, so the Ticker can write a
            // separator itself.
            if (message != null)
            {
                GetComponent<Text>().text = message.Text;
            }
        }
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData data)
    {
        if (Message != null)
        {
            Message.OnClicked();
        }
    }
}
