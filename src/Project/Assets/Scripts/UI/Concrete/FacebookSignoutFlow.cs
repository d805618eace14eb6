/*
 * Runs a chain of queued dialogs to sign out of Facebook. Selecting No in the switch-account
 * prompt starts a save, shown behind a cancellable wait dialog, and the game is signed out and
 * reset once the save succeeds, or isn't needed, or the user accepts losing progress. waitMessage
 * is shared state: it is nulled on cancel or when the progress dialog closes, and a later save
 * callback then does nothing.
 */
using Rebar;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;

public class FacebookSignoutFlow
{
	private PrefabDialogMessage waitMessage;

	private MessageQueue Queue;

	private FacebookSigninFlowType flowType;

	public FacebookSignoutFlow(SaveGame saveGame, FacebookSigninFlowType flowType, MessageQueue queue)
	{
		// A null queue falls back to the global game message queue.
		if (queue == null)
		{
			Queue = MessageQueue.GameMessages;
		}
		else
		{
			Queue = queue;
		}
	}

	public void StartFlow()
	{
		Queue.QueueMessage(new PrefabDialogMessage("SwitchAccountDialog"), SwitchAccountDialogCallback);
	}

	private void SwitchAccountDialogCallback(MessageQueue.MessageResult result)
	{
		// Only a No result continues; every other result ends the flow with nothing changed.
		if (result.Result == DialogResult.No)
		{
			if (AldedexSaveManager.Instance.Backing.SupportsSyncing)
			{
				SaveGameThenSignOut();
			}
			else
			{
				ShowUnsupportedErrorBeforeSigningOut();
			}
		}
	}

	private void ShowUnsupportedErrorBeforeSigningOut()
	{
		// Only an error dialog is queued; the flow goes no further.
		Queue.QueueMessage(new DialogMessage("Unknown error initializing game saving system. Please contact support@studio.example.", "Error", "OK", null, "Cancel", null));
	}

	private void SaveGameThenSignOut()
	{
		waitMessage = new PrefabDialogMessage("WaitDialog", delegate(GameObject loadedObject)
		{
			WaitDialog waitDialog = loadedObject.GetComponent<WaitDialog>();
			waitDialog.CancelButtonVisible = true;
			waitDialog.TitleText = "Switch Accounts";
			waitDialog.Message = "Saving game...";
		});
		// The wait dialog must be queued before the save starts, so a save callback that finds
		// waitMessage null knows the user cancelled.
		Queue.QueueMessage(waitMessage, CancelSignOut);
		switch (AldedexSaveManager.Instance.SaveData(true, true, false, delegate(AbstractSaveManager.SyncResult syncResult)
		{
			if (waitMessage != null)
			{
				switch (syncResult)
				{
				case AbstractSaveManager.SyncResult.Success:
					FinishSignOut();
					break;
				// On a conflict the progress dialog closes and no sign-out follows here.
				case AbstractSaveManager.SyncResult.Conflict:
					HideProgressDialog();
					break;
				case AbstractSaveManager.SyncResult.Failed:
				case AbstractSaveManager.SyncResult.Error:
					if (CognitoUnitySaveBacking.IsSystemClockDefinitelySetIncorrectly)
					{
						Queue.QueueMessage(new DialogMessage("The clock on your device is set incorrectly. Please set the clock correctly before signing out.", "Clock not set", "OK", null, null, null));
					}
					else
					{
						// Losing progress takes two No answers: first on this dialog, then on the
						// confirm dialog.
						Queue.QueueMessage(new DialogMessage("An error occurred while saving and your game was not saved.", "Game not saved", "Logout", "Cancel"), delegate(MessageQueue.MessageResult r)
						{
							if (r.Result == DialogResult.No)
							{
								Queue.QueueMessage(new PrefabDialogMessage("ConfirmDialog", delegate(GameObject confirmObject)
								{
									ConfirmDialog confirmDialog = confirmObject.GetComponent<ConfirmDialog>();
									confirmDialog.CriticalMessage = "Your unsaved progress will be lost.";
									confirmDialog.Message = "Are you sure you want to continue sign out?";
								}), delegate(MessageQueue.MessageResult confirmResult)
								{
									if (confirmResult.Result == DialogResult.No)
									{
										FinishSignOut();
									}
								});
							}
						});
					}
					HideProgressDialog();
					break;
				}
			}
		}))
		{
		// With no save needed, sign-out goes ahead at once. For any other result it goes ahead
		// only when the backing cannot sync, since otherwise the sync callback decides.
		case AbstractSaveManager.SaveResult.NotRequired:
			FinishSignOut();
			break;
		default:
			if (!AldedexSaveManager.Instance.Backing.SupportsSyncing)
			{
				FinishSignOut();
			}
			break;
		}
	}

	private void CancelSignOut(MessageQueue.MessageResult result)
	{
		// Only an explicit Cancel counts. HideProgressDialog removes the dialog as Dismissed and
		// clears waitMessage itself.
		if (result.Result == DialogResult.Cancel)
		{
			waitMessage = null;
		}
	}

	private void HideProgressDialog()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
		if (waitMessage != null)
		{
			Queue.Remove(waitMessage, DialogResult.Dismissed);
			waitMessage = null;
		}
	}

	private void FinishSignOut()
	{
		// Closes the wait dialog first, so the game reset does not leave it on screen.
		HideProgressDialog();
		NotificationCenter.DefaultCenter.RemoveObserver(this);
		AldedexSaveManager.Instance.SignOutAndResetGame();
	}
}
