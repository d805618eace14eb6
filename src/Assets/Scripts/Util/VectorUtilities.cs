using System;
using System.Globalization;
using UnityEngine;

namespace Rebar.Util
{
    public static class VectorUtilities
    {
        /// <summary>
        /// Returns the lowest distance from the point to ANY point on the segment.
        /// </summary>
        public static float DistanceFromPointToSegment(Vector3 s1, Vector3 s2, Vector3 p)
        {
            // Shifts so that s1 is the origin. Vectors are structs, so the caller's values are
            // unaffected.
            s2 -= s1;
            p -= s1;

            // A zero-length segment is treated as the point s1.
            if (Mathf.Approximately(s2.sqrMagnitude, 0))
                return p.magnitude;

            Vector3 dir = s2.normalized;
            float d = Vector3.Dot(dir, p);
            // d is how far p projects along the segment. d < 0 lies before s1, and d² > length²
            // lies past s2 (d is non-negative there), so no square root is needed.
            if (d < 0)
            {
                return p.magnitude;
            }
            else if (d * d > s2.sqrMagnitude)
            {

                Vector3 distToS2 = s2 - p;
                return distToS2.magnitude;
            }
            else
                return (dir * d - p).magnitude;
        }

        /// <summary>
        /// Intersection of the line through p1 and p2 with the line through p3 and p4.
        /// </summary>
        /// <returns>Point of intersection, or null if it does not exist.</returns>
        public static Vector2? FindIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4)
        {
            var xDiff = p1 - p2;
            var yDiff = p3 - p4;
            // This is the 2D cross product of the directions. Near zero means parallel or
            // coincident lines, which have no single intersection.
            var res = xDiff.x * yDiff.y - xDiff.y * yDiff.x;
            if (Mathf.Approximately(res, 0))
                return null;

            // The lines are unbounded, so the point may lie outside both segments. (0,0)-(2,2) and
            // (0,2)-(2,0) give res -8, d 0, d1 -4 and the point (1,1).
            var d = p1.x * p2.y - p1.y * p2.x;
            var d1 = p3.x * p4.y - p3.y * p4.x;
            return new Vector2((yDiff.x * d - xDiff.x * d1) / res, (d * yDiff.y - d1 * xDiff.y) / res);
        }

        public static Boolean TryParse(String vectorInStr, out Vector3 result)
        {
            // Commas and spaces both separate values, and tokens after the third are ignored. A
            // null string throws.
            var each = vectorInStr.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (each.Length < 3 || !TryParseFloat(each[0], out result.x) ||
                !TryParseFloat(each[1], out result.y) || !TryParseFloat(each[2], out result.z))
            {
                // Fields parsed before a failure are discarded, so a failed parse always yields
                // zero.
                result = Vector3.zero;
                return false;
            }
            return true;
        }

        private static Boolean TryParseFloat(String s, out float result)
        {
            var styles = NumberStyles.Any;
			// Invariant culture makes '.' the decimal point whatever the device locale.
			return Single.TryParse(s, styles, CultureInfo.InvariantCulture.NumberFormat, out result);
        }

        public static Boolean TryParse(String vectorInStr, out Vector2 result)
        {
            var each = vectorInStr.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (each.Length < 2 || !TryParseFloat(each[0], out result.x) || !TryParseFloat(each[1], out result.y))
            {
                result = Vector2.zero;
                return false;
            }

            return true;
        }

        public static Vector2 Perpendicular(Vector2 v)
        {
            // Rotates 90° clockwise: (1, 0) becomes (0, -1).
            return new Vector2(v.y, -v.x);
        }

        public static Boolean CompareEquality(Vector3 a, Vector3 b, float precision = 0.0001f)
        {
            // precision bounds the squared distance, so the default 0.0001 accepts points closer
            // than 0.01.
            return Vector3.SqrMagnitude(a - b) < precision;
        }

        /// <summary>
        /// Checks whether a Point exists within a given view frustum's clipping area (is within bounds to produce and be visible by a Camera):
        /// </summary>
        /// <param name="point">Point to check.</param>
        /// <param name="frustumPosition">Position of frustum origin.</param>
        /// <param name="frustumRotation">Rotation of frustum direction.</param>
        /// <param name="frustumScale">Scale of frustum to preserve any Transform scale applied to it.</param>
        /// <param name="fov">FOV (if perspective).</param>
        /// <param name="aspectRatio">Aspect ratio (if perspective).</param>
        /// <param name="nearPlane">Near View Distance.</param>
        /// <param name="farPlane">Far/Culling Distance.</param>
        public static bool IsInFrustum(Vector3 point, Vector3 frustumPosition, Quaternion frustumRotation, 
            Vector3 frustumScale, float fov, float aspectRatio, float nearPlane, float farPlane)
        {
            // Perspective projection of the frustum:
            var projection = Matrix4x4.Perspective(fov, aspectRatio, nearPlane, farPlane);

            // But cameras necessitate a RIGHT-HANDED view matrix.
            frustumScale.z = -frustumScale.z;
            var lookAt = Matrix4x4.TRS(frustumPosition, frustumRotation, frustumScale).inverse;

            // Unity's frustum planes face inward. The point must be strictly on the positive side
            // of all six, so a point on a boundary counts as outside.
            Plane[] fp = GeometryUtility.CalculateFrustumPlanes(projection * lookAt);
            
            for (int i = 0; i < fp.Length; i ++)
            {
                if (!fp[i].GetSide(point))
                    return false;
            }
            return true;
        }
        
        /// <summary>
        /// Checks whether a Point exists within a given Camera's view frustum:
        /// </summary>
        public static bool IsInCameraFrustum(this Vector3 point, Camera camera)
        {
            // Viewport z is the distance from the camera in world units, which is why it is
            // compared with the clip planes. All bounds are exclusive.
            Vector3 viewportPoint = camera.WorldToViewportPoint(point);

            // |x| = [0, 1] if in horizontal view
            // |y| = [0, 1] if in vertical view
            // |z| = [0, ...] if in field of view (close clipping -> far clipping plane)
            return viewportPoint.x > 0 && viewportPoint.x < 1 && viewportPoint.y > 0 && viewportPoint.y < 1 && 
                viewportPoint.z > camera.nearClipPlane && viewportPoint.z < camera.farClipPlane;
        }
    }
}
