/*
 * Fetches a device identifier record from an Android Java helper class and caches one copy in a
 * static field: whether an advertising ID is in use, the opt-out state, and the ID string.
 * CacheDeviceUIDNow clears that cache and asks the Java side to start caching. GetCachedDeviceUID
 * then blocks until DoGetDeviceIDFromAndroid fills the cache and pulses waiters. lockObject both
 * guards the cache and is the monitor used for waiting. GetAllDeviceIDs and GetAndroidID query the
 * helper directly and skip the cache.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Sauron {

public class DeviceUID {
	private DeviceUID(bool usingAdvertisingID, bool optedOut, string id) {
		UsingAdvertisingID = usingAdvertisingID;
		OptedOut = optedOut;
		ID = id;
	}

	public bool UsingAdvertisingID { get; private set; }
	public bool OptedOut { get; private set; }
	public string ID { get; private set; }

	private static object lockObject = new object();
	private static DeviceUID cachedDeviceUID;

	public static void CacheDeviceUIDNow() {
		lock(lockObject) {
			// Clearing first makes a later GetCachedDeviceUID wait for a fresh record instead of
			// returning the previous one.
			cachedDeviceUID = null;
			AndroidJavaClass jo = new AndroidJavaClass("com.valdarel.unityjavabridge.DeviceUIDHelper");
			jo.CallStatic("cacheDeviceUIDNow");
		}
	}

	public static DeviceUID GetCachedDeviceUID() {
		bool wait;
		bool haveMadeRequest = false;
		lock(lockObject) {
			wait = (cachedDeviceUID == null);
		}
		
		while (wait) {
			if (!haveMadeRequest) {
				haveMadeRequest = true;
				// On the main thread the fetch runs inline; on any other thread it is posted to
				// the main thread with zero delay, and this thread waits below.
				if (ThreadingUtil.Instance.IsMainThread) {
					DoGetDeviceIDFromAndroid();
				} else {
					ThreadingUtil.Instance.RunOnUnityMainThread(delegate {
						try {
							DoGetDeviceIDFromAndroid();
						} catch (Exception) {
							lock(lockObject) {
								// Clearing the captured flag lets the waiting loop post the
								// request again on its next pass.
								haveMadeRequest = false;
							}
							throw;
						}
					}, 0f);
				}
			}
			
			lock(lockObject) {
				// Each pass releases the lock for up to 1000 ms and wakes early on PulseAll. The
				// loop exits only once the cache is non-null, so there is no overall timeout.
				Monitor.Wait(lockObject, 1000);
				wait = (cachedDeviceUID == null);
			}
		}
		
		return cachedDeviceUID;
	}
	
	public static Dictionary<string,string> GetAllDeviceIDs() {
		Dictionary<string,string> results;
		string[] deviceIDStrings;
		using (AndroidJavaClass jo = new AndroidJavaClass("com.valdarel.unityjavabridge.DeviceUIDHelper")) {
			deviceIDStrings = jo.CallStatic<string[]>("getAllIDs");
		
			results = new Dictionary<string, string>();
			foreach(string deviceIDCombo in deviceIDStrings) {
				if (!String.IsNullOrEmpty(deviceIDCombo)) {
					// Entries are split at the first colon only, so "a:b:c" gives key "a" and
					// value "b:c"; entries with no colon are dropped.
					string[] parts = deviceIDCombo.Split(new char[] { ':' }, 2);
					if (parts.Length == 2) {
						results[parts[0]] = parts[1];
					}
				}
			}
			
			// Unity's own identifier goes under systemID after all helper entries.
			results.Put("systemID", SystemInfo.deviceUniqueIdentifier);
		}
		return results;
	}
	
	public static string GetAndroidID() {
		using (AndroidJavaClass jo = new AndroidJavaClass("com.valdarel.unityjavabridge.DeviceUIDHelper")) {
			return jo.CallStatic<string>("getPersistentID");
		}
	}

	private static void DoGetDeviceIDFromAndroid() {
		lock(lockObject) {
			AndroidJavaClass jo = new AndroidJavaClass("com.valdarel.unityjavabridge.DeviceUIDHelper");
			AndroidJavaObject deviceUID = jo.CallStatic<AndroidJavaObject>("getCacheDeviceUIDNow");
			cachedDeviceUID = new DeviceUID(deviceUID.Call<bool>("getUsingAdvertisingID"), deviceUID.Call<bool>("getOptedOut"), deviceUID.Call<string>("getID"));
			// Wakes every thread blocked in GetCachedDeviceUID so it rechecks the cache.
			Monitor.PulseAll(lockObject);
		}
	}
}


}
