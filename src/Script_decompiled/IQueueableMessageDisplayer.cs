/*
 * Lets a message report its dismissal result and optional extra data back.
 */
using System.Collections.Generic;

public interface IQueueableMessageDisplayer
{
	void MessageDismissed(IQueueableMessage closedMessage, DialogResult result, Dictionary<string, object> userInfo = null);
}
