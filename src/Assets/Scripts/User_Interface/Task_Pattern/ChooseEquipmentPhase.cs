/*
 * Shows the loadout screen and checks the player's gear before a cast. On enable it resets the
 * status and indicator and clears leftover fish through the CastLinePhase on the same object. If
 * the player has no usable line or lure, it offers free gear. SelectedEquipment moves on to
 * CastLinePhase when ValidateEquipment(false) passes; otherwise it offers handouts, or calls
 * ValidateEquipment(true) when nothing is missing. When GivingHandouts allows it, handouts are
 * granted after an alert. Otherwise they come after the player agrees to a video ad, with
 * AwardFreeEquipmentToThePoor run when PoorHouse raises PoorHouseWorkFinished.
 */
using Rebar.Ui;
using UnityEngine;

public class ChooseEquipmentPhase: GenericPhase
{
	protected override void OnEnable()
	{
		base.OnEnable();

		Lake.Status.SetResetButtonToNothing();
		Lake.Status.CurrentFish = null;
		Lake.Loadout.gameObject.SetActive(true);
        Lake.Findicator.gameObject.SetActive(false);
		Lake.WaterTransition.enabled = true;
		// Requires a CastLinePhase on the same GameObject.
		GetComponent<CastLinePhase>().DepopulateLake();

        ChastiseThePoor(PoorHouse.HasNoAccessToLines(Lake.SaveGame), PoorHouse.HasNoAccessToLures(Lake.SaveGame));
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		// Unity object checks skip the loadout or transition if already destroyed.
		if (Lake.Loadout)
		{
			Lake.Loadout.gameObject.SetActive(false);
		}
		if (Lake.WaterTransition)
		{
			Lake.WaterTransition.enabled = false;
		}
	}

	protected override bool Countdown
	{
		get
		{
			return false;
		}
	}

	public void SelectedEquipment()
	{
		if (Lake.ValidateEquipment(false))
		{
			// Switches phase only while this phase is active.
			if (enabled)
			{
				SwitchToPhase<CastLinePhase>();
			}
		}
       else if (!ChastiseThePoor(PoorHouse.HasNoAccessToLines(Lake.SaveGame), PoorHouse.HasNoAccessToLures(Lake.SaveGame)))
		{
			// Reached only when validation fails and ChastiseThePoor reported nothing missing.
			Lake.ValidateEquipment(true);
		}
	}

	private void Reset()
	{
		if (enabled)
		{
			Lake.Loadout.PressedBack();
		}
	}

    private void AwardFreeEquipmentToThePoor()
    {
        // Unsubscribes first so one subscription yields exactly one award.
        PoorHouse.PoorHouseWorkFinished -= AwardFreeEquipmentToThePoor;
        var needsLure = PoorHouse.HasNoAccessToLures(Lake.SaveGame);
        var needsLine = PoorHouse.HasNoAccessToLines(Lake.SaveGame);

        if (needsLure)
        {
            // Awards one lure or five lines and selects the awarded item so validation can pass.
            Lake.SaveGame.Inventory.AwardInGame("lure_originalfloater", 1);
            Lake.Game.Player.SelectedLure = TackleBox.Instance.Inventory.Get<Lure>("lure_originalfloater");
        }

        if (needsLine)
        {
            Lake.SaveGame.Inventory.AwardInGame("line_promix4", 5);
            Lake.Game.Player.SelectedLine = TackleBox.Instance.Inventory.Get<FishingLine>("line_promix4");
        }
        
        // Turning the loadout off and on again runs its disable and enable handlers so it picks up
        // the new items.
        Lake.Loadout.gameObject.SetActive(false);
        Lake.Loadout.gameObject.SetActive(true);
    }

    /// <summary>
    /// Returns true whenever anything is missing, whether or not the player later accepts the
    /// offer.
    /// </summary>
    private bool ChastiseThePoor(bool needsLine, bool needsLure)
    {
        if (!needsLine && !needsLure)
            return false;

        if (PoorHouse.GivingHandouts(PoorHouse.WorkReason.Equipment))
        {
            var title = needsLine && needsLure ? "Free Gear!" : (needsLine ? "Free Line!" : "Free Lure!");
            var line1 = needsLine && needsLure ? "Sweet! You found a free lure on the ground with some line attached!" : (needsLine ? "Sweet! You found some fishing line!" : "Sweet! You found a free lure on the ground!");

            MessageQueue.GameMessages.QueueAlert(line1, title, delegate
            {
                PoorHouse.IncrementHandoutCount(PoorHouse.WorkReason.Equipment);
                AwardFreeEquipmentToThePoor();
            });
        }
        else
        {
            string itemNames = (needsLine && needsLure) ? "a free lure and some fishing line" : (needsLine ? "some free fishing line" : "a free lure");
            MessageQueue.GameMessages.QueueMessage("The local Tackle Shop noticed your empty tacklebox and wallet. The manager has offered you " + itemNames + " if you watch a short video ad.", "Handouts!", delegate (MessageQueue.MessageResult r)
            {
                if (r.Result == DialogResult.Yes)
                {
                    // Subscribes before starting the work so the finish event is not missed;
                    // nothing happens if the player declines.
                    PoorHouse.PoorHouseWorkFinished += AwardFreeEquipmentToThePoor;
                    PoorHouse.PutThePoorToWork(PoorHouse.WorkReason.Equipment, Lake.SaveGame);
                }
            }, "OK", "Nope");
        }

        return true;
    }
  }
