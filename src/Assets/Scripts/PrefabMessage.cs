/*
 * Wraps a message defined by a prefab. Show loads and instantiates the prefab under DialogRoot,
 * finds a component implementing IQueueableMessage on it, and forwards Show and Hide to that
 * component. The wrapper is also the inner message's displayer, so the inner dismissal comes back
 * here and is passed to the outer queue with the wrapper as the message. The instance is kept
 * between Show calls, and hiddenCount absorbs hides that arrive before loading finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rebar.Util;
using System;

public class PrefabMessage : IQueueableMessage, IQueueableMessageDisplayer
{
	private string PrefabName;
	private System.Action<GameObject> ConfigureCallback;
	private string DialogID;

	public PrefabMessage(string prefabName, Action<GameObject> configureCallback)
	{
		PrefabName = prefabName;
		// Without an explicit ID, the prefab name serves as the ID.
		DialogID = prefabName;
		ConfigureCallback = configureCallback;
	}

	public PrefabMessage(string prefabName, string dialogID, Action<GameObject> configureCallback)
	{
		PrefabName = prefabName;
		DialogID = dialogID;
		ConfigureCallback = configureCallback;
	}

	void IQueueableMessage.Show()
	{
		// Reuses the loaded instance, for example when a DialogRoot swap hides the message and
		// shows it again.
		if (loadedMessage == null)
		{
			PrefabLoader.Load(PrefabName, (GameObject prefab) =>
			{
				GameObject messageObj = null;
				if (prefab != null)
				{
					messageObj = GameObject.Instantiate(prefab) as GameObject;
					loadedMessage = messageObj.GetComponent(typeof(IQueueableMessage)) as IQueueableMessage;
				}
				// With a null prefab or no implementing component, a warning is logged and no
				// dismissal is ever reported.
				if (loadedMessage == null)
				{
					Debug.LogWarning("No component on the loaded gameObject implements IQueueableMessage");
					return;
				}
				messageObj.transform.SetParent(MessageQueue.DialogRoot.transform, false);
				
				if (ConfigureCallback != null)
				{
					ConfigureCallback(messageObj);
				}
				loadedMessage.Queue = this;
				// A pending Hide is consumed here, so the inner message stays loaded but is hidden
				// instead of shown.
				if (hiddenCount > 0)
				{
					hiddenCount--;
					((IQueueableMessage)this).Hide();
				}
				else
				{
					loadedMessage.Show();
				}
			});
		}
		else
		{
			loadedMessage.Show();
		}
	}

	private IQueueableMessage loadedMessage = null;
	private int hiddenCount = 0;
	
	void IQueueableMessage.Hide()
	{
		if (loadedMessage != null)
		{
			loadedMessage.Hide();
		}
		else
		{
			hiddenCount++;
		}
	}
	
	string IQueueableMessage.ID
	{
		get { return DialogID; }
	}

	IQueueableMessageDisplayer IQueueableMessage.Queue { get; set; }
	
	/// <summary>
	/// Dismissals from anything other than the current inner message are ignored. Clearing
	/// loadedMessage makes the next Show load a fresh instance.
	/// </summary>
	void IQueueableMessageDisplayer.MessageDismissed(IQueueableMessage closedMessage, DialogResult result, Dictionary<string, object> userInfo)
	{
		if (closedMessage == loadedMessage)
		{
			loadedMessage = null;
			((IQueueableMessage)this).Queue.MessageDismissed(this, result, userInfo);
		}
	}

	public IQueueableMessage LoadedMessage
	{
		get { return loadedMessage; }
	}
}
