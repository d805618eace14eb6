using System.Collections.Generic;
using UnityEngine;


public class CSTapjoyInit : MonoBehaviour
{
    private const string ENABLE_LOGGING_IOS = "TJC_OPTION_ENABLE_LOGGING";
    private const string ENABLE_LOGGING_ANDROID = "enable_logging";

    public string AndroidAppID = "YOUR_ANDROID_APP_ID";
    public string AndroidKey = "YOUR_ANDROID_SECRET_KEY";
    public string IOSAppID = "YOUR_IOS_APP_ID";
    public string IOSKey = "YOUR_IOS_SECRET_KEY";

    private void DoInitialization()
    {
        new GameObject("TapjoyPlugin", typeof(TapjoyPlugin), typeof(CSTapjoyMusicPauser), typeof(CSTapjoyCallbackHandler));

        #if UNITY_ANDROID
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJNI.AttachCurrentThread();
        }
        #endif

        Dictionary<string, object> tapjoyParams = new Dictionary<string, object>();
        #if UNITY_ANDROID
        if (Application.platform == RuntimePlatform.Android)
        {
            TapjoyPlugin.RequestTapjoyConnect(AndroidAppID, AndroidKey, tapjoyParams);
        }
        #endif
        #if UNITY_IPHONE
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            tapjoyParams.Add("TJC_OPTION_COLLECT_MAC_ADDRESS", "1");
            TapjoyPlugin.RequestTapjoyConnect(IOSAppID, IOSKey, tapjoyParams);
        }
        #endif
        TapjoyPlugin.GetTapPoints();
    }
}
