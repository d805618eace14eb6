/*
 * Abstract base for crash reporting and user feedback, with a lazily created process-wide instance
 * that is always an AndroidCrashHandler. Subclasses supply the platform calls that start the crash
 * manager, report exceptions, attach a log, show feedback and set user details. StackTraceType
 * tells a handler whether a trace came from managed or native code.
 */
using System;

namespace Rebar.Util
{
	public enum StackTraceType
	{
		Managed,
		Native,
	}

	public abstract class CrashHandler
	{
		public const string FeedbackFinishedNotification = "CrashHandlerFeedbackFinishedNotification";
		public const string FeedbackSubmittedKey = "FeedbackSubmittedKey";

		private static CrashHandler instance;

		public static CrashHandler Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new AndroidCrashHandler();
				}
				return instance;
			}
		}

		protected abstract void StartCrashManager(String appID);

		protected abstract void HandleExceptionNatively(String source, String message, String stackTrace, StackTraceType type);

		public abstract void SetCrashLog(String log);

		public abstract void ShowFeedback();

		public abstract void SetUserInformation(String contact, String userID);
	}
}
