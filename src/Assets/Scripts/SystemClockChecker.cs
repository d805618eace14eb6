/*
 * Warns about a bad system clock at initialization and on each resume. The static queuedMessage
 * ensures at most one warning is waiting. It is cleared when that dialog is answered, and removed
 * from the queue if a later check finds the clock correct.
 */
using UnityEngine;
using Rebar.Util;
using Rebar.Saving;

public class SystemClockChecker : MonoBehaviour
{
    static DialogMessage queuedMessage;

    void DoInitialization()
    {
        Aragog.Instance.OnResume += CheckClockNow;
        CheckClockNow();
    }

    static void CheckClockNow()
    {
        if (CognitoUnitySaveBacking.IsSystemClockDefinitelySetIncorrectly)
        {
            if (queuedMessage == null)
            {
                var myMessage = queuedMessage = new DialogMessage("The date/time settings are wrong. This may prevent your game from being saved.", string.Empty, "OK");
                // The callback clears the field only if it still holds this message, so an older
                // dialog cannot clear a newer one.
                MessageQueue.SystemMessages.QueueMessage(queuedMessage, (MessageQueue.MessageResult result) => {
                    if (queuedMessage == myMessage)
                    {
                        queuedMessage = null;
                    }
                }
                );
            }
        }
        else
        {
            if (queuedMessage != null)
            {
                MessageQueue.SystemMessages.Remove(queuedMessage, DialogResult.Dismissed, null);
            }
        }
    }
}
