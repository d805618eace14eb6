/*
 * Drives the fisherman's and rod's animators through the swing and cast, and swaps the rod model
 * into the hand placeholder. Cast stores a callback that LineHasBeenCast runs once and then
 * clears.
 */
using UnityEngine;

using Rebar.Util;

public class Fisherman : MonoBehaviour 
{
    private Animator fishermanAnimator;
    private System.Action ApexCallback;
    
    public Transform RodPlaceholder;
    public Renderer Character;
    public Transform CameraPivot;
    public Transform DisplayFishPosition;
    public RodBehavior Rod
    {
        get 
        {
            return rod;
        }
        set 
        {
            rod = value;
            // Afterwards RodPlaceholder points at the rod itself, so assigning another rod
            // replaces this one.
            rod.transform.Replace(RodPlaceholder, true);
            RodPlaceholder = rod.transform;
        }
    }

    private RodBehavior rod;

    void Start()
    {
        fishermanAnimator = this.GetComponent<Animator>();
    }
	
    public void SwingBackToCast()
    {
        fishermanAnimator.SetBool("Swing", true);    
    }
    
    public void ChangeMind()
    {
        fishermanAnimator.SetBool("Swing", false);    
    }
    
	public void Cast(float angle, System.Action onApexOfCast)
    {
        fishermanAnimator.SetTrigger("Cast");
        fishermanAnimator.SetFloat("Direction", angle);
        fishermanAnimator.SetBool("Swing", false);
        // The rod is optional; without one only the fisherman animates.
        if (this.Rod)
        {
            this.Rod.RodAnimator.SetTrigger("rodCast");
            this.Rod.RodAnimator.SetFloat("rodDirection", angle);
        }
        // A newer Cast overwrites a callback that has not fired yet.
        ApexCallback = onApexOfCast;
    }

    void LineHasBeenCast()
    {
        if (ApexCallback != null)
        {
            ApexCallback();
            // Cleared so a repeated call does not run the callback twice.
            ApexCallback = null;
        }
    }
}
