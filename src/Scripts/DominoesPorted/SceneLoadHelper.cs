/*
 * Loads Unity scenes behind a spinner and runs a handler once a named notification announces the
 * load. RunOnLoad registers a one-shot observer that removes itself before calling the handler.
 * The LoadWithBusyIndicator overloads register that observer first and then start the load, so a
 * notification sent during the load is not missed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using UnityEngine;
using UnityEngine.EventSystems;

public static class SceneLoadHelper {
	/// <summary>
	/// Holds every pending observer handle until its notification fires, when it is removed again.
	/// </summary>
	static HashSet<object> RetainedObjects = new HashSet<object>();
	
	public static void RunOnLoad(string loadNotificationName, NotificationCenter.NotificationHandler handler) {
		object added = null;
		DateTime startLoadTime = DateTime.Now;
		added = NotificationCenter.DefaultCenter.AddObserver(delegate(Notification note) {
			DateTime end = DateTime.Now;
			Debug.Log ("Waited " + (end - startLoadTime).TotalSeconds + " s for " + loadNotificationName);
			NotificationCenter.DefaultCenter.RemoveObserver(added);
			RetainedObjects.Remove(added);
			handler(note);
		}, loadNotificationName);
		RetainedObjects.Add (added);
	}

	public static void RunOnLoad(string loadNotificationName, SaveGame saveGame, Dictionary<string, object> userInfo = null) {
		RunOnLoad(loadNotificationName, delegate(Notification note) {
			// The notification's sender must be a SceneController, or the cast throws.
			SceneController controller = (SceneController)note.Sender;
			controller.LoadScene(saveGame, userInfo);
		});
	}
	
	public static void LoadWithBusyIndicator(string sceneName, string loadNotificationName, NotificationCenter.NotificationHandler handler) {
		RunOnLoad(loadNotificationName, handler);
		LoadWithBusyIndicator(sceneName);
	}
	
	public static void LoadWithBusyIndicator(string sceneName, string loadNotificationName, SaveGame saveGame, Dictionary<string, object> userInfo = null) {
		RunOnLoad(loadNotificationName, saveGame, userInfo);
		LoadWithBusyIndicator(sceneName);
	}
	
	public static void LoadWithBusyIndicator(string sceneName) {
		ThreadingUtil.Instance.RunLater(LoadWithBusyIndicatorCoroutine(sceneName), 0);
	}
		
	/// <summary>
	/// Touch input stays blocked from the first frame because the EventSystem is disabled before
	/// the spinner appears.
	/// </summary>
	static IEnumerator LoadWithBusyIndicatorCoroutine(string sceneName) {
		EventSystem eventSystem = EventSystem.current;
		if (eventSystem) {
			eventSystem.enabled = false;
		}
	
		// Load this after disabling the EventSystem otherwise the spinner won't block any touch events and will end up with the wrong touch target
		PrefabLoader.Load("SceneLoadSpinner", delegate (GameObject go) {
			GameObject.Instantiate(go);
		});
		
		int oldTargetFramerate = Application.targetFrameRate;
		int oldVsyncCount = QualitySettings.vSyncCount;
		
		// Setting vSyncCount to 0 lets the 15 fps target take effect during the load; both values
		// are restored once the load finishes.
		Application.targetFrameRate = 15;
		QualitySettings.vSyncCount = 0;
		
		AsyncOperation loadOperation = Application.LoadLevelAsync(sceneName);
		yield return loadOperation;

		Application.targetFrameRate = oldTargetFramerate;
		QualitySettings.vSyncCount = oldVsyncCount;
	}
}
