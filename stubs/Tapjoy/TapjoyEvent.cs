// Stand-in for the Tapjoy Unity plugin's events (placements): sent, the content is available; shown, it appears, its video completes and it disappears.
public class TapjoyEvent {
	private readonly ITapjoyEvent callback;

	public TapjoyEvent(string eventName, ITapjoyEvent callback) {
		this.callback = callback;
	}

	public void EnableAutoPresent(bool autoPresent) {
	}

	public void EnablePreload(bool preload) {
	}

	public void Send() {
		callback.SendEventSucceeded(this, true);
	}

	public void Show() {
		callback.ContentDidAppear(this);
		TapjoyPlugin.VideoAdCompleted();
		callback.ContentDidDisappear(this);
	}
}

public class TapjoyEventRequest {
}
