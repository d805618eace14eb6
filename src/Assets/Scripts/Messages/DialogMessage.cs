using Rebar;
using System;

/// <summary>
/// An IQueueableMessage that displays a standard Dialog.
/// </summary>
public class DialogMessage : IQueueableMessage {

    public const string HideForeverKey = "hideForever";
    string message;
    string title;
    string yes;
    string no;
    string cancel;
    float firstDisplayDelay = 0;

    public DialogMessage(string message, string title = "", string yes = "Yes", string no = "No", string cancel = "Cancel", string messageID = null) {
        this.message = message;
        this.title = title;
        this.yes = yes;
        this.no = no;
        this.cancel = cancel;

        if (messageID == null) {
            ID = title + message;
        } else {
            ID = messageID;
        }
    }

    Dialog dialog;

    void IQueueableMessage.Show() {
        dialog = Dialog.ShowAlert(MessageQueue.DialogRoot, Message, Title, Yes, No, Cancel, DialogDismissed, firstDisplayDelay);
        firstDisplayDelay = 0;
    }
    void IQueueableMessage.Hide() {
        if (dialog != null) {
            var d = dialog;
            dialog = null;
            if (false == d.Dismissed) {
                d.Dismiss();
            }
        }
    }

    /// <summary>
    /// Gets the unique identifier for this IQueueableMessage. Used to remove this message from queues.
    /// The ID by default is title + message. You can change it in DialogMessage's constructor with
    /// messageID.
    /// </summary>
    public string ID { get; private set; }

    /// <summary>
    /// Gets the IQueueableMessageDisplayer that contains this IQueueableMessage.
    /// </summary>
    public IQueueableMessageDisplayer Queue { get; set; }

    /// <summary>
    /// Gets or sets the message text for the dialog. Can't be changed after the message has been queued.
    /// </summary>
    public string Message {
        get { return message; }
        set { ThrowIfQueued(); message = value; }
    }

    /// <summary>
    /// Gets or sets the title text for the dialog. Can't be changed after the message has been queued.
    /// </summary>
    public string Title {
        get { return title; }
        set { ThrowIfQueued(); title = value; }
    }

    /// <summary>
    /// Gets or sets the yes button text for the dialog. Can't be changed after the message has been queued.
    /// </summary>
    public string Yes {
        get { return yes; }
        set { ThrowIfQueued(); yes = value; }
    }

    /// <summary>
    /// Gets or sets the no button text for the dialog. Can't be changed after the message has been queued.
    /// </summary>
    public string No {
        get { return no; }
        set { ThrowIfQueued(); no = value; }
    }

    /// <summary>
    /// Gets or sets the cancel button text for the dialog. Can't be changed after the message has been queued.
    /// </summary>
    public string Cancel {
        get { return cancel; }
        set { ThrowIfQueued(); cancel = value; }
    }

    /// <summary>
    /// Gets or sets the delay before the message is first displayed. Can't be changed after the message has
    /// been queued.
    /// </summary>
    public float FirstDisplayDelay {
        get { return firstDisplayDelay; }
        set { ThrowIfQueued(); firstDisplayDelay = value; }
    }

    private void ThrowIfQueued() {
        if (Queue != null) { throw new InvalidOperationException("Message already queued"); }
    }

    private void DialogDismissed(Dialog closedDialog, DialogResult result)
    {
        if (dialog == closedDialog)
        {
            System.Collections.Generic.Dictionary<string, object> info = null;
            if (closedDialog.HideForever)
            {
                info = new System.Collections.Generic.Dictionary<string, object>();
                info.Add(HideForeverKey, true);
            }
            Queue.MessageDismissed(this, result, info);
            dialog = null;
        }
    }
}
