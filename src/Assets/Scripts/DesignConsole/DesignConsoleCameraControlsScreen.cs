/*
 * Builds sliders for live tuning of camera constants on the GameplayConfigurationConstants
 * singleton, grouped by phase: on cast, jigging, surface lure jigging, fighting and caught. Each
 * slider gets a lambda that hands a ref to one field to the control's callback, so the control
 * reads and writes that field in place instead of holding a copy.
 */
using Rebar.Util.DesignConsole;

public class DesignConsoleCameraControlsScreen : DesignConsoleScreen
{
	public DesignConsoleCameraControlsScreen() : base("Camera Controls")
	{
		// Section headings are plain text controls carrying bold rich-text tags. They edit
		// nothing, but they are what tells apart repeated labels such as Distance, FOV and Zoom
		// Speed.
		AddText("<b>On cast</b>", false);
		// Each lambda reads Consts again on every call, so the slider always edits whichever
		// instance GameplayConfigurationConstants.Instance currently returns.
		AddSlider("Time Scale When Slowed", 0.01f, 1f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraOnCastTimeScaleWhenSlowed));
		AddSlider("Start Distance", 0.1f, 10f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraOnCastStartDistance));
		AddSlider("Start To Mid Speed", 1f, 20f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraOnCastStartToMidSpeed));
		AddSlider("Mid Distance", 0.1f, 10f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraOnCastMidDistance));
		AddSlider("Mid To End Speed", 1f, 20f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraOnCastMidToEndSpeed));
		AddSlider("End Distance", 0.1f, 10f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraOnCastEndDistance));

		AddText("<b>Jigging</b>", false);
		AddSlider("Distance", 0.1f, 10f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraJiggingDistance));
		AddSlider("FOV", 1f, 90f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraJiggingZoomFOV));
		AddSlider("Zoom Speed", 1f, 100f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraJiggingZoomSpeed));
		AddSlider("Follow Smooth Time", 0f, 3f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraJiggingFollowSmoothTime));
		AddSlider("Horizontal Angle", 0f, 360f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraJiggingHorizontalAngle));
		AddSlider("Vertical Angle", -1f, 1f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraJiggingVerticalAngle));

		// Surface jigging repeats the jigging set without Horizontal Angle, and adds Depth Cutoff
		// with a range of -3 to 0.
		AddText("<b>Surface Lure Jigging</b>", false);
		AddSlider("Depth Cutoff", -3f, 0f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraJiggingSurfaceDepth));
		AddSlider("Distance", 0.1f, 10f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraJiggingSurfaceDistance));
		AddSlider("FOV", 1f, 90f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraJiggingSurfaceZoomFOV));
		AddSlider("Zoom Speed", 1f, 100f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraJiggingSurfaceZoomSpeed));
		AddSlider("Follow Smooth Time", 0f, 3f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraJiggingSurfaceFollowSmoothTime));
		AddSlider("Vertical Angle", -1f, 1f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraJiggingSurfaceVerticalAngle));

		AddText("<b>Fighting</b>", false);
		// Fighting has its own FOV, zoom speed and smoothing values, separate from the jigging
		// ones, so tuning one phase leaves the others unchanged.
		AddSlider("FOV", 1f, 90f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraFightingZoomFOV));
		AddSlider("Zoom Speed", 1f, 100f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraFightingZoomSpeed));
		AddSlider("Distance to Fish", 0.5f, 5f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraFightingDistance));
		AddSlider("Distance While Big Jumping", 0.5f, 5f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraFightingDistanceBigJump));
		AddSlider("Distance While Little Jumping", 0.5f, 5f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraFightingDistanceLittleJump));
		// Follow and rotation smoothing in this section top out at 1.5, half the 3 allowed for the
		// jigging follow smooth times.
		AddSlider("Follow Smooth Time", 0f, 1.5f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraFightingPositionSmoothTime));
		AddSlider("Screen Edge Percent", 0f, 0.5f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraFightingScreenPercentEdge));
		AddSlider("Screen Edge Extra on Bottom", 0f, 0.5f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraFightingScreenPercentAddedFromBottom));
		AddSlider("Rotation Smooth Time", 0f, 1.5f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraFightingRotationSmoothTime));

		AddText("<b>Caught</b>", false);
		// Caught exposes only a vertical angle, on the same -1 to 1 range as the other vertical
		// angles.
		AddSlider("Vertical Angle", -1f, 1f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => callback(ref Consts.CameraCaughtVerticalAngle));
	}

	/// <summary>
	/// This is a property rather than a cached field, so every access returns the current singleton
	/// instance.
	/// </summary>
	private GameplayConfigurationConstants Consts
	{
		get { return GameplayConfigurationConstants.Instance; }
	}
}
