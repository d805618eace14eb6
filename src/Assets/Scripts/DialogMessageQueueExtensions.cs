/*
 * Wraps MessageQueue.QueueMessage so that a DialogMessage is built from a text, a title and button
 * labels. QueueYesNoCancel passes three labels, QueueMessage passes null for the third, and
 * QueueAlert passes null for the second and third.
 */
using UnityEngine;

public static class DialogMessageQueueExtensions
{
	public static void QueueYesNoCancel(this MessageQueue queue, string message, string title = "", MessageQueue.MessageCallback callback = null, string yes = "Yes", string no = "No", string cancel = "Cancel", string messageID = null)
	{
		queue.QueueMessage(new DialogMessage(message, title, yes, no, cancel, messageID), callback);
	}
	
	/// <summary>
	/// Because the first argument is a string and not an IQueueableMessage, calls with a string
	/// bind to this extension rather than to the instance method.
	/// </summary>
	public static void QueueMessage(this MessageQueue queue, string message, string title = "", MessageQueue.MessageCallback callback = null, string yes = "Yes", string no = "No", string messageID = null)
	{
		queue.QueueMessage(new DialogMessage(message, title, yes, no, null, messageID), callback);
	}
	
	public static void QueueAlert(this MessageQueue queue, string message, string title = "", MessageQueue.MessageCallback callback = null, string ok = "OK", string messageID = null)
	{
		queue.QueueMessage(new DialogMessage(message, title, ok, null, null, messageID), callback);
	}
}
