/*
 * Switches between phase components that sit on the same GameObject and routes pause and escape
 * input to them. SwitchToPhase disables the enabled phases, keeps the last phase it disabled as
 * PreviousPhase, then enables the target and tells tutorials and sounds about it. The controller
 * subscribes to the pause and unfocus events in Start and unsubscribes in OnDestroy. Those events
 * pause the game only when pausing is allowed and visible.
 */
using System;
using UnityEngine;

using Rebar.Util;

public class GamePhaseController : MonoBehaviour
{

    #region Phases

    public GenericPhase PreviousPhase { get; private set; }
    public GenericPhase CurrentPhase { get; private set; }
    public LakeController LakeController;

    public GameObject MessagePrefab;

    public T SwitchToPhase<T>(bool reset = false) where T : GenericPhase
    {
        // Returns null when no component of type T is attached.
        return SwitchToPhase(typeof(T), reset) as T;
    }

    void Start()
    {
        Aragog.Instance.OnPause += PauseWhenLeavingGame;
        Aragog.Instance.OnUnfocus += PauseWhenLeavingGame;
    }

    void OnDestroy()
    {
        Aragog.Instance.OnPause -= PauseWhenLeavingGame;
        Aragog.Instance.OnUnfocus -= PauseWhenLeavingGame;
    }

    /// <summary>
    /// Switches from current phase to new phase based on newPhaseType
    /// </summary>
    /// <param name="newPhaseType">New Phase</param>
    /// <returns>The new state script</returns>
    public GenericPhase SwitchToPhase(System.Type newPhaseType, bool reset = false)
    {
        // Only this GameObject is searched, and a missing phase leaves every phase unchanged.
        GenericPhase newScript = GetComponent(newPhaseType) as GenericPhase;

        if (newScript == null)
        {
            return null;
        }

        GenericPhase[] phases = GetComponents<GenericPhase>();
        // If several phases were enabled, PreviousPhase ends as the last one in component order.
        PreviousPhase = null;

		foreach(GenericPhase phase in phases)
		{
			// Default behavior will not run SwitchToPhase on top of itself
			// However, the game does at times handle SwitchToPhase<>(true),
			// which will perform this action
			if(reset || phase != newScript)
			{
	            if(phase.enabled)
	            {
	                if (phase != newScript)
	                {
	                    // Record it for the history
	                    PreviousPhase = phase;
	                }

	                // Disable the phase
	                phase.enabled = false;
	            }
			}
        }

        //Set the new phase current
        CurrentPhase = newScript;

        // This runs after the loop, so the old phases' OnDisable runs before the new phase's
        // OnEnable.
        newScript.enabled = true;
        this.LakeController.Tutorials.SwitchedToPhase(newScript);
        newScript.FishingSounds.SwitchedToPhase(newScript);

        return newScript;
    }

    public GameObject ShowMessage(string str, Vector3 position)
    {
        // The caller owns the returned instance. The prefab needs a TextMesh among its children.
        GameObject message = (GameObject)Instantiate(MessagePrefab);
        message.transform.position = position;
        message.GetComponentInChildren<TextMesh>().text = str;

        return message;
    }

    #endregion

    public void EscapePressed()
    {
        if ( ! LakeController.Game.CanPause) return;
        
        if (LakeController.Status.PauseButtonVisible || LakeController.PauseController.gameObject.activeSelf)
		{
			PausedPhase pausedPhase = GetComponent<PausedPhase>();
            pausedPhase.TogglePaused();
        }
        else
        {
            // SendMessage calls Reset on every component of this GameObject that defines it.
            SendMessage("Reset");
        }
    }

    private void PauseWhenLeavingGame()
    {
        if (LakeController.Game.CanPause == false) return;
        if (LakeController.Status.PauseButtonVisible == false) return;
        // This check keeps an already paused game from pausing again.
        if (CurrentPhase is PausedPhase) return;

        GetComponent<PausedPhase>().Pause();
    }
}
