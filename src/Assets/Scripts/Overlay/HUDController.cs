/*
 * Drives the HUD: it can save and restore its own active state, open the player card dialog, and
 * open the shop at the first basic or premium currency item.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Rebar.Util;

public class HUDController : MonoBehaviour
{
	public Text PlayerName;

	private List<bool> PushedStates;

	public void NewScene()
	{
		gameObject.SetActive(true);
	}

	public void PushState()
	{
		// The list is created on the first push and dropped again by PopState once it is empty.
		if (PushedStates == null)
		{
			PushedStates = new List<bool>();
		}
		PushedStates.Push(gameObject.activeSelf);
	}

	public void PopState()
	{
		// Popping with nothing saved leaves the HUD as it is.
		if (PushedStates == null || PushedStates.Count == 0)
		{
			return;
		}
		gameObject.SetActive(PushedStates.Pop());
		if (PushedStates.Count == 0)
		{
			PushedStates = null;
		}
	}

	public void DisplayPlayerCard()
	{
		SaveGame saveGame = AldedexSaveManager.Instance.CurrentSaveGame;
		// saveGame is captured now, so the dialog shows the local player of the save that was
		// current when it was queued.
		MessageQueue.GameMessages.QueueMessage(new PrefabDialogMessage("PlayerCard", delegate(GameObject dialog)
		{
			dialog.GetComponent<PlayerCardDialog>().Initialize(saveGame.TeamPlay.Session.LocalPlayer, true);
		}), null);
	}

	public void AddBasicCurrency(string source, int shortage)
	{
		// FirstOrDefault passes null when the store has no basic item.
		Overlay.ActiveOverlay.DisplayShop(source, TackleBox.Instance.Store.GetItems("basic").FirstOrDefault());
	}

	public void AddPremiumCurrency(string source, int shortage)
	{
		Overlay.ActiveOverlay.DisplayShop(source, TackleBox.Instance.Store.GetItems("premium").FirstOrDefault());
	}
}
