// Stand-in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJNI): no device is here, so calls answer plain values, or a C# stand-in of the Java class does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public struct jvalue
	{
		public IntPtr l;
	}

	// A Java class answers through a C# class of the same full name (a stand-in the game ships) where there is one, else with plain values.
	public class AndroidJavaObject : IDisposable
	{
		static readonly Dictionary<string, Type> standIns = new Dictionary<string, Type>();

		Type m_Class;
		object m_Target;

		public AndroidJavaObject(string className, params object[] args)
		{
			m_Class = StandIn(className);
			if (m_Class != null && !m_Class.IsAbstract) {
				m_Target = Activator.CreateInstance(m_Class, args);
			}
		}

		protected AndroidJavaObject() { }

		protected AndroidJavaObject(string className, bool classOnly)
		{
			m_Class = StandIn(className);
		}

		public void Call(string methodName, params object[] args)
		{
			Invoke(m_Target, methodName, args);
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			return Convert<ReturnType>(Invoke(m_Target, methodName, args));
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Invoke(null, methodName, args);
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			return Convert<ReturnType>(Invoke(null, methodName, args));
		}

		/// <summary>
		/// Does nothing here, whereas Unity's Dispose releases the reference to the Java object.
		/// </summary>
		public void Dispose() { }

		object Invoke(object target, string methodName, object[] args)
		{
			if (m_Class == null) {
				return null;
			}
			BindingFlags flags = BindingFlags.Public | (target == null ? BindingFlags.Static : BindingFlags.Instance);
			foreach (MethodInfo method in m_Class.GetMethods(flags)) {
				// A method is matched only by name and argument count, and the first match is
				// taken; if nothing matches, the result is null rather than the exception Unity
				// raises for a missing Java method.
				if (method.Name == methodName && method.GetParameters().Length == (args == null ? 0 : args.Length)) {
					return method.Invoke(target, args);
				}
			}
			return null;
		}

		static ReturnType Convert<ReturnType>(object result)
		{
			if (result == null) {
				return Answer<ReturnType>();
			}
			if (typeof(ReturnType) == typeof(AndroidJavaObject) && !(result is AndroidJavaObject)) {
				return (ReturnType)(object)new AndroidJavaObject { m_Class = result.GetType(), m_Target = result };
			}
			return (ReturnType)result;
		}

		static Type StandIn(string className)
		{
			lock (standIns) {
				Type type;
				if (!standIns.TryGetValue(className, out type)) {
					foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
						type = assembly.GetType(className.Replace('$', '+'), false);
						if (type != null) {
							break;
						}
					}
					standIns[className] = type;
				}
				return type;
			}
		}

		internal static T Answer<T>()
		{
			if (typeof(T) == typeof(string)) {
				return (T)(object)string.Empty;
			}
			if (typeof(T) == typeof(AndroidJavaObject)) {
				return (T)(object)new AndroidJavaObject();
			}
			if (typeof(T).IsArray) {
				return (T)(object)Array.CreateInstance(typeof(T).GetElementType(), 0);
			}
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className, true) { }
	}

	public static class AndroidJNI
	{
		/// <summary>
		/// Each call here returns zero, IntPtr.Zero, an empty string or its own argument unchanged,
		/// and none reaches a Java VM as Unity's AndroidJNI does.
		/// </summary>
		public static int AttachCurrentThread() { return 0; }
		public static int DetachCurrentThread() { return 0; }
		public static void ExceptionClear() { }
		public static void ExceptionDescribe() { }
		public static IntPtr ExceptionOccurred() { return IntPtr.Zero; }
		public static IntPtr FindClass(string name) { return IntPtr.Zero; }
		public static IntPtr NewGlobalRef(IntPtr obj) { return obj; }
		public static void DeleteLocalRef(IntPtr obj) { }
		public static IntPtr NewStringUTF(string bytes) { return IntPtr.Zero; }
		public static IntPtr GetStaticMethodID(IntPtr clazz, string name, string sig) { return IntPtr.Zero; }
		public static string CallStaticStringMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) { return string.Empty; }
	}
}

namespace com.unity3d.player
{
	// Unity's Android player as the Java side reaches back into the game: a message to a named GameObject.
	public static class UnityPlayer
	{
		public static void UnitySendMessage(string gameObjectName, string methodName, string message)
		{
			UnityEngine.GameObject target = UnityEngine.GameObject.Find(gameObjectName);
			if (target != null) {
				target.SendMessage(methodName, message, UnityEngine.SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
