/*
 * Describes the running client to the lifecycle system by wiring Aragog's pause, resume and
 * shutdown events to AppPaused, AppResumed and AppDestroyed, and by building an AppInstance from
 * the app version, device model, OS version and screen resolution. PlayerPrefs flags can replace
 * both version strings for testing.
 */
using UnityEngine;
using System;
using Rebar.Util;

namespace Rebar.Sauron
{
public class ClientLifecycleHandler : LifecycleHandler {
    public const string TestingOverrideOSPreference = "OSOverride";
	public const string TestingOverrideOSValue = "OSValue";
	public const string TestingOverrideVersionPreference = "VersionOverride";
	public const string TestingOverrideVersionValue = "VersionValue";

    public ClientLifecycleHandler() {
    }

    protected override void InitInternal() {
		Aragog.Instance.OnPause += AppPaused;
		Aragog.Instance.OnResume += AppResumed;
		Aragog.Instance.OnShutdown += AppDestroyed;
    }

    public override AppInstance GetCurrentAppInstance() {
        // The override applies only when the flag preference is exactly "true"; otherwise the
        // fixed "1.0.1" is used.
        string currentVersion = PlayerPrefs.GetString(TestingOverrideVersionPreference,"false").Equals("true") ? PlayerPrefs.GetString(TestingOverrideVersionValue) : "1.0.1";
        long appVersion = AppInstance.EncodeVersion(currentVersion);
        string deviceType = SystemInfo.deviceModel;
        string currentOSVersion = PlayerPrefs.GetString(TestingOverrideOSPreference,"false").Equals("true") ? PlayerPrefs.GetString(TestingOverrideOSValue) : GetOSVersionName();
        long osVersion = AppInstance.EncodeVersion(currentOSVersion);
        // The current resolution fills both width/height pairs of the constructor.
        return new AppInstance(appVersion, currentVersion, deviceType, osVersion, currentOSVersion, Screen.currentResolution.width, Screen.currentResolution.height, Screen.currentResolution.width, Screen.currentResolution.height);

    }

    private string GetOSVersionName() {
        // Keeps the text before the first '(' or '/', so "Android OS 10 / API-29" becomes "Android
        // OS 10 ".
        string systemInfo = SystemInfo.operatingSystem.Split('(', '/')[0];
        char[] chars = systemInfo.ToCharArray();
        int end = systemInfo.Length - 1;
        // Trailing non-digits are skipped; with no digit at all, end reaches -1 and the method
        // returns "0".
        while(end >= 0 && !Char.IsDigit(chars[end]))
        {
            end--;
        }
        for(int i=end;i >= 0;i--)
        {
            if(Char.IsDigit(chars[i]) || chars[i].Equals('.'))
            {
                continue;
            }
            else if(i == end)
            {
                return "0";
            } else
            {
                // Returns the run of digits and dots ending at end, giving "10" in the example
                // above.
                return systemInfo.Substring(i+1, end-i);
            }
        }
        // Reached when the kept text is only digits and dots, such as "10.3", which yields "0".
        return "0";
    }
}
}
