using System;
using System.Threading;
using Rebar.Util;
using UnityEngine;

public static class CSInMobi
{
    private static IInMobiPlugin NativePlugin;

    static CSInMobi()
    {
        #if UNITY_EDITOR
        NativePlugin = new InMobiPluginEmpty();
        #elif UNITY_ANDROID
        NativePlugin = new InMobiPluginAndroid();
        #else
        NativePlugin = new InMobiPluginEmpty();
        #endif
    }

    public static void Initialize(string appID)
    {
        NativePlugin.Initialize(appID);
    }

    public static IInMobiNativeAd CreateNativeAd(long placementID, IInMobiNativeAdListener listener)
    {
        return NativePlugin.Create(placementID, listener);
    }

    private interface IInMobiPlugin
    {
        void Initialize(String appID);
        IInMobiNativeAd Create(long placementID, IInMobiNativeAdListener listener);
    }

    private class InMobiPluginEmpty : IInMobiPlugin
    {
        public void Initialize(string id)
        {
            
        }

        public IInMobiNativeAd Create(long placementID, IInMobiNativeAdListener listener)
        {
            return new InMobiNativeAdEmpty(listener);
        }

        public class InMobiNativeAdEmpty : IInMobiNativeAd
        {
            protected IInMobiNativeAdListener Listener;

            public InMobiNativeAdEmpty(IInMobiNativeAdListener listener)
            {
                Listener = listener;
            }

            public virtual void LoadAd()
            {
                Listener.OnNativeRequestFailed("InMobi not available");
            }

            public void Pause()
            {
            }

            public void Resume()
            {
            }

            public void Bind()
            {
            }

            public void Unbind()
            {
            }

            public bool HandleClick()
            {
                return false;
            }

            public virtual string GetContent()
            {
                return String.Empty;
            }

            public void Dispose()
            {
            }
        }
    }

    #if UNITY_ANDROID

    private class InMobiPluginAndroid : IInMobiPlugin
    {
        private AndroidJavaObject _Activity;
        private bool Initialized;

        public InMobiPluginAndroid()
        {
            using (var UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                _Activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            }
        }

        public void Initialize(String appID)
        {
            if (Initialized)
            {
                return;
            }

            using (var inMobiSdk = new AndroidJavaClass("com.inmobi.sdk.InMobiSdk"))
            {
                inMobiSdk.CallStatic("init", _Activity, appID);
            }

            Initialized = true;
        }

        public void RunOnUIThread(Action action)
        {
            _Activity.Call("runOnUiThread", new AndroidJavaRunnable(action.Invoke));
        }

        public IInMobiNativeAd Create(long placementID, IInMobiNativeAdListener listener)
        {
            var nativeListener = new InMobiNativeAdListenerProxy(listener);
            AndroidJavaObject nativeAd = null;

            bool finishedSettingAd = false;
            object locker = new object();
            RunOnUIThread(() =>
            {
                try
                {
                    nativeAd = new AndroidJavaObject("com.inmobi.ads.InMobiNative", placementID, nativeListener);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                finally
                {
                    lock (locker)
                    {
                        finishedSettingAd = true;
                        Monitor.Pulse(locker);
                    }
                }
            });

            lock (locker)
            {
                while (!finishedSettingAd)
                {
                    Monitor.Wait(locker);
                }
            }

            if (nativeAd == null) return null;

            InMobiNativeAdAndroid managedNativeAd = new InMobiNativeAdAndroid(this, nativeAd);
            nativeListener.Owner = managedNativeAd;

            return managedNativeAd;
        }

        private class InMobiNativeAdListenerProxy : AndroidJavaProxy
        {
            public IInMobiNativeAdListener Target;
            public IInMobiNativeAd Owner;

            static AndroidJavaClass NativeListenerJavaClass;

            public InMobiNativeAdListenerProxy(IInMobiNativeAdListener target)
                : base(NativeListenerJavaClass)
            {
                Target = target;
            }

            static InMobiNativeAdListenerProxy()
            {
                NativeListenerJavaClass = new AndroidJavaClass("com.inmobi.ads.InMobiNative$NativeAdListener");
            }

            public void onAdLoadSucceeded(AndroidJavaObject nativeAd)
            {
                ThreadingUtil.Instance.RunOnUnityMainThread(() =>
                {
                    Target.OnNativeRequestSucceeded(Owner);
                });
            }

            public void onAdLoadFailed(AndroidJavaObject nativeAd, AndroidJavaObject status)
            {
                ThreadingUtil.Instance.RunOnUnityMainThread(() =>
                {
                    Target.OnNativeRequestFailed(status.Call<String>("getMessage"));
                });
            }

            public void onAdDismissed(AndroidJavaObject nativeAd)
            {
            }

            public void onAdDisplayed(AndroidJavaObject nativeAd)
            {
            }

            public void onUserLeftApplication(AndroidJavaObject nativeAd)
            {
            }
        }

        private class InMobiNativeAdAndroid : IInMobiNativeAd
        {
            private AndroidJavaObject NativeAd;
            private InMobiPluginAndroid Plugin;

            public InMobiNativeAdAndroid(InMobiPluginAndroid plugin, AndroidJavaObject nativeAd)
            {
                Plugin = plugin;
                NativeAd = nativeAd;
            }

            private void CallOnUIThread(String methodName)
            {
                Plugin.RunOnUIThread(() =>
                {
                    NativeAd.Call(methodName);
                });
            }

            public void LoadAd()
            {
                CallOnUIThread("load");
            }

            public String GetContent()
            {
                return NativeAd.Call<String>("getAdContent");
            }

            public void Pause()
            {
                CallOnUIThread("pause");
            }

            public void Resume()
            {
                CallOnUIThread("resume");
            }

            public void Bind()
            {
                Plugin.RunOnUIThread(() =>
                {
                    using (var window = Plugin._Activity.Call<AndroidJavaObject>("getWindow"))
                    {
                        using (var decorView = window.Call<AndroidJavaObject>("getDecorView"))
                        {
                            NativeAd.CallStatic("bind", decorView, NativeAd);
                        }
                    }
                });
            }

            public void Unbind()
            {
                Plugin.RunOnUIThread(() =>
                {
                    using (var window = Plugin._Activity.Call<AndroidJavaObject>("getWindow"))
                    {
                        using (var decorView = window.Call<AndroidJavaObject>("getDecorView"))
                        {
                            NativeAd.CallStatic("unbind", decorView);
                        }
                    }
                });
            }

            public bool HandleClick()
            {
                Plugin.RunOnUIThread(() =>
                {
                    NativeAd.Call("reportAdClickAndOpenLandingPage");
                });
                return true;
            }

            public void Dispose()
            {
                if (NativeAd != null)
                {
                    NativeAd.Dispose();
                    NativeAd = null;
                }
            }
        }
    }
    #endif
}
