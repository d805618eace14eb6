// Stand-in for the Unity engine: Application (paths under the data folder, platform, level loading, the log callback).
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static string currentLevelName = "";

		public static event LogCallback logMessageReceived;

		public static event Action<string, bool> LevelLoaded;

		/// <summary>
		/// Each path is a folder under Engine.DataPath that is created when it is read, instead of
		/// the device's own locations.
		/// </summary>
		public static string persistentDataPath { get { return Folder("persistent"); } }
		public static string temporaryCachePath { get { return Folder("cache"); } }
		public static string dataPath { get { return Folder("data"); } }
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

		static string Folder(string name)
		{
			string path = Path.Combine(Engine.DataPath, name);
			Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>
		/// These are fixed answers: the platform is always Android and isPlaying is always true,
		/// whatever the host is.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isPlaying { get { return true; } }
		public static string productName { get { return "Aldedex"; } }
		public static string unityVersion { get { return "5.3.8f1"; } }
		public static NetworkReachability internetReachability { get { return Engine.InternetReachability; } }
		public static int targetFrameRate { get; set; } = -1;

		/// <summary>
		/// The URL is only recorded in Engine.OpenedUrls and nothing is opened, unlike in Unity.
		/// </summary>
		public static void OpenURL(string url)
		{
			Engine.OpenedUrls.Add(url);
		}

		public static void Quit()
		{
			Engine.QuitRequested = true;
		}

		public static string loadedLevelName { get { return currentLevelName; } }

		public static void LoadLevel(string name) { Engine.RequestLevelLoad(name, false, false); }
		public static void LoadLevelAdditive(string name) { Engine.RequestLevelLoad(name, true, false); }
		public static AsyncOperation LoadLevelAsync(string levelName) { return Engine.RequestLevelLoad(levelName, false, true); }
		public static AsyncOperation LoadLevelAdditiveAsync(string levelName) { return Engine.RequestLevelLoad(levelName, true, true); }

		internal static void LevelWasLoaded(string name, bool additive)
		{
			if (!additive) {
				currentLevelName = name;
			}
			LevelLoaded?.Invoke(name, additive);
		}

		internal static void ResetLevel()
		{
			currentLevelName = "";
		}

		internal static void CallLogCallback(string condition, string stackTrace, LogType type)
		{
			LogCallback callback = logMessageReceived;
			if (callback != null) {
				try {
					callback(condition, stackTrace, type);
				}
				catch (Exception e) {
					if (Engine.LogToConsole) {
						Console.Error.WriteLine("Exception in logMessageReceived: " + e);
					}
				}
			}
		}
	}
}
