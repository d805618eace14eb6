/*
 * Shows the drag-to-hotspot hint during casting without timing it out, and destroys itself once a
 * cast lands on a hotspot before jigging.
 */
using UnityEngine;

public class ForceHotspotTutorial : TutorialsController.AbstractTutorialsDisplayer
{
	public GameObject DragReticleToHotspot;

	public override void SwitchedToPhase(GenericPhase phase)
	{
		if (phase is CastLinePhase)
		{
			Display(DragReticleToHotspot, 0.25f, 0f);
		}
		else if (phase is BeforeJiggingPhase && phase.Lake.Game.LastCastResult != null && phase.Lake.Game.LastCastResult.Hotspot != HotspotType.None)
		{
			Destroy(gameObject);
		}
	}
}
