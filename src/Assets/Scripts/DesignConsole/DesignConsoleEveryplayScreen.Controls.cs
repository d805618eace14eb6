/*
 * Rebuilds the Everyplay debug screen from scratch with two status lines and buttons to toggle
 * always-on recording and replay the last recording.
 */
using Rebar.Util.DesignConsole;

public partial class DesignConsoleEveryplayScreen
{
	private void SetupControls()
	{
		RemoveAllControls();
		AddText(() => "Supported: " + Everyplay.IsSupported() + ", recording supported: " + Everyplay.IsRecordingSupported());
		AddText(() => "Recording: " + Everyplay.IsRecording());
		// The label is picked from the setting when the controls are built.
		AddButton(GameplayConfigurationConstants.Instance.AlwaysOnRecording ? "Turn Off Always-On Recording" : "Turn On Always-On Recording", ToggleAlwaysOn);
		AddButton("Play Last Recording", PlayLastRecording);
	}
}
