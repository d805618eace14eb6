// Stand-in for the Unity engine: Debug, writing to the console and raising Application.logMessageReceived.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>
		/// This is always false here, whatever the build.
		/// </summary>
		public static bool isDebugBuild { get { return false; } }

		static void Write(LogType type, string message, string stackTrace)
		{
			if (Engine.LogToConsole) {
				Console.Error.WriteLine(type == LogType.Log ? message : "[" + type + "] " + message);
			}
			Application.CallLogCallback(message, stackTrace ?? "", type);
		}

		static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		public static void Log(object message) { Write(LogType.Log, Text(message), null); }
		public static void LogWarning(object message) { Write(LogType.Warning, Text(message), null); }
		public static void LogError(object message) { Write(LogType.Error, Text(message), null); }

		public static void LogException(Exception exception) { LogException(exception, null); }
		public static void LogException(Exception exception, Object context)
		{
			// The context object is ignored, and the console shows only the exception's type name
			// and message.
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.ToString());
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
	}
}
