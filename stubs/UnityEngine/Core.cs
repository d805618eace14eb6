// Stand-in for the Unity engine: the object and component model (skeleton, filled in by the engine stand-in work).
namespace UnityEngine
{
	public partial class Object { }
	public partial class Component : Object { }
	public partial class Behaviour : Component { }
	public partial class MonoBehaviour : Behaviour { }
	public sealed partial class GameObject : Object { }
	public partial class Transform : Component { }
	public partial struct Vector2 { public float x, y; }
	public partial struct Vector3 { public float x, y, z; }
	public partial struct Vector4 { public float x, y, z, w; }
	public partial struct Quaternion { public float x, y, z, w; }
	public partial struct Color { public float r, g, b, a; }
	public partial struct Color32 { public byte r, g, b, a; }
	public partial struct Rect { }
}
