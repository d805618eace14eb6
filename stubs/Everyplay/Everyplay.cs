// Stand-in for the Everyplay gameplay-recording SDK: recording is supported and its state and metadata are held; nothing is recorded or played.
public static class Everyplay {
	public delegate void WasClosedDelegate();
	public delegate void ReadyForRecordingDelegate(bool enabled);
	public delegate void RecordingStartedDelegate();
	public delegate void RecordingStoppedDelegate();
	public delegate void UploadDidStartDelegate(int videoId);
	public delegate void UploadDidProgressDelegate(int videoId, float progress);
	public delegate void UploadDidCompleteDelegate(int videoId);

	public static event WasClosedDelegate WasClosed;
	public static event ReadyForRecordingDelegate ReadyForRecording;
	public static event RecordingStartedDelegate RecordingStarted;
	public static event RecordingStoppedDelegate RecordingStopped;
	public static event UploadDidStartDelegate UploadDidStart;
	public static event UploadDidProgressDelegate UploadDidProgress;
	public static event UploadDidCompleteDelegate UploadDidComplete;

	public static readonly System.Collections.Generic.Dictionary<string, object> Metadata = new System.Collections.Generic.Dictionary<string, object>();

	private static bool recording;
	private static bool paused;

	/// <summary>
	/// Fixed true in this stub. The Everyplay SDK reports whether the device supports it.
	/// </summary>
	public static bool IsSupported() {
		return true;
	}

	public static bool IsRecordingSupported() {
		return true;
	}

	public static bool IsRecording() {
		return recording;
	}

	public static bool IsPaused() {
		return paused;
	}

	public static void SetMaxRecordingMinutesLength(int minutes) {
	}

	public static void SetMetadata(string key, object value) {
		Metadata[key] = value;
	}

	public static void StartRecording() {
		recording = true;
		paused = false;
		if (RecordingStarted != null) {
			RecordingStarted();
		}
	}

	public static void StopRecording() {
		recording = false;
		paused = false;
		if (RecordingStopped != null) {
			RecordingStopped();
		}
	}

	public static void PauseRecording() {
		if (recording) {
			paused = true;
		}
	}

	public static void ResumeRecording() {
		paused = false;
	}

	/// <summary>
	/// Raises WasClosed at once, with nothing played. Everyplay opens its player and raises the
	/// event when that player closes.
	/// </summary>
	public static void PlayLastRecording() {
		if (WasClosed != null) {
			WasClosed();
		}
	}
}
