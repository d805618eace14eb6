/*
 * Asks a Java helper through Unity's Android bridge whether this is a test device and caches the
 * answer under a lock. Callers wait, rechecking every second, until the main thread has stored it.
 */
using UnityEngine;
using Rebar.Util;

namespace Rebar.Sauron {
public class TestDevice {
	private static bool cachedTestDeviceValue;
	private static bool hasCachedTestDevice;
	
	private static object lockObject = new object();

	public static bool IsTestDevice() {
		bool wait;
		bool haveMadeRequest = false;
		lock(lockObject) {
			wait = !hasCachedTestDevice;
		}
		
		while (wait) {
			if (!haveMadeRequest) {
				haveMadeRequest = true;
				if (ThreadingUtil.Instance.IsMainThread) {
					DoGetTestDeviceFromAndroid();
				} else {
					ThreadingUtil.Instance.RunOnUnityMainThread(delegate {
						DoGetTestDeviceFromAndroid();
					}, 0f);
				}
			}
			
			lock(lockObject) {
				// Wait releases the lock so DoGetTestDeviceFromAndroid can store the value and
				// PulseAll wakes this caller.
				System.Threading.Monitor.Wait(lockObject, 1000);
				wait = !hasCachedTestDevice;
			}
		}
		
		return cachedTestDeviceValue;
	}
	
	private static void DoGetTestDeviceFromAndroid() {
		lock(lockObject) {
			AndroidJavaClass jo = new AndroidJavaClass("com.valdarel.unityjavabridge.TestDeviceHelper");
			cachedTestDeviceValue = jo.CallStatic<bool>("isTestDevice");
			hasCachedTestDevice = true;
			System.Threading.Monitor.PulseAll(lockObject);
		}
	}

}
	
	
}
