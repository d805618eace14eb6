/*
 * Holds tunable gameplay values as one serializable shared object: tournament outing length, debug
 * and visual-effect toggles, camera settings for casting, jigging, catching and fighting, fish
 * jump slow-motion, lure radii, daily catch count and QTE duration. The Instance getter creates
 * the object lazily by reading a save slot number from PlayerPrefs and handing it to the constants
 * manager. ResetToDefaults and LoadFromInstance also replace the shared static instance, so any
 * later read of Instance returns the object they produced.
 */
using System;
using Rebar.Util;

[Serializable]
public class GameplayConfigurationConstants : DefaultGameplayConfigurationConstants
{
	public float DefaultTournamentOutingLength = 600.0f;

	public bool HideFishing3DUI;
	public bool HideFishWeight;
	public bool AlwaysOnRecording;

	public bool ShowVignette;
	public bool ShowBlur;
	public bool ShowDOF;
	public bool ShowTwirlAndVortex;
	public bool ShowBetaLakesInNonBeta;

	public bool UseTestTeamPlayServer;

	public float CameraOnCastTimeScaleWhenSlowed = 0.27f;
	public float CameraOnCastStartDistance = 3.75f;
	public float CameraOnCastStartToMidSpeed = 8.75f;
	public float CameraOnCastMidDistance = 1.5f;
	public float CameraOnCastMidToEndSpeed = 5.45f;
	public float CameraOnCastEndDistance = 3.37f;

	public float CameraJiggingDistance = 1.0f;
	public float CameraJiggingZoomFOV = 65f;
	public float CameraJiggingZoomSpeed = 23.9f;
	public float CameraJiggingFollowSmoothTime = 0.55f;
	public float CameraJiggingHorizontalAngle = 175.0f;
	public float CameraJiggingVerticalAngle = 0.4f;
	public float CameraJiggingSurfaceDepth = -2;
	public float CameraJiggingSurfaceDistance = 1.35f;
	public float CameraJiggingSurfaceZoomFOV = 65f;
	public float CameraJiggingSurfaceZoomSpeed = 23.9f;
	public float CameraJiggingSurfaceFollowSmoothTime = 0.25f;
	public float CameraJiggingSurfaceVerticalAngle = -0.15f;

	public float CameraCaughtVerticalAngle = 0.4f;


	public float CameraFightingDistance = 2.3f;
	public float CameraFightingDistanceBigJump = 3.5f;
	public float CameraFightingDistanceLittleJump = 1.5f;
	public float CameraFightingScreenPercentEdge = 0.35f;
	public float CameraFightingScreenPercentAddedFromBottom = 0.24f;
	public float CameraFightingPositionSmoothTime = 0.25f;
	public float CameraFightingRotationSmoothTime = 0.2f;
	public float CameraFightingZoomFOV = 65f;
	public float CameraFightingZoomSpeed = 23.9f;

	public float FishBigJumpDuration = 0.75f;
	public float FishBigJumpTimeScale = 0.5f;
	public float FishLittleJumpDuration = 0.2f;
	public float FishLittleJumpTimeScale = 0.2f;

	public float LureBaseAttractionRadius = 4f;
	public float LureStrikeRadius = .85f;

	public int DailyCatchFishCount = 3;

	public float DefaultQTEDuration = 1.5f;

	/// <summary>
	/// Shared backing field; it stays null until Initialize, ResetToDefaults or LoadFromInstance
	/// assigns it.
	/// </summary>
	private static GameplayConfigurationConstants instance;

	public static GameplayConfigurationConstants Instance
	{
		get
		{
			// Initialization happens on first access; if Initialize leaves the field null, the
			// next access calls it again.
			if (instance == null)
			{
				Initialize();
			}
			return instance;
		}
	}

	public static void Initialize()
	{
		// Falls back to -1 when the key was never stored; the value is passed to the manager
		// unchanged.
		int saveSlot = UnityEngine.PlayerPrefs.GetInt("GameplayConfigurationConstantsSaveSlot", -1);
		instance = GameplayConfigurationConstantsManager.Initialize<GameplayConfigurationConstants>(saveSlot);
	}

	public override GameplayConfigurationConstantsManager.IConstants ResetToDefaults()
	{
		// The new object takes the field initializer values as defaults, and it also becomes the
		// shared instance.
		return instance = new GameplayConfigurationConstants();
	}

	public override GameplayConfigurationConstantsManager.IConstants LoadFromInstance(GameplayConfigurationConstantsManager.IConstants value)
	{
		// A null value or one of another IConstants type yields fresh defaults rather than a
		// failed cast.
		GameplayConfigurationConstants gameplayConsts = value as GameplayConfigurationConstants ?? new GameplayConfigurationConstants();
		instance = gameplayConsts;
		return gameplayConsts;
	}

}
