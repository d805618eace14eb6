// Stand-in for the game's Android Java bridge (com.valdarel.unityjavabridge), reached through AndroidJavaClass: the push registration that Google's service would give this device; the ratings prompt answers as the player set here does and the native dialog with its first button, back through UnitySendMessage to Aragog's one-shot callbacks; the native dialog's title and message go to Unity's log, as the device's log shows them.
using System.Collections.Generic;
using System.Text.Json;
using com.unity3d.player;
using UnityEngine;

namespace com.valdarel.unityjavabridge
{
	public class GcmBridge
	{
		static readonly GcmBridge instance = new GcmBridge();

		string registrationID = string.Empty;

		public static GcmBridge getInstance()
		{
			return instance;
		}

		public void register(bool force, string senderID)
		{
			registrationID = "gcm:" + senderID + ":" + SystemInfo.deviceUniqueIdentifier;
		}

		public void unregister()
		{
			registrationID = string.Empty;
		}

		public string getRegistrationID()
		{
			return registrationID;
		}
	}

	public class RatingsPrompt
	{
		public static string Thoughts = "Like it";
		public static string Rate = "Later";
		public static int Shown;

		public static void showRatingsPrompt(bool firstTime, string callbackID)
		{
			Shown++;
			NativeCallback.Answer(callbackID, new Dictionary<string, object> { { "thoughts", firstTime ? Thoughts : "skipped" }, { "rate", Rate } });
		}
	}

	public class NativeDialog
	{
		public static void show(string title, string message, string[] buttons, string callbackID)
		{
			Debug.Log("native dialog \"" + title + "\": " + message);
			NativeCallback.Answer(callbackID, new Dictionary<string, object> { { "button", 0 } });
		}
	}

	static class NativeCallback
	{
		public static void Answer(string callbackID, Dictionary<string, object> result)
		{
			result["callbackID"] = callbackID;
			UnityPlayer.UnitySendMessage("Aragog", "OneShotCallbackFromNative", JsonSerializer.Serialize(result));
		}
	}
}
