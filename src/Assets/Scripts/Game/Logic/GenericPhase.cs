/*
 * Shared base for the fishing phase components, each of which sits beside a GamePhaseController on
 * one GameObject. Phases reach the lake, cameras and sound managers through that controller and
 * ask it to switch phases. While a phase counts down and no message queue is showing, every frame
 * adds to the game's elapsed time. StopTime and ResumeTime work as a pair per instance: the scale
 * saved by one call is restored by the other.
 */
using UnityEngine;
using System;

// Base class for all states the fishing process can be in.
public class GenericPhase : MonoBehaviour
{
	private FishingSoundManager fishingSounds;
	private ReelSoundManager reelingSounds;
	
	/// <summary>
	/// Set only through LureCreated, which subclasses override to reset their own per-lure state.
	/// </summary>
	public LureBehavior Lure { get; protected set; }
	
	/// <summary>
	/// Looks up the GamePhaseController on every access, so this component must share its
	/// GameObject.
	/// </summary>
	public LakeController Lake
	{
		get { return GetComponent<GamePhaseController>().LakeController; }
	}
	
	// Editor fields
	public CameraController CameraController;
	
	public Camera Camera2D
	{
		get { return Lake.Camera2D; }
	}
	
	public Camera Camera3D
	{
		get { return Lake.Camera3D; }
	}
	
	virtual protected void LureCreated(LureBehavior lure)
	{
		Lure = lure;
	}
	
	virtual protected void Update()
	{
		// Uses scaled deltaTime, so a timeScale of 0 also stops the clock.
		if (Countdown && MessageQueue.ActiveQueue == null) {
			Lake.Game.TimeElapsed += Time.deltaTime;
		}
	}
	
	virtual protected bool Countdown
	{
		get { return true; }
	}
	
	virtual protected void ShowMessage(string str, Vector3 position, float speed = 1, float fontSizePercent = 1)
	{
		GameObject pop = GetComponent<GamePhaseController>().ShowMessage(str, position);
		
		pop.GetComponentInChildren<Animator>().speed = speed;
		TextMesh textMesh = pop.GetComponentInChildren<TextMesh>();
		// Scales and truncates the size, e.g. 40 at 0.75 gives 30.
		textMesh.fontSize = (int)(textMesh.fontSize * fontSizePercent);
	}
	
	virtual protected void OnEnable()
	{
		if (CameraController) {
			CameraController.enabled = true;
		}
		
		// The pause button needs both game permission and a counting phase.
		Lake.Status.PauseButtonVisible = Lake.Game.CanPause && Countdown;
		Lake.Status.TimerVisible = Countdown;
	}
	
	virtual protected void OnDisable()
	{
		if (CameraController) {
			CameraController.enabled = false;
		}
	}
	
	// Convenience wrappers
	protected T SwitchToPhase<T>() where T : GenericPhase
	{
		return GetComponent<GamePhaseController>().SwitchToPhase<T>();
	}
	
	protected void SwitchToPhase(Type t)
	{
		GetComponent<GamePhaseController>().SwitchToPhase(t);
	}
	
	private float OldTimeScale;
	
	//Function to pause the current phase.
	public void StopTime() {
		// Only a positive scale is saved, so a second StopTime while stopped does not overwrite
		// the saved value with 0.
		if(Time.timeScale > 0)
		{
			OldTimeScale = Time.timeScale;
			Time.timeScale = 0;
		}
	}
	
	public void ResumeTime() {
		// Does nothing unless StopTime saved a scale, and clears it afterwards, so repeated calls
		// are harmless.
		if(OldTimeScale > 0)
		{
			Time.timeScale = OldTimeScale;
			OldTimeScale = 0;
		}
	}
	
	public FishingSoundManager FishingSounds
	{
		get
		{
			// Unity's bool check also treats a destroyed component as missing and fetches it
			// again.
			if (!fishingSounds)
			{
				fishingSounds = GetComponent<FishingSoundManager>();
			}
			
			return fishingSounds;
		}
	}

	public ReelSoundManager ReelingSounds
	{
		get
		{
			if (!reelingSounds)
			{
				reelingSounds = GetComponent<ReelSoundManager>();
			}
			
			return reelingSounds;
		}
	}

	public virtual MusicSituation MusicSituation
	{
		get { return MusicSituation.Fishing; }
	}
}
