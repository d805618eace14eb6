// The host's hook into the engine stand-in: the frame loop, the application's messages, Reset for tests, and the settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static partial class Engine
	{
		sealed class PendingLoad
		{
			public string name;
			public bool additive;
			public AsyncOperation operation;
		}

		static readonly List<PendingLoad> pendingLoads = new List<PendingLoad>();
		static readonly List<AsyncOperation> pendingOperations = new List<AsyncOperation>();
		static readonly List<WWW> pendingRequests = new List<WWW>();
		static string dataPath;
		static string serverUrl;

		/// <summary>
		/// Every frame advances time by this fixed value, unlike Unity, where deltaTime is measured
		/// from the real time between frames.
		/// </summary>
		public static float FrameDeltaTime { get; set; } = 1f / 60f;

		public static bool LogToConsole { get; set; } = true;

		public static bool QuitRequested { get; internal set; }

		/// <summary>
		/// Stays at this value until a test or the host sets it, and Reset restores it, unlike
		/// Unity, which reports the device's actual network state.
		/// </summary>
		public static NetworkReachability InternetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static List<string> OpenedUrls { get; } = new List<string>();

		public static string DataPath
		{
			get {
				if (dataPath == null) {
					string fromEnvironment = Environment.GetEnvironmentVariable("ALDEDEX_DATA");
					dataPath = string.IsNullOrEmpty(fromEnvironment) ? Path.Combine(Path.GetTempPath(), "aldedex-data") : fromEnvironment;
				}
				return dataPath;
			}
			set {
				dataPath = value;
				PlayerPrefs.Reload();
			}
		}

		public static string ServerUrl
		{
			get {
				if (serverUrl == null) {
					string fromEnvironment = Environment.GetEnvironmentVariable("ALDEDEX_SERVER");
					serverUrl = string.IsNullOrEmpty(fromEnvironment) ? "http://127.0.0.1:8642" : fromEnvironment;
				}
				return serverUrl;
			}
			set { serverUrl = value; }
		}

		public static string ResourcesPath
		{
			get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
		}

		public static void Step()
		{
			Step(1);
		}

		public static void Step(int frames)
		{
			for (int i = 0; i < frames; i++) {
				Frame();
			}
		}

		public static bool StepUntil(Func<bool> condition, int maxFrames = 1000)
		{
			for (int i = 0; i < maxFrames; i++) {
				if (condition()) {
					return true;
				}
				WaitForRequests(50);
				Frame();
			}
			return condition();
		}

		static void WaitForRequests(int milliseconds)
		{
			List<Task> tasks = new List<Task>();
			foreach (WWW request in pendingRequests) {
				if (request.task != null) {
					tasks.Add(request.task);
				}
			}
			if (tasks.Count > 0) {
				Task.WaitAny(tasks.ToArray(), milliseconds);
			}
		}

		static void Frame()
		{
			float delta = FrameDeltaTime;
			Time.m_FrameCount++;
			Time.m_UnscaledDeltaTime = delta;
			Time.m_UnscaledTime += delta;
			Time.m_DeltaTime = delta * Time.m_TimeScale;
			Time.m_Time += Time.m_DeltaTime;

			CompleteOperations();
			RunStarts();
			while (Time.m_FixedTime + Time.m_FixedDeltaTime <= Time.m_Time) {
				Time.m_FixedTime += Time.m_FixedDeltaTime;
				Time.inFixedStep = true;
				try {
					RunUpdates(m => m.FixedUpdate);
					ResumeCoroutines(co => co.wait == WaitKind.FixedUpdate);
				}
				finally {
					Time.inFixedStep = false;
				}
			}
			RunStarts();
			RunUpdates(m => m.Update);
			RunInvokes();
			ResumeCoroutines(ReadyAfterUpdate);
			UpdateAnimators();
			RunStarts();
			RunUpdates(m => m.LateUpdate);
			ResumeCoroutines(co => co.wait == WaitKind.EndOfFrame);
			RunPendingDestroys();
			RunPendingLoads();
		}

		public static void Pause(bool paused)
		{
			SendApplicationMessage(m => m.OnApplicationPause, new object[] { paused });
		}

		public static void Focus(bool focused)
		{
			SendApplicationMessage(m => m.OnApplicationFocus, new object[] { focused });
		}

		public static void Quit()
		{
			SendApplicationMessage(m => m.OnApplicationQuit, null);
			PlayerPrefs.Save();
			QuitRequested = true;
		}

		public static void Reset()
		{
			while (roots.Exists(root => !root.isDestroyed)) {
				foreach (Transform root in roots.ToArray()) {
					if (!root.isDestroyed) {
						DestroyNow(root.gameObject);
					}
				}
			}
			sceneObjects.Clear();
			roots.Clear();
			sceneComponents.Clear();
			pendingDestroys.Clear();
			foreach (Coroutine co in coroutines.ToArray()) {
				co.finished = true;
			}
			coroutines.Clear();
			invokes.Clear();
			pendingLoads.Clear();
			pendingOperations.Clear();
			foreach (WWW request in pendingRequests.ToArray()) {
				request.Dispose();
			}
			pendingRequests.Clear();
			OpenedUrls.Clear();
			Resources.ClearCache();
			Time.m_Time = Time.m_UnscaledTime = Time.m_FixedTime = Time.m_LevelLoadTime = 0;
			Time.m_DeltaTime = Time.m_UnscaledDeltaTime = 0f;
			Time.m_TimeScale = 1f;
			Time.m_FixedDeltaTime = 0.02f;
			Time.m_FrameCount = 0;
			Application.ResetLevel();
			QuitRequested = false;
			InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			ResetLocalNotifications();
			PlayerPrefs.Reload();
		}

		internal static void AddOperation(AsyncOperation operation)
		{
			operation.dueFrame = Time.m_FrameCount + 1;
			pendingOperations.Add(operation);
		}

		internal static void AddRequest(WWW request)
		{
			lock (pendingRequests) {
				pendingRequests.Add(request);
			}
		}

		internal static void RemoveRequest(WWW request)
		{
			lock (pendingRequests) {
				pendingRequests.Remove(request);
			}
		}

		static void CompleteOperations()
		{
			foreach (AsyncOperation operation in pendingOperations.ToArray()) {
				if (operation.dueFrame <= Time.m_FrameCount) {
					pendingOperations.Remove(operation);
					operation.Complete();
				}
			}
			WWW[] requests;
			lock (pendingRequests) {
				requests = pendingRequests.ToArray();
			}
			foreach (WWW request in requests) {
				if (request.task == null || request.task.IsCompleted) {
					RemoveRequest(request);
					request.Finish();
				}
			}
		}

		internal static AsyncOperation RequestLevelLoad(string name, bool additive, bool asynchronous)
		{
			AsyncOperation operation = asynchronous ? new AsyncOperation() : null;
			pendingLoads.Add(new PendingLoad { name = name, additive = additive, operation = operation });
			return operation;
		}

		static void RunPendingLoads()
		{
			while (pendingLoads.Count > 0) {
				PendingLoad load = pendingLoads[0];
				pendingLoads.RemoveAt(0);
				if (!load.additive) {
					foreach (Transform root in roots.ToArray()) {
						if (!root.isDestroyed && !root.gameObject.dontDestroyOnLoad) {
							DestroyNow(root.gameObject);
						}
					}
					Time.m_LevelLoadTime = Time.m_Time;
				}
				Application.LevelWasLoaded(load.name, load.additive);
				if (load.operation != null) {
					load.operation.Complete();
				}
			}
		}
	}
}
