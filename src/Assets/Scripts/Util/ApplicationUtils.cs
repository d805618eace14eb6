/*
 * Static pass-throughs to Unity's Application persistent data path and internet reachability.
 */
using UnityEngine;

namespace Rebar.Util
{
	public static class ApplicationUtils
	{
		public static string PersistentDataPath
		{
			get { return Application.persistentDataPath; }
		}

		public static NetworkReachability InternetReachability
		{
			get { return Application.internetReachability; }
		}
	}
}
