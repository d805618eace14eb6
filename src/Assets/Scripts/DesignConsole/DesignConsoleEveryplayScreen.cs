/*
 * Shows a log of Everyplay recording and upload events, newest first. It subscribes to Everyplay's
 * static events while the screen is pushed or shown and unsubscribes when it is hidden. Messages
 * accumulate in a list that each GUI pass renders in reverse. When always-on recording is
 * configured, closing the Everyplay view restarts recording if none is running.
 */
using System;
using System.Collections.Generic;
using Rebar.Util.DesignConsole;

public partial class DesignConsoleEveryplayScreen : DesignConsoleScreen
{
	private float lastMessageTime;
	private List<string> Messages = new List<string>();

	public DesignConsoleEveryplayScreen() : base("Everyplay")
	{
		SetupControls();
	}

	private void ToggleAlwaysOn()
	{
		RecordingController.SetOnAlwaysOnRecording(!GameplayConfigurationConstants.Instance.AlwaysOnRecording);
		// SetupControls runs again after the flag flips, so the controls are built against the new
		// setting.
		SetupControls();
	}

	private void PlayLastRecording()
	{
		if (Everyplay.IsRecording())
		{
			Everyplay.StopRecording();
		}
		Everyplay.PlayLastRecording();
	}

	private void RegisterCallbacks()
	{
		// Unsubscribing first keeps handlers from being added twice when both OnPush and OnShow
		// run; removing a handler that was never added does nothing for C# events.
		UnregisterCallbacks();
		Everyplay.ReadyForRecording += ShowReady;
		Everyplay.RecordingStarted += ShowRecordingStarted;
		Everyplay.RecordingStopped += ShowRecordingStopped;
		Everyplay.UploadDidComplete += ShowUploadComplete;
		Everyplay.UploadDidProgress += ShowUploadProgress;
		Everyplay.UploadDidStart += ShowUploadStart;
		Everyplay.WasClosed += ShowWasClosed;
	}

	private void ShowWasClosed()
	{
		if (GameplayConfigurationConstants.Instance.AlwaysOnRecording && !Everyplay.IsRecording())
		{
			Everyplay.StartRecording();
		}
		Messages.Add("Was Closed");
	}

	private void ShowUploadStart(int videoId)
	{
		Messages.Add("Upload Started: " + videoId);
	}

	private void ShowUploadProgress(int videoId, float progress)
	{
		string message = "Upload Progress: " + videoId + "; " + progress;
		// Consecutive progress events overwrite the last entry instead of adding new ones. For
		// example, progress 0.2 then 0.5 for video 7 leaves a single line ending in 0.5.
		if (Messages.Count > 0)
		{
			string lastMessage = Messages[Messages.Count - 1];
			if (lastMessage.StartsWith("Upload Progress:"))
			{
				Messages[Messages.Count - 1] = message;
				return;
			}
		}
		Messages.Add(message);
	}

	private void ShowUploadComplete(int videoId)
	{
		Messages.Add("Upload Complete: " + videoId);
	}

	private void ShowRecordingStopped()
	{
		Messages.Add("Recording Stopped");
	}

	private void ShowReady(bool enabled)
	{
		Messages.Add("Ready For Recording: " + enabled);
	}

	private void ShowRecordingStarted()
	{
		Messages.Add("Recording Started");
	}

	private void UnregisterCallbacks()
	{
		Everyplay.ReadyForRecording -= ShowReady;
		Everyplay.RecordingStarted -= ShowRecordingStarted;
		Everyplay.RecordingStopped -= ShowRecordingStopped;
		Everyplay.UploadDidComplete -= ShowUploadComplete;
		Everyplay.UploadDidProgress -= ShowUploadProgress;
		Everyplay.UploadDidStart -= ShowUploadStart;
		Everyplay.WasClosed -= ShowWasClosed;
	}

	public override void OnPush()
	{
		RegisterCallbacks();
	}

	public override void OnShow()
	{
		RegisterCallbacks();
	}

	public override void OnHide()
	{
		UnregisterCallbacks();
	}

	public override void OnGUI(DesignConsoleDisplayer displayer)
	{
		base.OnGUI(displayer);
		// Iterating backwards draws the newest message at the top.
		for (int i = Messages.Count - 1; i >= 0; i--)
		{
			string message = Messages[i];
			DesignConsoleTextControl.DisplayOnce(message, false);
		}
	}

	private Action MakeCallback(string message)
	{
		return () => Messages.Add(message);
	}
}
