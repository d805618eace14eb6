// Stand-in for the game's Android Java bridge (com.valdarel.unityjavabridge), reached through AndroidJavaClass: the push registration that Google's service would give this device.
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
}
