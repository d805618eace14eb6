/*
 * Sets up the loadout screen each time it is enabled. It shows the selected lure, rod and line,
 * fills the shared ChallengeDisplayer for the game type, shows the HUD and queues a tutorial step.
 * Solo games first consume any finished challenge and alert the player if it failed, then show the
 * current challenge. The Choose buttons open the shop at the selected item, and disabling the
 * screen hides the HUD again.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar.Config;

public class LoadoutController : MonoBehaviour
{
	public LakeController Lake;

	public Text RodText;
	public Text LureText;
	public Text LineText;
	public Text ReelText;

	public Image RodImage;
	public Image LureImage;
	public Image LineImage;
	public Image ReelImage;

	public ChallengeDisplayer ChallengeDisplayer;

	protected void OnEnable()
	{
		SetupInventory(Lake.Game.Player.SelectedLure, LureImage, LureText, "Lure");
		SetupInventory(Lake.Game.Player.SelectedRod, RodImage, RodText, "Rod");
		SetupInventory(Lake.Game.Player.SelectedLine, LineImage, LineText, "Line");

		if (Lake.Game is SoloGame)
		{
			var soloGame = (SoloGame)Lake.Game;
			var finishedChallenge = soloGame.FinishedChallenge;

			if (finishedChallenge != null)
			{
				// The finished challenge was already copied into a local, so the failure check
				// below still works after it is consumed.
				soloGame.ConsumeFinishedChallenge();

				if (finishedChallenge.IsFailed(soloGame.SaveGame))
				{
					MessageQueue.GameMessages.QueueAlert(string.Format("You failed the challenge {0}.", finishedChallenge.Challenge.Name), string.Empty, null, "OK");
				}
			}

			ChallengeDisplayer.SetChallengeLocation(soloGame.Location, soloGame.CurrentChallenge, soloGame.SaveGame);

			soloGame.ChallengeSeen = true;
		}
		else if (Lake.Game is TournamentGame)
		{
			var tournamentGame = (TournamentGame)Lake.Game;
			ChallengeDisplayer.SetActiveTournament(tournamentGame.Tournament);
		}
		else
		{
			// Games that are neither solo nor tournament get an empty objective and an empty bar.
			ChallengeDisplayer.Objective.text = string.Empty;
			ChallengeDisplayer.ChallengeProgressAmount.text = string.Empty;
			ChallengeDisplayer.ChallengeProgressBar.fillAmount = 0f;
		}

		Lake.HUD.gameObject.SetActive(true);

		// The tutorial step runs when the message queue reaches this invisible message, not
		// immediately.
		MessageQueue.GameMessages.QueueMessage(new InvisibleActionMessage(), _ => Lake.SaveGame.Tutorials.Step(TutorialStep.LoadoutDisplayed, Lake));
	}

	void SetupInventory(InventoryItem item, Image image, Text text, string type)
	{
		// Clearing the sprite first stops an earlier item's icon from staying on a slot that falls
		// back to its type label.
		image.overrideSprite = null;
		// A null or unowned item shows only the slot name passed in, for example "Rod".
		if (item != null && Lake.SaveGame.Inventory.OwnAny(item.ID))
		{
			item.LoadOverrideIcon(image);
			text.text = item.Name;
		}
		else
		{
			text.text = type;
		}
	}

	protected void OnDisable()
	{
		// Unity's bool check is false for destroyed objects, so this is skipped while the lake or
		// HUD is being torn down.
		if (Lake && Lake.HUD)
		{
			Lake.HUD.gameObject.SetActive(false);
		}
	}

	public void PressedBack()
	{
		Lake.Leave();
	}

	public void ChooseLure()
	{
		Overlay.ActiveOverlay.DisplayShop("Loadout", Lake.Game.Player.SelectedLure.GetStoreItem(null));
	}

	public void ChooseRod()
	{
		Overlay.ActiveOverlay.DisplayShop("Loadout", Lake.Game.Player.SelectedRod.GetStoreItem(null));
	}

	public void ChooseReel()
	{
		Overlay.ActiveOverlay.DisplayShop("Loadout", Lake.Game.Player.SelectedReel.GetStoreItem(null));
	}

	public void ChooseLine()
	{
		Overlay.ActiveOverlay.DisplayShop("Loadout", Lake.Game.Player.SelectedLine.GetStoreItem(null));
	}

	public void EquipmentSelectionFinished()
	{
		Lake.Input.SendMessage("SelectedEquipment");
	}
}
