/*
 * A queue entry with no visuals that dismisses itself once it is shown, either at once or after a
 * delay run on the Unity main thread. It holds its queue's slot for that time and then lets the
 * next message appear.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InvisibleActionMessage : IQueueableMessage
{
    private int idx;
    private float dismissDelay;

    public InvisibleActionMessage(float delay = 0f)
    {
        idx = AutoIncrement++;
        dismissDelay = delay;
    }

    /// <summary>
    /// Shared by all instances, so each message gets a distinct ID starting at "invisibleMessage1".
    /// MessageQueue.Remove finds entries by ID.
    /// </summary>
    static int AutoIncrement = 1;

    public void Show()
    {
        // A zero or negative delay dismisses inside Show itself. MessageQueue detects this as an
        // immediate dismissal.
        if (dismissDelay <= 0f)
        {
            DoDismiss();
        }
        else
        {
            Rebar.Util.ThreadingUtil.Instance.RunOnUnityMainThread(DoDismiss, dismissDelay);
        }
    }

    void DoDismiss()
    {
        Queue.MessageDismissed(this, DialogResult.Dismissed);
    }

    public void Hide()
    {

    }

    public string ID
    {
        get { return "invisibleMessage" + idx; }
    }

    public IQueueableMessageDisplayer Queue { get; set; }
}
