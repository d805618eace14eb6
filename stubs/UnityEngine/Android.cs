// Stand-in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy, AndroidJNI): no device is here, so calls answer plain values.
using System;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public struct jvalue
	{
		public bool z;
		public byte b;
		public char c;
		public short s;
		public int i;
		public long j;
		public float f;
		public double d;
		public IntPtr l;
	}

	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }

		protected AndroidJavaObject() { }

		public void Call(string methodName, params object[] args) { }

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			return Answer<ReturnType>();
		}

		public void CallStatic(string methodName, params object[] args) { }

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			return Answer<ReturnType>();
		}

		public FieldType Get<FieldType>(string fieldName)
		{
			return Answer<FieldType>();
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			return Answer<FieldType>();
		}

		public void Dispose() { }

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
		public AndroidJavaClass(string className) { }
	}

	public class AndroidJavaProxy
	{
		public readonly AndroidJavaClass javaInterface;

		public AndroidJavaProxy(AndroidJavaClass javaInterface)
		{
			this.javaInterface = javaInterface;
		}
	}

	public static class AndroidJNI
	{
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
