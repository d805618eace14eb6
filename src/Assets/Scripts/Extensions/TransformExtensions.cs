using UnityEngine;

namespace Rebar.Util
{
    public static class TransformExtensions
    {
        public static Vector3 GetRelativePosition(this Transform t, Transform relative)
        {
            return t.position - relative.position;
        }

        public static void SetRelativePosition(this Transform t, Transform relative, Vector3 position)
        {
            t.position = position + relative.position;
        }

        /// <summary>
        /// Checks whether a Transform exists within a Camera's frustum (if it is within view).
        /// </summary>
        public static bool IsInCameraFrustum(this Transform t, Camera camera)
        {
            return VectorUtilities.IsInCameraFrustum(t.position, camera);
        }

        /// <summary>
        /// Checks whether a Transform exists within a given frustum (if it is within view).
        /// </summary>
        public static bool IsInFrustum(this Transform t, Vector3 frustumPosition, Quaternion frustumRotation,
            Vector3 frustumScale, float fov, float aspectRatio, float nearPlane, float farPlane)
        {
            return VectorUtilities.IsInFrustum(t.position, frustumPosition, frustumRotation, frustumScale,
                fov, aspectRatio, nearPlane, farPlane);
        }

        /// <summary>
        /// Checks whether a Transform exists within another Transform's frustum (if it is within view).
        /// </summary>
        public static bool IsInFrustum(this Transform t, Transform frustumTransform, float fov = 60f, float aspectRatio = 1f,
            float nearPlane = 0.3f, float farPlane = 1000f)
        {
            return IsInFrustum(t, frustumTransform.position, frustumTransform.rotation, frustumTransform.localScale,
                fov, aspectRatio, nearPlane, farPlane);
        }
        
        /// <summary>
        /// Copies another transform's properties, preserving child hierarchy and parent.
        /// </summary>
        public static void CopyFrom(this Transform t, Transform other)
        {
            t.localScale = other.localScale;
            t.rotation = other.rotation;
            t.position = other.position;
        }

        /// <summary>
        /// Replaces this Transform with another Transform, copying properties and preserving child hierarchy and parent.
        /// </summary>
        /// <param name="other">Transform to copy from</param>
        /// <param name="destroyOther">If true, the GameObject of other will be destroyed after this operation</param>
        public static void Replace(this Transform t, Transform other, bool destroyOther = true)
        {
            t.SetParent(other.parent, false);
            t.CopyFrom(other);
            t.SetSiblingIndex(other.GetSiblingIndex());
            if (destroyOther)
                Object.Destroy(other.gameObject);
        }

		public static void FixInClippingArea(this RectTransform t)
		{
			if ( t )
			{
				Vector2 anchoredPosition = t.anchoredPosition;
				// simulate change
				t.anchoredPosition += UnityEngine.Vector2.one;
				// set and update correct
				t.anchoredPosition = anchoredPosition;
			}
		}
    }
}
