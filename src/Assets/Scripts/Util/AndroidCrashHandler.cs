/*
 * Forwards crash-reporting calls to a Java class through static calls: starting the manager,
 * logging exceptions, setting a description and user details, and opening a feedback form.
 * Exceptions raised off the Unity main thread are handed to that thread before the Java call is
 * made.
 */
using System;
using UnityEngine;

namespace Rebar.Util
{
	internal class AndroidCrashHandler : CrashHandler
	{
		private AndroidJavaClass crashReporting;
		
		public AndroidCrashHandler()
		{
			crashReporting = new AndroidJavaClass( "com.valdarel.unityjavabridge.CrashReporting" );
		}
		
		protected override void StartCrashManager( String appID )
		{
			crashReporting.CallStatic( "startCrashReportingManager", appID );
		}
		
		/// <summary>
		/// On the main thread the exception is sent at once; otherwise it is queued with a zero
		/// delay, so the native log happens after this method returns.
		/// </summary>
		protected override void HandleExceptionNatively( String source, String message, String stackTrace, StackTraceType type )
		{
			if( ThreadingUtil.Instance.IsMainThread )
			{
				SendExceptionToNative( source, message, stackTrace, type );
			}
			else
			{
				ThreadingUtil.Instance.RunOnUnityMainThread( delegate {
					SendExceptionToNative( source, message, stackTrace, type );
				}, 0f );
			}	
		}
		
		private void SendExceptionToNative( String source, String message, String stackTrace, StackTraceType stackTraceType )
		{
			// The stack trace type crosses to Java as its integer value.
			crashReporting.CallStatic( "logUnhandledException", source, message, stackTrace, (int) stackTraceType );
		}
		
		public override void SetCrashLog( String log )
		{
			crashReporting.CallStatic( "setDescription", log );
		}
		
		public override void ShowFeedback()
		{
			// The one-shot callback's handle is passed to Java, and the callback posts
			// FeedbackFinishedNotification. A "result" of 1 means submitted; any other value, or a
			// missing key (default 0), means not submitted.
			crashReporting.CallStatic( "startFeedbackForm", Aragog.Instance.RegisterOneShotCallback( delegate(System.Collections.Generic.Dictionary<string, object> result) {
				bool feedbackWasSubmitted = result.Get( "result", 0 ) == 1;
				NotificationCenter.DefaultCenter.PostNotification( FeedbackFinishedNotification, this, new System.Collections.Generic.Dictionary<string, object>{
		            {FeedbackSubmittedKey, feedbackWasSubmitted}
		        });
			} ));
		}
		
		public override void SetUserInformation( String contact, String userID )
		{
			crashReporting.CallStatic( "setUserInformation", contact, userID );
		}
	}
}
