/*
 * A persistent MonoBehaviour singleton that turns Unity application lifecycle messages into events
 * and routes string messages from native code to one-shot callbacks. Unity's pause, focus and quit
 * messages raise OnPause or OnResume, OnUnfocus and OnShutdown. On pause, the registered pause
 * actions also run after OnPause, in ascending priority. RegisterOneShotCallback hands out an id,
 * and OneShotCallbackFromNative reads a JSON message's "callbackID" field, removes the matching
 * callback and calls it once with the parsed dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Util
{
	public class Aragog : MonoBehaviour
	{
		private struct PauseAction
		{
			public Action Action;
			public int Priority;
		}

		private static readonly object instanceLock = new object();
		private static Aragog instance;

		private List<PauseAction> pauseActions = new List<PauseAction>();
		private Dictionary<string, Action<Dictionary<string, object>>> oneShotCallbacks = new Dictionary<string, Action<Dictionary<string, object>>>();
		private int nextCallbackId;

		public event Action OnPause;
		public event Action OnResume;
		public event Action OnShutdown;
		public event Action OnUnfocus;
		public event Action<string> OnHandleURL;

		public string LastHandledURL { get; set; }

		/// <summary>
		/// The runner GameObject is created on first access and marked DontDestroyOnLoad, so it
		/// survives scene loads. The lock keeps two threads from creating two runners.
		/// </summary>
		public static Aragog Instance
		{
			get
			{
				lock (instanceLock) {
					if (instance == null) {
						GameObject runner = new GameObject("Aragog");
						DontDestroyOnLoad(runner);
						instance = runner.AddComponent<Aragog>();
					}
					return instance;
				}
			}
		}

		/// <summary>
		/// A scene-placed copy registers itself only when no instance exists yet. A later copy does
		/// not replace the first, and nothing here destroys it.
		/// </summary>
		private void Awake()
		{
			lock (instanceLock) {
				if (instance == null) {
					instance = this;
				}
			}
		}

		/// <summary>
		/// Keeps pauseActions sorted by ascending priority. The new entry goes before the first
		/// entry with a strictly greater priority, so equal priorities keep their registration
		/// order. E.g. [1,3,3,5] plus a new 3 finds the 5 at index 3; a new 9 finds nothing (-1)
		/// and is appended.
		/// </summary>
		public void RunOnPause(Action action, int priority)
		{
			int index = pauseActions.FindIndex(e => e.Priority > priority);
			pauseActions.Insert(index < 0 ? pauseActions.Count : index, new PauseAction { Action = action, Priority = priority });
		}

		public string RegisterOneShotCallback(Action<Dictionary<string, object>> callback)
		{
			lock (oneShotCallbacks) {
				// Ids run "callback1", "callback2" and so on. The counter is incremented inside
				// the lock, so concurrent registrations get distinct ids.
				string id = "callback" + (++nextCallbackId);
				oneShotCallbacks[id] = callback;
				return id;
			}
		}

		/// <summary>
		/// A message without a callbackID, or with an unknown or already used id, is ignored. The
		/// entry is removed under the lock and the callback runs after the lock is released, so
		/// each id fires at most once and user code never runs while the lock is held.
		/// </summary>
		private void OneShotCallbackFromNative(string message)
		{
			Dictionary<string, object> result = JSONObject.Parse(message).ToDictionary();
			string id = result.Get<string>("callbackID", null);
			Action<Dictionary<string, object>> callback;
			lock (oneShotCallbacks) {
				if (id == null || !oneShotCallbacks.TryGetValue(id, out callback)) {
					return;
				}
				oneShotCallbacks.Remove(id);
			}
			callback(result);
		}

		public void SimulateHandleURL(string url)
		{
			// The URL is stored before OnHandleURL is raised, so handlers can read it back from
			// LastHandledURL.
			LastHandledURL = url;
			if (OnHandleURL != null) {
				OnHandleURL(url);
			}
		}

		private void OnApplicationPause(bool paused)
		{
			if (paused) {
				if (OnPause != null) {
					OnPause();
				}
				// Iterates a copy of the list, so an action that calls RunOnPause during the pause
				// does not disturb the enumeration.
				foreach (PauseAction pauseAction in pauseActions.ToArray()) {
					pauseAction.Action();
				}
			} else if (OnResume != null) {
				OnResume();
			}
		}

		private void OnApplicationFocus(bool focused)
		{
			if (!focused && OnUnfocus != null) {
				OnUnfocus();
			}
		}

		private void OnApplicationQuit()
		{
			if (OnShutdown != null) {
				OnShutdown();
			}
		}
	}
}
