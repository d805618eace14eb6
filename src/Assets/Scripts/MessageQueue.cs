/*
 * Shows at most one message at a time across all queues, ordered by queue priority. Each queue
 * keeps its own list of messages. A queue joins the static activeMessageQueues list, sorted by
 * descending priority, when it gets its first message. GetNextMessage takes the head of the first
 * non-empty queue that is not disabled, and drops empty queues along the way.
 * UpdateDisplayedMessage hides the old message and shows the new one, but only while DialogRoot is
 * set. Messages report their end through MessageDismissed, which removes them and runs their
 * callback once. Public mutators re-run themselves on the Unity main thread.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rebar.Util;
using System;

public class MessageQueue : IQueueableMessageDisplayer
{
	/// <summary>
	/// UserInfo is whatever the message passed when it was dismissed; Clear passes null.
	/// </summary>
	public struct MessageResult
	{
		public readonly IQueueableMessage Message;
		public readonly DialogResult Result;
		public readonly Dictionary<string, object> UserInfo;

		public MessageResult(IQueueableMessage message, DialogResult result, Dictionary<string, object> userInfo)
		{
			Message = message;
			Result = result;
			UserInfo = userInfo;
		}
	}

	private class QueuedMessage
	{
		public readonly IQueueableMessage Message;
		/// <summary>
		/// Set before the callback runs. Remove and Clear both skip entries where it is already
		/// true, so each callback fires at most once.
		/// </summary>
		public bool CallbackDelivered;
		public readonly MessageCallback Callback;
		
		public QueuedMessage(IQueueableMessage message, MessageCallback callback)
		{
			Message = message;
			Callback = callback;
		}
	}

	public delegate void MessageCallback(MessageResult result);
	
	/// <summary>
	/// Higher numbers win. Queues at or below GameMessagePriority are cleared on game reload by
	/// default.
	/// </summary>
	public const int GameMessagePriority = 0;
	public const int SystemMessagePriority = 100;

	public int Priority { get; private set; }

	public static MessageQueue GameMessages = new MessageQueue(GameMessagePriority);
	public static MessageQueue SystemMessages = new MessageQueue(SystemMessagePriority);

	List<QueuedMessage> messages = new List<QueuedMessage>();

	/// <summary>
	/// Static because only one message is displayed across every queue. Its owning queue is reached
	/// through Message.Queue, which InsertMessage sets.
	/// </summary>
	private static QueuedMessage currentMessage = null;

	private static GameObject dialogRoot;
	public static GameObject DialogRoot
	{
		get { return dialogRoot; }
		// Swapping roots hides the current message from the old root and shows it on the new one.
		set
		{
			if (dialogRoot != value)
			{
				GameObject oldDialogRoot = dialogRoot;
				if (currentMessage != null && dialogRoot != null)
				{
					currentMessage.Message.Hide();
				}
				dialogRoot = value;
				if (dialogRoot != null && currentMessage != null)
				{
					QueuedMessage shownMessage = currentMessage;
					// Show can dismiss synchronously (for example an InvisibleActionMessage with
					// zero delay). That runs Remove and UpdateDisplayedMessage, which change
					// currentMessage, so the return also skips the Suspended and Started
					// notifications.
					currentMessage.Message.Show();
					if (currentMessage != shownMessage)
					{
						// The message was actually immediately dismissed
						return;
					}
					((MessageQueue)currentMessage.Message.Queue).Notify(DidDisplayMessageNotification, new Dictionary<string, object>()
					{
						{ MessageKey, currentMessage.Message }
					});
				}

				// Going from a root to none suspends the active queue, and going from none to a
				// root starts it. Replacing one root with another sends neither.
				if (currentMessage != null && value == null)
				{
					((MessageQueue)currentMessage.Message.Queue).Notify(SuspendedNotification);
				}
				else if (currentMessage != null && value != null && oldDialogRoot == null)
				{
					((MessageQueue)currentMessage.Message.Queue).Notify(StartedNotification);
				}
			}
		}
	}

	public static MessageQueue ActiveQueue
	{
		get { return currentMessage == null ? null : (MessageQueue)currentMessage.Message.Queue; }
	}

	public bool HasQueuedMessages { get { return messages.Count > 0; } }

	/// <summary>
	/// True only when this queue owns the current message and a root exists to display it.
	/// </summary>
	public bool ShowingMessage { get { return currentMessage != null && dialogRoot != null && currentMessage.Message.Queue == this; } }

	public bool ClearOnGameReload { get; set; }

	/// <summary>
	/// Tracks membership in activeMessageQueues. GetNextMessage clears it when it drops the emptied
	/// queue.
	/// </summary>
	private bool queued;

	private bool disabled;
	public bool Disabled
	{
		get { return disabled; }
		set
		{
			if (disabled != value)
			{
				disabled = value;
				// A disabled queue is skipped by GetNextMessage, so its shown message may be
				// hidden in favor of a lower-priority queue.
				UpdateDisplayedMessage();
			}
		}
	}

	public const string HasQueuedMessagesChangedNotification = "MessageQueueHasMessagesChanged";
	public const string StartedNotification = "MessageQueueStarted";
	public const string WillDisplayMessageNotification = "MessageQueueWillDisplayMessage";
	public const string DidDisplayMessageNotification = "MessageQueueDidDisplayMessage";
	public const string DidDismissMessageNotification = "MessageQueueDidDismissMessage";
	public const string SuspendedNotification = "MessageQueueSuspended";

	public const string MessageKey = "message";

	public MessageQueue(int queuePriority)
	{
		Priority = queuePriority;
		// For example, priority 0 is cleared on reload and priority 100 is kept.
		ClearOnGameReload = queuePriority <= GameMessagePriority;
	}

	public void QueueMessage(IQueueableMessage message, MessageCallback callback = null)
	{
		// Off the main thread the call is deferred, so the message is not yet in the list when
		// this returns.
		if (!ThreadingUtil.Instance.IsMainThread)
		{
			ThreadingUtil.Instance.RunOnUnityMainThread(() => QueueMessage(message, callback));
			return;
		}
		InsertMessage(messages.Count, message, callback);
	}

	/// <summary>
	/// The index is within this queue's list. Index 0 puts the message ahead of the one currently
	/// displayed, which the update then hides in its favor.
	/// </summary>
	public void InsertMessage(int index, IQueueableMessage message, MessageCallback callback = null)
	{
		if (!ThreadingUtil.Instance.IsMainThread)
		{
			ThreadingUtil.Instance.RunOnUnityMainThread(() => InsertMessage(index, message, callback));
			return;
		}
		message.Queue = this;
		messages.Insert(index, new QueuedMessage(message, callback));
		// For the first message since the queue was dropped, the change is announced and the queue
		// is added to the active list.
		if (!queued)
		{
			queued = true;
			Notify(HasQueuedMessagesChangedNotification);
			QueueMessageQueue(this);
		}
		UpdateDisplayedMessage();
	}

	public void Remove(IQueueableMessage message, DialogResult result = DialogResult.Dismissed, Dictionary<string, object> userInfo = null)
	{
		if (!ThreadingUtil.Instance.IsMainThread)
		{
			ThreadingUtil.Instance.RunOnUnityMainThread(() => Remove(message, result, userInfo));
			return;
		}
		// Matching is by ID, not by reference, so with duplicate IDs only the first entry goes. An
		// unknown ID returns without any callback.
		int index = messages.FindIndex(qMessage => qMessage.Message.ID == message.ID);
		if (index == -1)
		{
			return;
		}

		QueuedMessage removedMessage = messages[index];
		messages.RemoveAt(index);
		if (!removedMessage.CallbackDelivered)
		{
			removedMessage.CallbackDelivered = true;
			if (removedMessage.Callback != null)
			{
				removedMessage.Callback(new MessageResult(removedMessage.Message, result, userInfo));
			}
		}

		// If the removed entry was the displayed one, the update still calls Hide on it, even when
		// the message closed itself.
		UpdateDisplayedMessage();
	}

	/// <summary>
	/// Pending callbacks are collected and the list is emptied before they run with
	/// DialogResult.Destroyed, so callbacks see an empty queue. Clear does not refresh the display
	/// itself; ClearGameMessages does that afterwards.
	/// </summary>
	public void Clear()
	{
		if (messages.Count > 0)
		{
			List<QueuedMessage> clearedMessages = new List<QueuedMessage>();
			foreach (QueuedMessage message in messages)
			{
				if (!message.CallbackDelivered && message.Callback != null)
				{
					clearedMessages.Add(message);
				}
			}
			messages.Clear();
			foreach (QueuedMessage message in clearedMessages)
			{
				message.CallbackDelivered = true;
				message.Callback(new MessageResult(message.Message, DialogResult.Destroyed, null));
			}
			// Anything queued from inside a callback is discarded with an error and gets no
			// callback.
			if (messages.Count != 0)
			{
				Debug.LogError("Messages added while clearing the queue. These messages will not receive callbacks.");
				messages.Clear();
			}
		}
	}

	private void Notify(string notificationName, Dictionary<string, object> userInfo = null)
	{
		NotificationCenter.DefaultCenter.PostNotification(notificationName, this, userInfo);
	}

	/// <summary>
	/// Runs on the two save-manager notifications registered in the static constructor. Only queues
	/// that are currently active are cleared.
	/// </summary>
	private static void ClearGameMessages(Notification note)
	{
		foreach (MessageQueue messageQueue in activeMessageQueues)
		{
			if (messageQueue.ClearOnGameReload)
			{
				messageQueue.Clear();
			}
		}
		UpdateDisplayedMessage();
	}

	/// <summary>
	/// The queue is inserted before the first queue with strictly lower priority, so equal
	/// priorities keep their arrival order. For example, with active priorities [100, 0], a new
	/// queue of priority 0 goes to index 2 and one of priority 50 goes to index 1.
	/// </summary>
	private static void QueueMessageQueue(MessageQueue messageQueue)
	{
		int queueCount = activeMessageQueues.Count;
        int insertIndex = queueCount;
		int myPriority = messageQueue.Priority;
        for (int i = 0; i < queueCount; i++)
		{
            if (activeMessageQueues[i].Priority < myPriority)
			{
				insertIndex = i;
				break;
			}
		}
		activeMessageQueues.Insert(insertIndex, messageQueue);
		UpdateDisplayedMessage();
	}

    public void MessageDismissed(IQueueableMessage closedMessage, DialogResult result, Dictionary<string, object> userInfo = null)
	{
		Remove(closedMessage, result, userInfo);
	}

	/// <summary>
	/// Guards against re-entry. Calls made during an update (from Show, Hide or notification
	/// observers) only set needsAnotherUpdate, and the outer loop runs again.
	/// </summary>
	private static bool updating;
	private static bool needsAnotherUpdate;

	private static void UpdateDisplayedMessage()
	{
		needsAnotherUpdate = true;
		if (!updating)
		{
			updating = true;
			while (needsAnotherUpdate)
			{
				needsAnotherUpdate = false;
				QueuedMessage nextMessage = GetNextMessage();
				if (nextMessage != currentMessage)
				{
					MessageQueue oldQueue = currentMessage == null ? null : (MessageQueue)currentMessage.Message.Queue;
					MessageQueue newQueue;
					if (currentMessage != null)
					{
						currentMessage.Message.Hide();
						oldQueue.Notify(DidDismissMessageNotification, new Dictionary<string, object>()
						{
							{ MessageKey, currentMessage.Message }
						});
					}
					// Observers of the will-display notification may queue, remove or disable
					// messages. The choice is recomputed until it is stable, and the last message
					// announced is the one shown.
					QueuedMessage firstMessage = nextMessage;
					while (true)
					{
						nextMessage = firstMessage;
						newQueue = nextMessage == null ? null : (MessageQueue)nextMessage.Message.Queue;
						if (newQueue != null)
						{
							newQueue.Notify(WillDisplayMessageNotification, new Dictionary<string, object>()
							{
								{ MessageKey, nextMessage.Message }
							});
						}
						QueuedMessage testMessage = GetNextMessage();
						if (testMessage == nextMessage)
						{
							break;
						}
						firstMessage = testMessage;
					}
					currentMessage = nextMessage;
					// Suspended and Started are sent only when the owning queue changes and a root
					// exists.
					if (oldQueue != newQueue && dialogRoot != null)
					{
						if (oldQueue != null)
						{
							oldQueue.Notify(SuspendedNotification);
						}
						if (newQueue != null)
						{
							newQueue.Notify(StartedNotification);
						}
					}
					// Without a root, the message becomes current but is not shown; the DialogRoot
					// setter shows it later.
					if (nextMessage != null && dialogRoot != null)
					{
						nextMessage.Message.Show();
						((MessageQueue)nextMessage.Message.Queue).Notify(DidDisplayMessageNotification, new Dictionary<string, object>()
						{
							{ MessageKey, nextMessage.Message }
						});
					}
				}
			}
			updating = false;
		}
	}

	/// <summary>
	/// Walks the active queues in priority order. Empty queues are removed without advancing i,
	/// because the list shifts down. Disabled queues that still have messages are kept but skipped.
	/// </summary>
	private static QueuedMessage GetNextMessage()
	{
		int i = 0;
		while (activeMessageQueues.Count > i)
		{
			MessageQueue queue = activeMessageQueues[i];
			if (queue.messages.Count == 0)
			{
				// This queue is empty. Remove it.
				MessageQueue deactivatedQueue = queue;
				activeMessageQueues.RemoveAt(i);
				deactivatedQueue.queued = false;
				// Deferred through RunLater, and the emptiness is checked again so that a queue
				// refilled in the meantime does not announce a change.
				ThreadingUtil.Instance.RunLater(() =>
				{
					if (deactivatedQueue.messages.Count == 0)
					{
						deactivatedQueue.Notify(HasQueuedMessagesChangedNotification);
					}
				});
			}
			else
			{
				if (queue.Disabled)
				{
					i++;
					continue;
				}

				break;
			}
		}
		if (activeMessageQueues.Count > i)
		{
			return activeMessageQueues[i].messages[0];
		}
		return null;
	}

	private static List<MessageQueue> activeMessageQueues = new List<MessageQueue>();

	/// <summary>
	/// Registers ClearGameMessages once, before MessageQueue is first used.
	/// </summary>
	static MessageQueue()
	{
		NotificationCenter.DefaultCenter.AddObserver(ClearGameMessages, "SaveManagerDataWillReload");
		NotificationCenter.DefaultCenter.AddObserver(ClearGameMessages, "SaveManagerConflictSceneWillDisplay");
	}
}
