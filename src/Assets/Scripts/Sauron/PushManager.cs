/*
 * Keeps the server's push registration in step with the Android device token by adding register or
 * unregister parameters to session-control requests. Initialize builds the single instance, which
 * subscribes to session-control responses and, when given an ID, asks the Java bridge to register
 * and then polls it each frame until a token appears. Two flags decide what AddSNSTokenParameters
 * adds to the next request. A successful response clears both flags and saves the token and app
 * version to PlayerPrefs, so a later launch with the same version and token does not register
 * again. SetPushesEnabled and Unregister change the flags between requests.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

using Rebar.Util;
namespace Rebar.Sauron
{
    public class PushManager
    {

        /// <summary>
        /// Set by the constructor and null until Initialize runs, which AddSNSTokenParameters
        /// checks before reading the flags.
        /// </summary>
        public static PushManager Instance { get; private set; }


        /// <summary>
        /// PlayerPrefs keys holding the app version and the token last confirmed by a successful
        /// server response.
        /// </summary>
        private const string LastReportedTokenForAppVersion = "LastReportedTokenForAppVersion";
        private const string LastReportedToken = "LastReportedToken";

        private bool needsToRegisterFromSessionController;
        private bool needsToUnregisterFromSessionController;
        private string token;

        private PushManager( string googleRegistrationID )
        {
            Instance = this;
            // Subscribes to session-control responses so a success can clear the pending flags and
            // save the reported token.
            NotificationCenter.DefaultCenter.AddObserver(SessionControlFinished, Sauron.SessionControlResponseNotification, null);
            if (!String.IsNullOrEmpty(googleRegistrationID))
            {
                RegisterForPushNotifications(googleRegistrationID);
            }
        }

        internal static void Initialize(string googleRegistrationID)
        {
            new PushManager( googleRegistrationID );
        }

        private void RegisterForPushNotifications(string googleRegistrationID)
        {
            // A new app version, or the empty default on first launch, makes the next request
            // register.
            needsToRegisterFromSessionController = NeedsAndroidRegistration();
            // When pushes are turned off, the next request asks the server to unregister.
            needsToUnregisterFromSessionController = !ArePushesEnabled();
            AndroidJavaClass bridge = new AndroidJavaClass("com.valdarel.unityjavabridge.GcmBridge");
            AndroidJavaObject gcmBridge = bridge.CallStatic<AndroidJavaObject>("getInstance");
            // The token does not come back from this call; it is read by polling in
            // CheckForAndroidToken.
            gcmBridge.Call("register", needsToRegisterFromSessionController, googleRegistrationID);
            // This is needed because there doesn't appear have an appropriate place to hook into Unity's methods to recieve
            // this information from the java code.
            // And we need to get information back from the java side into Unity.
            // Granted, we could modify it at the native level, but it should be better to
            // keep it all at the Unity level.
            ThreadingUtil.Instance.RunOnUnityMainThread(this.CheckForAndroidToken(), 0f);
        }

        /// <summary>
        /// Coroutine that asks the bridge for the registration ID once per frame until it is
        /// non-empty. It keeps looping for as long as the bridge returns an empty ID.
        /// </summary>
        private IEnumerator CheckForAndroidToken()
        {
            bool receivedToken = false;

                AndroidJavaClass bridge = new AndroidJavaClass("com.valdarel.unityjavabridge.GcmBridge");
                AndroidJavaObject gcmBridge = bridge.CallStatic<AndroidJavaObject>("getInstance");
                while (!receivedToken)
                {
                    token = gcmBridge.Call<string>("getRegistrationID");
                    if (!String.IsNullOrEmpty(token))
                    {
                        receivedToken = true;
                        // A token that differs from the saved one forces registration even when
                        // the app version is unchanged, for example after the device token
                        // rotates.
                        if (!token.Equals(PlayerPrefs.GetString(PushManager.LastReportedToken, String.Empty)))
                        {
                            needsToRegisterFromSessionController = true;
                        }
                    }
                    yield return null;
                }
            yield return null;
        }

        private bool NeedsAndroidRegistration()
        {
            if (!AppVersion.VersionNumber.Equals(PlayerPrefs.GetString(PushManager.LastReportedTokenForAppVersion, String.Empty)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A "success" result clears both flags and saves the token and version. Any other
        /// non-empty result is logged and leaves the flags set, so the next request tries again. An
        /// empty or missing result clears only the unregister flag.
        /// </summary>
        private void SessionControlFinished(Notification note)
        {
            string result = note.UserInfo.Get<string, string, object>(Sauron.SNSResultKey, null);
            if (!String.IsNullOrEmpty(result))
            {
                if (result.Equals("success")) {
                    needsToRegisterFromSessionController = false;
                    needsToUnregisterFromSessionController = false;

                    // The PlayerPrefs writes are queued to the main thread because PlayerPrefs is
                    // a Unity API.
                    ThreadingUtil.Instance.RunOnUnityMainThread(() =>
                        {
                            PlayerPrefs.SetString(PushManager.LastReportedTokenForAppVersion, AppVersion.VersionNumber);
                            // Saves the token last read from the bridge, which
                            // CheckForAndroidToken compares against on the next launch.
                            PlayerPrefs.SetString(PushManager.LastReportedToken, token);
                        }, 0f);
                } else
                {
                    Sauron.Instance.LogError("Error while registering SNS Token: " + result);
                }
            }
            else
            {
                needsToUnregisterFromSessionController = false;
            }
        }

        public bool HasRemoteNotifications()
        {
            AndroidJavaClass bridge = new AndroidJavaClass("com.valdarel.unityjavabridge.GcmBridge");
            AndroidJavaObject gcmBridge = bridge.CallStatic<AndroidJavaObject>("getInstance");
            return gcmBridge.Call<bool>("hasRemoteNotifications");
        }

        public string ConsumeRemoteNotificationAndGetAction()
        {
            // Returns null when nothing is pending; otherwise the bridge consumes the notification
            // and returns its action string.
            if (!HasRemoteNotifications())
            {
                return null;
            }

                AndroidJavaClass bridge = new AndroidJavaClass("com.valdarel.unityjavabridge.GcmBridge");
                AndroidJavaObject gcmBridge = bridge.CallStatic<AndroidJavaObject>("getInstance");
            return gcmBridge.Call<string>("consumeRemoteNotificationsAndGetAction");
        }

        public void Unregister()
        {
            // The bridge call is queued, but the flag is set at once, so the next request already
            // carries unregisterSNS.
            ThreadingUtil.Instance.RunOnUnityMainThread(()=>
                {
                    AndroidJavaClass bridge = new AndroidJavaClass("com.valdarel.unityjavabridge.GcmBridge");
                    AndroidJavaObject gcmBridge = bridge.CallStatic<AndroidJavaObject>("getInstance");
                    gcmBridge.Call("unregister");
                }, 0f );
            needsToUnregisterFromSessionController = true;
        }
        
        /// <summary>
        /// Registration wins over unregistration, and nothing is added when there is no instance or
        /// neither condition holds. If serverParameters already contains the key, Dictionary.Add
        /// throws.
        /// </summary>
        internal static void AddSNSTokenParameters(Dictionary<string, string> serverParameters)
        {
            if (Instance != null)
            {
                if (Instance.needsToRegisterFromSessionController && Instance.ArePushesEnabled() && !String.IsNullOrEmpty(Instance.token))
                {
                    serverParameters.Add("registerSNSWithToken", Instance.token);
                }
                else if (Instance.needsToUnregisterFromSessionController)
                {
                    serverParameters.Add("unregisterSNS", "true");
                }
            }
        }

        public bool ArePushesEnabled()
        {
            // The setting is stored as a string, and a missing key counts as enabled. Any stored
            // value other than "true" counts as disabled.
            return PlayerPrefs.GetString("PushesEnabled", "true").Equals("true");
        }

        public void SetPushesEnabled(bool enabled)
        {
            PlayerPrefs.SetString("PushesEnabled", enabled ? "true" : "false");
            // Disabling unregisters and cancels any pending registration. Enabling queues
            // registration with the token already held.
            if (!enabled)
            {
                Unregister();
                needsToRegisterFromSessionController = false;
            }
            else
            {
                needsToRegisterFromSessionController = true;
                needsToUnregisterFromSessionController = false;
            }
        }


    }
}
