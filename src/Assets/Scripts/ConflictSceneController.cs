/*
 * Shows two save data sets side by side and lets the player pick one to settle a save conflict.
 * Callers build the scene's userInfo with Settings, and LoadScene reads the same keys back and
 * hands each data set to its displayer. ResolveConflict passes the stored resolution key to the
 * save manager while input is blocked and a wait dialog is shown. On success the main menu is
 * reloaded; on failure input returns and the result is shown as an alert.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Rebar;
using Rebar.Util;
using Rebar.Saving;
using UnityEngine.UI;

public class ConflictSceneController : SceneController {
	public const string LoadedNotification = "conflictSceneLoaded";
	private const string LocalDataKey = "local";
	private const string RemoteDataKey = "remote";
	private const string ResolutionKeyKey = "resolution";
	public ConflictDataSetDisplayer LocalData;
	public ConflictDataSetDisplayer RemoteData;
	private string ResolutionKey;

	protected override string NotificationName {
		get {
			return LoadedNotification;
		}
	}

	/// <summary>
	/// Builds the userInfo that LoadScene reads, so these three keys must match the ones read
	/// there.
	/// </summary>
	public static Dictionary<string, object> Settings( MainData localData, MainData remoteData, string resolutionKey ) {
		Dictionary<string, object> result = new Dictionary<string, object>();
		result.Add( LocalDataKey, localData );
		result.Add( RemoteDataKey, remoteData );
		result.Add( ResolutionKeyKey, resolutionKey );
		return result;
	}

	public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo) {
		base.LoadScene ( game, userInfo );
		// Kept for ResolveConflict, which hands it to the save manager.
		ResolutionKey = userInfo.Get( ResolutionKeyKey, string.Empty );

		// Dialogs go under this scene while it is up; a successful resolve points them back at the
		// overlay.
		MessageQueue.DialogRoot = gameObject;
		LocalData.DisplaySaveGame(userInfo.Get( LocalDataKey, (MainData) null) );
		RemoteData.DisplaySaveGame( userInfo.Get( RemoteDataKey, (MainData)null ) );
	}

	private void Start() {
		// Disable the main menu
		Overlay.ActiveOverlay.gameObject.SetActive( false );
	}
	
	public void ResolveConflict(bool useRemoteData) {
		// Disable the EventSystem while resolution is happening
		EventSystem eventSystem = EventSystem.current;
		// This captured reference is re-enabled only on failure, since success loads another
		// scene.
		eventSystem.enabled = false;
		
		// Show a wait message
		PrefabDialogMessage waitMessage = new PrefabDialogMessage( "WaitDialog", (loadedObject) => {
			var waitDialog = loadedObject.GetComponent<WaitDialog>();
			waitDialog.CancelButtonVisible = false;
			waitDialog.TitleText = "Resolving Conflict";
			waitDialog.Message = "Please wait...";
		});
		// The same instance is kept so the callback can remove exactly this dialog.
		MessageQueue.SystemMessages.QueueMessage( waitMessage );
		
		AldedexSaveManager.Instance.Resolve( useRemoteData, ResolutionKey, (syncResult) => {
			// Remove the wait message
			MessageQueue.SystemMessages.Remove( waitMessage, DialogResult.Dismissed );
			
			// Once it is resolved, either reload to use new data or show the result
			if( syncResult == AbstractSaveManager.SyncResult.Success ) {
				Application.LoadLevel( "MainMenu" );
				// Restores the overlay that Start hid.
				Overlay.ActiveOverlay.gameObject.SetActive( true );
				MessageQueue.DialogRoot = Overlay.ActiveOverlay.gameObject;
			}
			else {
				eventSystem.enabled = true;
				// The result's enum name is used as the alert text.
				MessageQueue.SystemMessages.QueueAlert( syncResult.ToString() );
			}
		});
	}
	
	public override MusicSituation MusicSituation {
		get {
			return MusicSituation.None;
		}
	}
}
