// Temporary stand-in for members of the engine core that the rest of the engine stand-in uses (removed when the core is merged).
using System;

namespace UnityEngine
{
	public partial class AsyncOperation { }
	public partial struct RaycastHit { }

	public partial class Application
	{
		public static string persistentDataPath { get { throw new NotImplementedException(); } }
	}

	public partial class Component
	{
		public GameObject gameObject { get { throw new NotImplementedException(); } }
		public Transform transform { get { throw new NotImplementedException(); } }
	}

	public partial struct Vector2
	{
		public Vector2(float x, float y) { throw new NotImplementedException(); }
	}

	public partial struct Vector3
	{
		public Vector3(float x, float y, float z) { throw new NotImplementedException(); }
	}

	public partial struct Color
	{
		public static Color white { get { throw new NotImplementedException(); } }
	}

	public partial struct Rect
	{
		public Rect(float x, float y, float width, float height) { throw new NotImplementedException(); }
	}

	public partial class Object
	{
		public static T[] FindObjectsOfType<T>() where T : Object { throw new NotImplementedException(); }
		public string name { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	}

	public partial class Component
	{
		public bool CompareTag(string tag) { throw new NotImplementedException(); }
	}

	public partial class Transform
	{
		public Vector3 position { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public Quaternion rotation { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	}

	public partial struct Color
	{
		public Color(float r, float g, float b, float a) { throw new NotImplementedException(); }
	}

	public partial struct Bounds
	{
		public Bounds(Vector3 center, Vector3 size) { throw new NotImplementedException(); }
	}

	public partial struct Plane
	{
		public Plane(Vector3 inNormal, float d) { throw new NotImplementedException(); }
	}

	public partial struct Ray
	{
		public Ray(Vector3 origin, Vector3 direction) { throw new NotImplementedException(); }
	}

	public partial struct Matrix4x4
	{
		public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;
	}
}
