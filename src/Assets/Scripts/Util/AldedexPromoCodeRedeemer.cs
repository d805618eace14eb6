/*
 * Customizes the shared promo-code redeemer. It supplies the URL prefix for promo links, counts
 * local-time mode as connected, and opens the claim dialog over the active overlay's owner once
 * the claim tutorial has been seen.
 */
using UnityEngine;

using Rebar.Saving;

public class AldedexPromoCodeRedeemer : PromoCodeRedeemer
{
	public AldedexPromoCodeRedeemer() : base() {

	}

	protected override string PromoCodeURLPrefix {
		get {
			return "csrapala://codes?";
		}
	}

	protected override bool CheckConnected() {
		return GameplayConfigurationConstants.Instance.UseLocalTime || base.CheckConnected();
	}
	
	protected override void ClaimPromoCodes() {
		var game = (SaveGame)SaveGame;
		if(game.Tutorials.HasSeenTutorial(Tutorial.ClaimDialog) && Overlay.ActiveOverlay && Overlay.ActiveOverlay.Owner) {
			ClaimDialog.Show(Overlay.ActiveOverlay.Owner);
		}
	}
}
