// Stand-in for Unity's physics (Physics, Collider, LayerMask): there is no physics scene, so a raycast hits nothing.
namespace UnityEngine
{
	public struct LayerMask
	{
		private static readonly string[] builtinLayers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

		private int mask;

		public static implicit operator int(LayerMask mask)
		{
			return mask.mask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask result;
			result.mask = intVal;
			return result;
		}

		/// <summary>
		/// Only the built-in layer names are known here, so a layer named in the project settings
		/// gives -1, where Unity returns its index.
		/// </summary>
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) {
				return -1;
			}
			return System.Array.IndexOf(builtinLayers, layerName);
		}

		public static int GetMask(params string[] layerNames)
		{
			int result = 0;
			foreach (string name in layerNames) {
				int layer = NameToLayer(name);
				if (layer != -1) {
					result |= 1 << layer;
				}
			}
			return result;
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class CharacterController : Collider
	{
		/// <summary>
		/// Move here just adds motion to the position, with no collision, and returns nothing;
		/// Unity's Move stops at colliders and returns CollisionFlags.
		/// </summary>
		public void Move(Vector3 motion)
		{
			transform.position = transform.position + motion;
		}
	}

	public static class Physics
	{
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default(RaycastHit);
			return false;
		}
	}
}
