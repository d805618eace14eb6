/*
 * Tracks the pointer in Camera2D coordinates while the primary button is held, storing timestamped
 * positions in History. Subclasses read CheckFlicked and GetCurrentAngle to detect swipes over the
 * last FlickDuration seconds and override OnBeginInput and OnEndInput. On a press, the new
 * position is recorded and History is then cleared, so the press point becomes StartPosition and
 * PreviousPosition. History gets its first entry on the next held frame.
 */
using UnityEngine;

// Any state where the user's mouse position matters.
public class InputPhase : GenericPhase
{
	/// <summary>
	/// Entries are stamped with Time.unscaledTime, so swipes still register while timeScale is 0.
	/// </summary>
	private TimedList<Vector3> History = new TimedList<Vector3>(HistoryCount, -1, FlickDuration);
	
	protected Vector3 StartPosition { get; private set; }

	protected Vector3 PreviousPosition { get; private set; }
	
	protected Vector3 CurrentPosition { get; private set; }

	private const float FlickDuration = 0.2f; // How close do two positions need to be to be considered a flick
	private const int HistoryCount = 20;
	
	virtual protected bool InputBegan
	{
		// Press and hold are ignored while the design console shows, but InputEnded is not, so a
		// release always counts.
		get { return Input.GetMouseButtonDown(0) && !Rebar.Util.DesignConsole.DesignConsoleToggler.DesignConsoleDisplaying; }
	}
	
	virtual protected bool InputEnded
	{
		get { return Input.GetMouseButtonUp(0); }
	}
	
	virtual protected bool InputActive
	{
		get { return Input.GetMouseButton(0) && !Rebar.Util.DesignConsole.DesignConsoleToggler.DesignConsoleDisplaying; }
	}
	
	protected float GetCurrentAngle()
	{
		Vector3 currentPosition = CurrentPosition;
		
		if (History.Empty) {
			return 0.0f;
		}
		
		// Unsigned angle from the oldest recent point to the current one, negated for leftward
		// motion: (1,1) gives 45, (-1,1) gives -45, straight down gives 180.
		Vector3 oldestPosition = History.GetOldestElement(FlickDuration);
		Vector3 change = (currentPosition - oldestPosition);
		
		// Check for no movement
		if (change == Vector3.zero) {
			return 0.0f;
		}
		
		float angle = Vector2.Angle(Vector2.up, change);
		
		// Check for left-down movement
		if (oldestPosition.x > currentPosition.x) {
			angle = -angle;
		}
		
		return angle;
	}
	
	// Percentage of the way between minDistance and maxDistance that the mouse reached
	protected bool CheckFlicked(float minDistance, float maxDistance, out float percent)
	{
		percent = 0;
		
		// Only check during input
		if ((!InputActive && !InputEnded) || History.Empty) {
			return false;
		}
		
		Vector3 end = History.GetMostRecentElement();
		Vector3 start = History.GetOldestElement(FlickDuration);
		
		Vector2 change = (end - start);
		
		bool result = (Mathf.Abs(change.x) >= minDistance || Mathf.Abs(change.y) >= minDistance);
		
		if (!result) {
			return false;
		}
		
		if (float.IsInfinity(maxDistance)) {
			percent = 1;
		} else {
			percent = Mathf.Clamp01(change.magnitude / maxDistance);
		}
		
		return true;
	}
	
	protected void ResetStartPosition()
	{
		History.Clear();
		
		Vector3 position = CurrentPosition;
		StartPosition = position;
		PreviousPosition = position;
	}
	
	private void UpdateCurrentPosition()
	{
		Vector3 newPosition;
		
		// Viewport points run 0 to 1, while world points are in Camera2D units, so flick distances
		// mean different things depending on this override.
		if (UseViewportCoordinates) {
			newPosition = Camera2D.ScreenToViewportPoint(Input.mousePosition);
		} else {
			newPosition = Camera2D.ScreenToWorldPoint(Input.mousePosition);
		}
		
		// Depth is zeroed so the 2D distance and angle checks ignore it.
		newPosition.z = 0;
		
		PreviousPosition = CurrentPosition;
		CurrentPosition = newPosition;
		
		History.Add(newPosition, Time.unscaledTime);
	}

	protected override void Update()
	{
		base.Update();

		if(InputBegan)
		{
			UpdateCurrentPosition();
			ResetStartPosition();
			OnBeginInput();
		}
		else if(InputEnded)
		{
			OnEndInput();
		}
		else if(InputActive)
		{
			UpdateCurrentPosition();
		}
	}
	
	protected virtual void OnBeginInput()
	{
	}

	protected virtual void OnEndInput()
	{
	}

	protected virtual bool UseViewportCoordinates
	{
		get { return false; }
	}
	
	protected override void OnDisable()
	{
		base.OnDisable();
		
		// Only StartPosition is cleared; CurrentPosition and History stay until the next press.
		StartPosition = Vector3.zero;
	}
}
