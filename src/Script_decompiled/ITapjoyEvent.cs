/// <summary>
/// Callbacks for one event: send success with content availability or failure with an error,
/// content ready with a status code, content shown or hidden, and an action request.
/// </summary>
public interface ITapjoyEvent
{
	void SendEventSucceeded(TapjoyEvent tapjoyEvent, bool contentIsAvailable);

	void SendEventFailed(TapjoyEvent tapjoyEvent, string error);

	void ContentIsReady(TapjoyEvent tapjoyEvent, int status);

	void ContentDidAppear(TapjoyEvent tapjoyEvent);

	void ContentDidDisappear(TapjoyEvent tapjoyEvent);

	void DidRequestAction(TapjoyEvent tapjoyEvent, TapjoyEventRequest tapjoyEventRequest);
}
