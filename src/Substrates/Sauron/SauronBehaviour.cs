using UnityEngine;
using System;
using System.Linq;
using Rebar;
using Rebar.Sauron.Util;
using Rebar.Util;
using Rebar.Analytics;

namespace Rebar.Sauron {
    public class SauronBehaviour : MonoBehaviour {

        /**
         * The encryptionKey must be the same base64 encryption key that's in the server.key file on 
         * the server. Note that it is base-64 encoded.
         */
        public string encryptionKey;

        /**
         * This should be the app-info.json file for the Android app, the iOS app, or both. Unnecessary 
         * attributes on that file will be ignored. The file has the App ID and variation ID used to send 
         * application events, as well as the list of custom events, their codes, and their parameters.
         */
        public TextAsset defaultAndroidAppConfigFile;
        public TextAsset defaultIOSAppConfigFile;

        /**
         * The Sauron App ID. This is a short unique name referring to this app on the server.
         */
        public string AppID;

        /**
         * The Sauron Build type. This is how we differentiate between the different editions of the app 
         * like DEV, BETA, and MARKET.
         */
        public string BuildType;

        /**
         * The ID for your app in the app store.
         */
        public string AppleID;

        /**
         * This is the variation ID of the iOS App ID.
         */
        public int AppVariationIDIOS;

        /**
         * This is the variation ID of the Android App ID.
         */
        public int AppVariationIDAndroid;

        /**
         * Controls whether we try to communicate with Google Analytics to record analytics events (Android)
         */
        public bool EnableGoogleAnalyticsAndroid;

        /**
         * Controls whether we try to communicate with Google Analytics to record analytics events (iOS)
         */
        public bool EnableGoogleAnalyticsiOS;

        /**
         * Controls whether we try to communicate with Facebook Analytics to record analytics events (Android)
         */
        public bool EnableFacebookAnalyticsAndroid;

        /**
         * Controls whether we try to communicate with Facebook Analytics to record analytics events (iOS)
         */
        public bool EnableFacebookAnalyticsiOS;

        /**
         * Controls whether we try to communicate with Unity Analytics to record analytics events
         */
        public bool EnableUnityAnalytics;

	public bool EnableAndroidAnalytics = true;
	public bool EnableIosAnalytics = true;

        public string GooglePushRegistrationID;

        /**
         * If this string is set, it must be the name of an existing sorting layer in Unity. 
         * It specifies which sorting layer the Concrete Ad View will render in.
         */
        [HideInInspector]
        public string ConcreteAdSortingLayer;

        /**
         * If this is not 0, it specifies which layer the Concrete Ad View will render in.
         */
        [HideInInspector]
        public int ConcreteAdLayer;

        void DoInitialization()
        {
            // Cached first so that LogReferrerDebug, reached through SubmitReferrerIfNeeded below,
            // can read the device ID.
            DeviceUID.CacheDeviceUIDNow();

            // load our cookie from previous runs
            SauronRequest.LoadCookies();

            // figure out the App Store we're running in and set the correct configuration
            // needed for Sauron
            string store = "google";
            AppStore useStore = AppStore.Google;
            int myAppVariationID = 0;
            TextAsset defaultFileToUse = null;
            
            if (store.ToLower().Equals("amazon"))
            {
                useStore = AppStore.Amazon;
            }
            
            // This code is not a good way to handle Amazon, but I'm going 
            // to leave it as it was until somebody needs to modify it to make it 
            // work for Amazon

            myAppVariationID = AppVariationIDAndroid;
            defaultFileToUse = defaultAndroidAppConfigFile;

            // Analytics setup and referrer submission are skipped unless both AppID and BuildType
            // are set. Sauron initialization below does not depend on them.
            if (!string.IsNullOrEmpty(AppID) && !string.IsNullOrEmpty(BuildType))
            {
                bool analyticsEnabled = EnableIosAnalytics;
                bool googleAnalyticsEnabled = EnableGoogleAnalyticsiOS;
                bool facebookAnalyticsEnabled = EnableFacebookAnalyticsiOS;
                googleAnalyticsEnabled = EnableGoogleAnalyticsAndroid;
                analyticsEnabled = EnableAndroidAnalytics;
                facebookAnalyticsEnabled = EnableFacebookAnalyticsAndroid;

                if (analyticsEnabled)
                {
                    // Assigned only when analytics are enabled; otherwise the analytics instance
                    // is left unassigned here.
                    AnalyticsManager.AnalyticsInstance = new CompoundAnalytics(googleAnalyticsEnabled, facebookAnalyticsEnabled, EnableUnityAnalytics);
                }

                // Check referrer
                SubmitReferrerIfNeeded();
            }
            
            if (defaultFileToUse != null)
            {
                // The variation ID is narrowed to short, so values outside -32768..32767 wrap
                // around.
                Sauron.Initialize(encryptionKey, defaultFileToUse, AppleID, 
                                  GooglePushRegistrationID, AppID, 
                                  BuildType, useStore, (short)myAppVariationID);
            }
            else
            {
                Debug.Log("No config provided. Not initializing Sauron.");
            }
            
            // if they set up a sorting layer to render concrete ads, save it
            ConcreteBannerAdapter.SortingLayerName = ConcreteAdSortingLayer;
            ConcreteBannerAdapter.GameObjectLayer = (LayerMask)ConcreteAdLayer;
        }

        public delegate bool BackPressedInterruptionListener();

        private static BackPressedInterruptionListener
            backPressedInterruptor;

        /// <summary>
        /// Returns true when no override is registered; otherwise the override decides whether
        /// escape handling proceeds.
        /// </summary>
        public static bool EscapePressedCanContinue()
        {
            return backPressedInterruptor == null
                || backPressedInterruptor();
        }

        /// <summary>
        /// Only one override is held. A new one replaces the previous one, and null clears it.
        /// </summary>
        public static void AssignBackButtonOverride(
            BackPressedInterruptionListener backButtonOverride)
        {
            backPressedInterruptor = backButtonOverride;
        }

        //This attempts to submit the referrer value read from the java code to the event stream; the Java code is
        //expected to send us the string "" if the app was not launched from the referrer, or null if no one has
        //queried for the value yet.
        private static void SubmitReferrerIfNeeded(){
            SauronBehaviour.LogReferrerDebug("In submit if needed");

            // Android-only Java bridge call. Per the contract above, an empty string means a
            // direct launch and null means there is nothing to submit yet.
            AndroidJavaClass referrerReceiver = new AndroidJavaClass("com.valdarel.unityjavabridge.InstallSourceBroadcastReceiver");
            String referrer = referrerReceiver.CallStatic<String>("consumeAndReturnReferrer");

            if (referrer != null)
            {
                SauronBehaviour.LogReferrerDebug("We do have a referrer from java="+referrer);
                String referrerString;
                if (referrer.Length == 0)
                {
                    // A direct launch is recorded with this fixed label and skips the utm parsing.
                    referrerString = "(direct) / (none)";
                }
                else
                {
                    referrerString = SauronBehaviour.GetFormattedReferrerString( referrer );
                }
                RebarAnalyticsEvents.SetReferrer( referrerString, referrer );
            }
        }

        /// <summary>
        /// Runs the submission on the Unity main thread. It calls through directly when already
        /// there and queues the call otherwise.
        /// </summary>
        public static void SubmitReferrerIfRecentlyReceived()
        {
            if(ThreadingUtil.Instance.IsMainThread)
            {
                SubmitReferrerIfNeeded();
            }
            else
            {
                ThreadingUtil.Instance.RunOnUnityMainThread(
                    delegate () { SubmitReferrerIfNeeded(); },
                    0);
            }
        }

        /// <summary>
        /// Builds "source / medium" from an '&amp;'-separated list of name=value pairs. For
        /// "utm_source=news&amp;utm_medium=email&amp;x=1" it returns "news / email". A missing key
        /// becomes "(no source)" or "(no medium)". Values are not URL-decoded.
        /// </summary>
        private static string GetFormattedReferrerString( string referrer )
        {
            SauronBehaviour.LogReferrerDebug("Get formatted="+referrer);
            if( ( referrer == null ) || referrer.Equals(String.Empty) )
            {
                return String.Empty;
            }

            var split = referrer.Split( new char[]{ '&' } );
            String utm_source = null;
            String utm_medium = null;
            foreach( var singlePair in split )
            {
                // A pair with no '=' gives an empty value. Anything after a second '=' is dropped,
                // and a repeated name keeps its last value.
                var pairSplit = singlePair.Split( new char[]{ '=' } );
                String name = pairSplit[0];
                String value = null;
                if( pairSplit.Length < 2 )
                {
                    value = String.Empty;
                }
                else
                {
                    value = pairSplit[1];
                }
                if( name.Equals( "utm_source" ) )
                {
                    utm_source = value;
                }
                else if( name.Equals("utm_medium" ) )
                {
                    utm_medium = value;
                }
            }
            if( utm_source == null )
            {
                utm_source = "(no source)";
            }
            if( utm_medium == null )
            {
                utm_medium = "(no medium)";
            }
            return (utm_source + " / " + utm_medium);
        }

        /// <summary>
        /// Logs only when the cached device ID equals one of the listed IDs. On other devices, or
        /// before any ID is cached, the message is dropped.
        /// </summary>
        public static void LogReferrerDebug(String message)
        {
            DeviceUID cachedID = DeviceUID.GetCachedDeviceUID ();
            if (cachedID != null) {
                if (cachedID.ID != null) {
                    if (cachedID.ID.Equals ("androidAdID:00000000-0000-4000-8000-000000000001") ||
                        cachedID.ID.Equals ("androidAdID:00000000-0000-4000-8000-000000000002") ||
                        cachedID.ID.Equals ("androidAdID:00000000-0000-4000-8000-000000000003")){
                                Debug.Log("REF DEBUG(UNITY): "+message);
                    }
                }
            }
        }
    }
} 
