/*
 * Extensions that set a sorting layer, set a layer, or shift the sorting order on a GameObject and
 * each of its descendants. Inactive objects are included.
 */
using UnityEngine;

namespace Rebar.Sauron
{
	public static class GameObjectExtensions
	{
		public static void SetSortingLayerRecursively(this GameObject gameObject, string sortingLayerName)
		{
			foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>(true))
			{
				renderer.sortingLayerName = sortingLayerName;
			}
		}

		public static void SetLayerRecursively(this GameObject gameObject, int layer)
		{
			foreach (Transform child in gameObject.GetComponentsInChildren<Transform>(true))
			{
				child.gameObject.layer = layer;
			}
		}

		public static void AdjustSortingOrderRecursively(this GameObject gameObject, int baseSortingOrder)
		{
			foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>(true))
			{
				// Adds to each renderer's existing order rather than setting it, so calling this
				// twice shifts the order twice.
				renderer.sortingOrder += baseSortingOrder;
			}
		}
	}
}
