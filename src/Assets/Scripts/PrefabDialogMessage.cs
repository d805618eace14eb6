/*
 * Shows a Dialog built from a prefab loaded by name. Show loads the prefab, instantiates it under
 * MessageQueue.DialogRoot, runs the optional configure callback and hooks the Dialog's callback,
 * so that closing the dialog reports to the owning queue. Loading can finish after Hide has been
 * called, so hiddenCount counts hides that arrived while no dialog existed, and the freshly loaded
 * dialog is closed at once for each one.
 */
using UnityEngine;
using System.Collections;
using Rebar.Util;
using System;

public class PrefabDialogMessage : IQueueableMessage
{
    private string PrefabName;
    private Action<GameObject> ConfigureCallback;

    public PrefabDialogMessage(string prefabName, Action<GameObject> configureCallback = null)
    {
        PrefabName = prefabName;
        ConfigureCallback = configureCallback;
    }

    void IQueueableMessage.Show()
    {
        PrefabLoader.Load(PrefabName, (GameObject prefab) =>
        {
            GameObject obj = GameObject.Instantiate(prefab) as GameObject;
            // DialogRoot is read when loading completes, not when Show was called.
            obj.transform.SetParent(MessageQueue.DialogRoot.transform, false);
            if (ConfigureCallback != null)
            {
                ConfigureCallback(obj);
            }
            // The prefab's root must carry a Dialog component.
            loadedDialog = obj.GetComponent<Dialog>();
            loadedDialog.Callback = DismissedCallback;
            if (hiddenCount > 0)
            {
                hiddenCount--;
                ((IQueueableMessage)this).Hide();
            }
        });
    }

    private Dialog loadedDialog = null;
    private int hiddenCount = 0;

    void IQueueableMessage.Hide()
    {
        if (loadedDialog != null)
        {
            // The callback is cleared before Dismiss, so a hide started by the queue is not
            // reported back as a user dismissal.
            loadedDialog.Callback = null;
            loadedDialog.Dismiss();
            loadedDialog = null;
        }
        else
        {
            hiddenCount++;
        }
    }

    string IQueueableMessage.ID
    {
        // Two messages for the same prefab share this ID, and MessageQueue.Remove matches the
        // first.
        get { return PrefabName; }
    }

    public IQueueableMessageDisplayer Queue { get; set; }

    private void DismissedCallback(Dialog dialog, DialogResult result)
    {
        loadedDialog.Callback = null;
        loadedDialog = null;
        Queue.MessageDismissed(this, result);
    }
}
