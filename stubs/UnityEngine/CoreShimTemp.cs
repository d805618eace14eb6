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
}
