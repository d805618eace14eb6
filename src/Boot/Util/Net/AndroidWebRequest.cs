/*
 * Sends a request by handing a JSON string to a static Java method through JNI and returning the
 * string it gives back. The Java class reference and method ID are looked up once, on the Unity
 * main thread, and cached in static fields shared by every instance. SendRequest triggers that
 * lookup on first use, then attaches the calling thread to the JVM for the call and detaches it
 * afterwards unless it is the main thread.
 */
using System;
using System.Threading;
using UnityEngine;
using Environment = System.Environment;

namespace Rebar.Util.Net
{
    /// <summary>A concrete implementation of a WebRequest for the Android platform, which uses
    /// Java code and JNI to GET from and POST to an HTTP server.</summary>
    internal class AndroidWebRequest : PluginWebRequest
    {
        /// <summary>
        /// Global reference to the Java class, so it stays valid across threads and calls; zero
        /// until the class lookup succeeds.
        /// </summary>
        private static IntPtr webRequestClass;
        private static IntPtr androidSendRequestMethodID;
    
        /// <summary>Create an AndroidWebRequest</summary>
        /// <param name="requestUri">The URI to be used when making the request</param>
        public AndroidWebRequest(string requestUri)
            : base(requestUri)
        {
        }

        protected override string SendRequest(string jsonData)
        {
            // Zero means the class lookup has not yet succeeded, so it is attempted again here.
            if (webRequestClass == IntPtr.Zero)
            {
                Initialize();
            }
            // JNI calls need the current thread attached to the JVM; threads other than the main
            // thread are detached again below.
            AndroidJNI.AttachCurrentThread();
            try
            {
                // Clears any pending Java exception so the ExceptionOccurred checks below report
                // only failures from this call.
                AndroidJNI.ExceptionClear();
                // Send the JSON object to Java
                IntPtr jsonString = AndroidJNI.NewStringUTF(jsonData);
                if (AndroidJNI.ExceptionOccurred() != IntPtr.Zero)
                {
                    Debug.LogError("Unable to create java version of json string");
                    AndroidJNI.ExceptionDescribe();
                    return null;
                }

                // One-element argument array whose l slot carries the Java string reference,
                // matching the method's single String parameter.
                jvalue[] arguments = new jvalue[1];
                arguments[0].l = jsonString;
                string jsonResponse = AndroidJNI.CallStaticStringMethod(webRequestClass, androidSendRequestMethodID, arguments);
                if (AndroidJNI.ExceptionOccurred() != IntPtr.Zero)
                {
                    Debug.LogError("Exception calling androidSendRequest");
                    AndroidJNI.ExceptionDescribe();
                }

                // Releases the local reference to the Java string, which would otherwise stay in
                // the thread's local reference table.
                AndroidJNI.DeleteLocalRef(jsonString);

                if (!ThreadingUtil.Instance.IsMainThread)
                {
                    AndroidJNI.DetachCurrentThread();
                }

                // If we got here, we can return the new JSON object back to the app
                return jsonResponse;
            }
            catch (Exception ex)
            {
                Debug.Log("Caught exception while making a web request on Android. Ignoring exception and failing the request.");
                Debug.LogError(ex);
            }
            // Reached only after an exception was caught, so callers get null for a failed
            // request.
            return null;
        }

        /// <summary>
        /// Initializes the Java class and method bindings used to send requests.
        /// </summary>
        private static void Initialize()
        {
            if (webRequestClass == IntPtr.Zero)
            {
                // The lookup is done on the Unity main thread: called there it runs directly;
                // otherwise it is queued there and this thread blocks on the event until the
                // lookup has finished, whether or not it succeeded.
                if (ThreadingUtil.Instance.IsMainThread)
                {
                    DoMainThreadInitialization();
                }
                else
                {
                    ManualResetEvent waitLock = new ManualResetEvent(false);
                    ThreadingUtil.Instance.RunOnUnityMainThread(delegate()
                    {
                        DoMainThreadInitialization();
                        waitLock.Set();
                    });
                    waitLock.WaitOne();
                }
            }
        }

        private static void DoMainThreadInitialization()
        {
            // Checked again because a queued call may run after another call has already set the
            // class.
            if (webRequestClass == IntPtr.Zero)
            {
                AndroidJNI.ExceptionClear();
                IntPtr tempWebRequestClass = AndroidJNI.FindClass("com/valdarel/unityjavabridge/WebRequest");
                if (AndroidJNI.ExceptionOccurred() != IntPtr.Zero)
                {
                    Debug.LogError("Exception occurred while finding WebRequest class");
                    AndroidJNI.ExceptionDescribe();
                    return;
                }
                if (tempWebRequestClass == IntPtr.Zero)
                {
                    Debug.LogError("WebRequest class ref is null despite no exception");
                    return;
                }
                // FindClass returns a local reference valid only in the current JNI frame; the
                // global reference is what gets cached.
                webRequestClass = AndroidJNI.NewGlobalRef(tempWebRequestClass);
                AndroidJNI.DeleteLocalRef(tempWebRequestClass);   // So we don't leak a ref
                
                // The signature takes one java.lang.String and returns a java.lang.String.
                androidSendRequestMethodID = AndroidJNI.GetStaticMethodID(webRequestClass, "androidSendRequest", "(Ljava/lang/String;)Ljava/lang/String;");
                if (AndroidJNI.ExceptionOccurred() != IntPtr.Zero)
                {
                    Debug.LogError("Exception occurred while finding androidSendRequest method");
                    AndroidJNI.ExceptionDescribe();
                    return;
                }
                if (androidSendRequestMethodID == IntPtr.Zero)
                {
                    Debug.LogError("androidSendRequest MethodID is null despite no exception");
                    return;
                }
            }
        }
    }
}
