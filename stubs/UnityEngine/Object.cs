// Stand-in for the Unity engine: Object, the base of everything the engine holds.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public partial class Object
	{
		static int lastInstanceId;

		int instanceId = Interlocked.Increment(ref lastInstanceId);
		string objectName;
		internal bool isDestroyed;

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return objectName; }
		internal virtual void SetName(string value) { objectName = value; }

		public HideFlags hideFlags { get; set; }

		internal bool IsAlive { get { return !isDestroyed; } }

		internal Object CloneObject()
		{
			Object copy = (Object)MemberwiseClone();
			copy.instanceId = Interlocked.Increment(ref lastInstanceId);
			copy.isDestroyed = false;
			return copy;
		}

		public override string ToString()
		{
			return isDestroyed ? "null" : name + " (" + GetType().FullName + ")";
		}

		public override int GetHashCode() { return instanceId; }

		public override bool Equals(object other)
		{
			Object obj = other as Object;
			if (obj == null && other != null && !(other is Object)) {
				return false;
			}
			return CompareBaseObjects(this, obj);
		}

		static bool CompareBaseObjects(Object lhs, Object rhs)
		{
			bool lhsNull = (object)lhs == null;
			bool rhsNull = (object)rhs == null;
			if (lhsNull && rhsNull) {
				return true;
			}
			if (rhsNull) {
				return !lhs.IsAlive;
			}
			if (lhsNull) {
				return !rhs.IsAlive;
			}
			return ReferenceEquals(lhs, rhs);
		}

		public static implicit operator bool(Object exists) { return !CompareBaseObjects(exists, null); }
		public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }
		public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }

		public static Object Instantiate(Object original)
		{
			return Engine.Instantiate(original, null, false, false, Vector3.zero, Quaternion.identity);
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Engine.Instantiate(original, null, true, true, position, rotation);
		}
		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}
		public static void Destroy(Object obj, float t)
		{
			if ((object)obj != null) {
				Engine.ScheduleDestroy(obj, t);
			}
		}
		public static void DestroyImmediate(Object obj)
		{
			DestroyImmediate(obj, false);
		}
		/// <summary>
		/// allowDestroyingAssets is ignored here, so an asset is destroyed like any other object;
		/// Unity refuses to destroy an asset unless the argument is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if ((object)obj != null) {
				Engine.DestroyNow(obj);
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if ((object)go == null && target is Component component) {
				go = component.gameObject;
			}
			if ((object)go != null) {
				go.transform.root.gameObject.dontDestroyOnLoad = true;
			}
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object obj in Engine.FindObjects(type)) {
				return obj;
			}
			return null;
		}
		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}
		public static Object[] FindObjectsOfType(Type type)
		{
			return new List<Object>(Engine.FindObjects(type)).ToArray();
		}
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (Object obj in Engine.FindObjects(typeof(T))) {
				found.Add((T)obj);
			}
			return found.ToArray();
		}
	}
}
