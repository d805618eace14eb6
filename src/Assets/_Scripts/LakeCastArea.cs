/*
 * Lays out a fan of casting sectors in front of this transform and scores where casts land.
 * CastAreas give each sector a relative width and distance. CalculateCastingAreas turns them into
 * world-space edge points, a center and a hotspot radius, and the getters rebuild these lazily
 * when they are missing or out of date. SetCastTarget clamps the aimed point into the fan.
 * GetCastResult moves a cast toward that target, then checks the secret hotspot, the smart zone
 * and the sector hotspot in that order before falling back to an accuracy score.
 */
using System;
using UnityEngine;

public class LakeCastArea : MonoBehaviour
{
    [Serializable]
    public class CastingArea
    {
        [Range(0, 1)]
        public float HotSpotWidth;

        public float Width;

        public float Distance;
    }

    public LakeCastArea.CastingArea[] CastAreas;

    public FishPopulationArea PopulationArea;

    /// <summary>
    /// Derived geometry for each sector, indexed like CastAreas and rebuilt by
    /// CalculateCastingAreas.
    /// </summary>
    private LakeCastArea.CalculatedCastingArea[] RealCastAreas = null;

    [Range(1f, 180f)]
    public float PanAngleSpread = 15f;

    /// <summary>
    /// Zero until SetSecretHotspot runs; InHotspot compares with a strict less-than, so a zero
    /// radius never matches.
    /// </summary>
    private float SecretHotspotRadius;

    /// <summary>
    /// An offset from this transform's position; GetCastResult adds the position but applies no
    /// rotation.
    /// </summary>
    public Vector3 SmartZonePosition;

    public float SmartZoneRadius;

    [Range(1f, 360f)]
    public float AngleSpread;

    [Range(5f, 200f)]
    public float MaxDistance;

    [Range(1f, 360f)]
    public float MaxAngleSpread;

    [Range(0f, 1f)]
    public float DangerZoneDistance = 0.8f;

    [Range(0f, 1f)]
    public float FightStartDistance = 0.7f;

    [Range(0f, 1f)]
    public float MaxJumpDistance = 0.5f;

    [Range(0f, 1f)]
    public float MinSecretHotspotDistance = 0.2f;

    private float totalWidth;

    public Vector3 SecretHotspot
    {
        get;
        private set;
    }

    public int ActiveHotspot
    {
        get;
        private set;
    }

    public void Awake()
    {
        this.CalculateCastingAreas();
        this.ResetCastTarget();
    }

    public Vector3 CastTarget
    {
        get;
        private set;
    }

    /// <summary>
    /// Takes a world point and stores a world point clamped into the cast fan.
    /// </summary>
    public void SetCastTarget(Vector3 value, float maxRodDistance)
    {
        float maxDistance = Mathf.Min(this.MaxDistance, maxRodDistance);
        value -= base.transform.position;
        // A point whose world-z offset is negative is replaced by this transform's forward
        // direction at length 1; the minimum-distance step below then lengthens it.
        if (value.z < 0f)
        {
            value = base.transform.rotation * Vector3.forward;
        }
        else
        {
            value = Vector3.ClampMagnitude(value, maxDistance);
        }
        Vector3 leftEdge = this.GetAreaLeftEdge(0) - base.transform.position;
        Vector3 rightEdge = this.GetAreaRightEdge(this.CastAreas.Length - 1) - base.transform.position;
        // A positive y on Cross(value, edge) means value lies further left than the edge.
        // Projecting onto the edge pulls it back onto that line and shortens it by the cosine of
        // the gap; the right edge uses the opposite sign.
        Vector3 cross = Vector3.Cross(value, leftEdge);
        if (cross.y > 0f)
        {
            value = Vector3.Project(value, leftEdge);
        }
        else if (Vector3.Cross(value, rightEdge).y < 0f)
        {
            value = Vector3.Project(value, rightEdge);
        }
        // Squared lengths avoid a square root. With MaxDistance 100 and MinSecretHotspotDistance
        // 0.2, any target nearer than 20 is pushed out to 20 along its direction; this floor
        // ignores maxRodDistance.
        if (value.sqrMagnitude < this.MaxDistance * this.MaxDistance * this.MinSecretHotspotDistance * this.MinSecretHotspotDistance)
        {
            value = value.normalized * this.MaxDistance * this.MinSecretHotspotDistance;
        }
        value += base.transform.position;
        this.CastTarget = value;
    }

    public void ResetCastTarget()
    {
        // Default target is straight ahead at half the danger-zone distance: 100 * 0.8 / 2 = 40
        // for MaxDistance 100.
        this.CastTarget = base.transform.position + base.transform.rotation * (Vector3.forward * (this.MaxDistance * this.DangerZoneDistance / 2f));
    }

    public bool SetActiveHotspot(int idx, bool force)
    {
        // Returns false and changes nothing when the area has no hotspot and force is off.
        if (this.CastAreas[idx].HotSpotWidth <= 0f && !force)
        {
            return false;
        }
        for (int i = 0; i < this.CastAreas.Length; i++)
        {
            if (i == idx)
            {
                if (force)
                {
                    // 0.5 is enough because CalculateCastingAreas treats any positive width as a
                    // full-width hotspot; every other area's hotspot is switched off.
                    this.CastAreas[i].HotSpotWidth = 0.5f;
                }
            }
            else
            {
                this.CastAreas[i].HotSpotWidth = 0f;
            }
        }
        this.CalculateCastingAreas();
        this.ActiveHotspot = idx;
        return true;
    }

    public void SetSecretHotspot(float anglePercent, float distancePercent, float radius)
    {
        // distancePercent maps between the minimum and danger-zone fractions: MaxDistance 100 with
        // 0.2 and 0.8 and a percent of 0.5 gives 50.
        float distance = this.MaxDistance * Mathf.Lerp(this.MinSecretHotspotDistance, this.DangerZoneDistance, distancePercent);
        float angle = this.AngleSpread * anglePercent * Mathf.Deg2Rad;
        // Turns the first area's left edge toward the last area's right edge by AngleSpread *
        // anglePercent degrees. RotateTowards stops at the right edge, so AngleSpread 60 with a
        // percent of 0.5 gives 30 degrees, the middle of a fan whose widths are all positive.
        this.SecretHotspot = Vector3.RotateTowards(this.GetAreaLeftEdge(0) - base.transform.position, this.GetAreaRightEdge(this.RealCastAreas.Length - 1) - base.transform.position, angle, 0f).normalized * distance + base.transform.position;
        this.SecretHotspotRadius = radius;
    }

    private void CalculateCastingAreas()
    {
        this.CalculateTotalWidth();
        this.RealCastAreas = new LakeCastArea.CalculatedCastingArea[this.CastAreas.Length];
        float start = 0f;
        Vector3 position = base.transform.position;
        Quaternion rotation = base.transform.rotation;
        for (int i = 0; i < this.CastAreas.Length; i++)
        {
            // Widths become fractions of the fan: widths 1, 2 and 1 with AngleSpread 60 give yaw
            // ranges of -30 to -15, -15 to 15 and 15 to 30 degrees around this transform's
            // forward.
            float end = start + this.CastAreas[i].Width / this.totalWidth;
            if (end > 0f)
            {
                float distance = this.CastAreas[i].Distance;
                Quaternion leftRotation = rotation * Quaternion.Euler(0f, start * this.AngleSpread - this.AngleSpread / 2f, 0f);
                Quaternion rightRotation = rotation * Quaternion.Euler(0f, end * this.AngleSpread - this.AngleSpread / 2f, 0f);
                Vector3 leftEdge = position + leftRotation * (Vector3.forward * distance);
                Vector3 rightEdge = position + rightRotation * (Vector3.forward * distance);
                // Center is the midpoint of the chord between the edge points, not a point on the
                // arc, and areaWidth is that chord's length.
                Vector3 center = (rightEdge + leftEdge) / 2f;
                float areaWidth = (rightEdge - leftEdge).magnitude;
                float hotSpotWidth = this.CastAreas[i].HotSpotWidth;
                if (hotSpotWidth > 0f)
                {
                    // Any positive value becomes 1, so the radius is half the chord; the stored
                    // width only switches the hotspot on or off.
                    hotSpotWidth = 1f;
                }
                float hotSpotRadius = hotSpotWidth * (areaWidth / 2f);
                LakeCastArea.CalculatedCastingArea calculatedCastingArea = new LakeCastArea.CalculatedCastingArea();
                calculatedCastingArea.LeftEdge = leftEdge;
                calculatedCastingArea.Center = center;
                calculatedCastingArea.RightEdge = rightEdge;
                calculatedCastingArea.HotSpotRadius = hotSpotRadius;
                calculatedCastingArea.TotalWidth = areaWidth;
                this.RealCastAreas[i] = calculatedCastingArea;
                start = end;
            }
        }
    }

    private void CalculateTotalWidth()
    {
        this.totalWidth = 0f;
        LakeCastArea.CastingArea[] castAreas = this.CastAreas;
        for (int i = 0; i < castAreas.Length; i++)
        {
            LakeCastArea.CastingArea castingArea = castAreas[i];
            this.totalWidth += castingArea.Width;
        }
        // Falls back to 1 so the division by totalWidth never divides by zero when all widths are
        // zero or less.
        if (this.totalWidth <= 0f)
        {
            this.totalWidth = 1f;
        }
    }

    public static bool InHotspot(Vector3 point, Vector3 hotspotCenter, float hotspotRadius, float hotspotRadiusMultiplier)
    {
        float sqrDistance = (hotspotCenter - point).sqrMagnitude;
        // The multiplier scales the squared radius, so a multiplier of 4 doubles the effective
        // radius; a point on the boundary counts as outside.
        return sqrDistance < hotspotRadius * hotspotRadius * hotspotRadiusMultiplier;
    }

    public CastResult GetCastResult(float angleOffset, float distance, float targetRadius, float angleRange, float accuracyModifier, float hotspotRadiusMultiplier)
    {
        distance = Mathf.Min(this.MaxDistance, distance);
        Vector3 direction = this.CastTarget - base.transform.position;
        float targetDistance = direction.magnitude;
        // The capped cast distance is laid along the direction to CastTarget.
        direction = direction / targetDistance * distance;
        // A non-negative offset swings toward the widest right edge and a negative one toward the
        // widest left; RotateTowards turns by |angleOffset| * angleRange degrees but never past
        // that edge.
        Vector3 edgeDirection = ((angleOffset >= 0f) ? this.GetMaxRightEdge() : this.GetMaxLeftEdge()) - base.transform.position;
        float angle = Mathf.Abs(angleOffset) * angleRange * Mathf.Deg2Rad;
        direction = Vector3.RotateTowards(direction, edgeDirection, angle, 0f);
        Vector3 landingPoint = direction + base.transform.position;
        // accuracyModifier blends toward the target: 0 keeps the raw landing point and 1 lands
        // exactly on CastTarget.
        landingPoint = Vector3.Lerp(landingPoint, this.CastTarget, accuracyModifier);
        bool onTarget = (landingPoint - this.CastTarget).sqrMagnitude < targetRadius * targetRadius;
        if (onTarget)
        {
            landingPoint = this.CastTarget;
        }
        direction = landingPoint - base.transform.position;
        distance = direction.magnitude;
        // Checks run in priority order: secret hotspot, then smart zone, then the area's own
        // hotspot. Each hit returns accuracy 1 and results 1, 1 at the hotspot's center instead of
        // the landing point.
        if (LakeCastArea.InHotspot(landingPoint, this.SecretHotspot, this.SecretHotspotRadius, hotspotRadiusMultiplier))
        {
            Debug.DrawLine(base.transform.position, this.SecretHotspot, Color.white, 1f);
            return new CastResult(this.SecretHotspot, 1f, 1, 1, HotspotType.Secret, distance);
        }
        if (LakeCastArea.InHotspot(landingPoint, this.SmartZonePosition + base.transform.position, this.SmartZoneRadius, hotspotRadiusMultiplier))
        {
            Debug.DrawLine(base.transform.position, this.SmartZonePosition + base.transform.position, Color.white, 1f);
            return new CastResult(this.SmartZonePosition + base.transform.position, 1f, 1, 1, HotspotType.SmartZone, distance);
        }
        int areaIndex = -1;
        for (int i = 0; i < this.CastAreas.Length; i++)
        {
            // Areas run from left to right, so the first whose right edge lies right of the cast
            // direction holds the landing point; the loop stops there whether or not that area's
            // hotspot is hit.
            Vector3 cross = Vector3.Cross(direction, this.GetAreaRightEdge(i) - base.transform.position);
            if (cross.y > 0f)
            {
                areaIndex = i;
                if (this.RealCastAreas[i].HotSpotRadius > 0f)
                {
                    Vector3 hotspotCenter = this.RealCastAreas[i].Center;
                    if (LakeCastArea.InHotspot(landingPoint, hotspotCenter, this.RealCastAreas[i].HotSpotRadius, hotspotRadiusMultiplier))
                    {
                        Debug.DrawLine(base.transform.position, hotspotCenter, Color.white, 1f);
                        return new CastResult(hotspotCenter, 1f, 1, 1, HotspotType.Normal, distance);
                    }
                }
                break;
            }
        }
        // A cast beyond the last right edge is scored against the last area.
        if (areaIndex == -1)
        {
            areaIndex = this.CastAreas.Length - 1;
        }
        float areaDistance = this.CastAreas[areaIndex].Distance;
        LakeCastArea.CalculatedCastingArea calculatedCastingArea = this.RealCastAreas[areaIndex];
        // Accuracy falls with the gap from the area's Distance: area 40, cast 50 and MaxDistance
        // 100 give 0.9, or 0.675 when the area has no hotspot.
        float accuracy = 1f - Mathf.Abs(areaDistance - distance) / this.MaxDistance;
        if (calculatedCastingArea.HotSpotRadius < float.Epsilon)
        {
            accuracy *= 0.75f;
        }
        else if (accuracy >= 1f)
        {
            // Keeps a perfect 1 for hotspot hits only; a miss in an area with a hotspot scores at
            // most 0.99999.
            accuracy = 0.99999f;
        }
        int distanceResult;
        // Distance result: 0 short, 1 within targetRadius of the target distance, 2 long.
        if (onTarget || Mathf.Abs(targetDistance - distance) < targetRadius)
        {
            distanceResult = 1;
        }
        else if (distance < targetDistance)
        {
            distanceResult = 0;
        }
        else
        {
            distanceResult = 2;
        }
        bool angleOnTarget = onTarget;
        if (!angleOnTarget)
        {
            // Turns the target itself by the same swing; if it stays within targetRadius, the
            // sideways error counts as on target. With a positive targetRadius, an angleOffset of
            // 0 always counts.
            Vector3 rotatedTarget = Vector3.RotateTowards(this.CastTarget - base.transform.position, edgeDirection, angle, 0f) + base.transform.position;
            angleOnTarget = ((rotatedTarget - this.CastTarget).sqrMagnitude < targetRadius * targetRadius);
        }
        int angleResult;
        // Angle result: 0 left, 1 on target, 2 right.
        if (angleOnTarget)
        {
            angleResult = 1;
        }
        else if (angleOffset < 0f)
        {
            angleResult = 0;
        }
        else
        {
            angleResult = 2;
        }
        Debug.DrawLine(base.transform.position, landingPoint, Color.white, 1f);
        return new CastResult(landingPoint, accuracy, distanceResult, angleResult, HotspotType.None, distance);
    }

    public float GetAnglePercent(Vector3 pos)
    {
        Vector3 from = pos - base.transform.position;
        Vector3 to = this.GetAreaLeftEdge(0) - base.transform.position;
        // Unsigned angle from the first area's left edge, divided by AngleSpread: 0 at that edge
        // and 1 across a full fan; points left of the edge also give positive values.
        return Vector3.Angle(to, from) / this.AngleSpread;
    }

    private void ValidateRealCastAreas()
    {
        // Rebuilds when the areas have not been built yet or CastAreas has changed length.
        if (this.RealCastAreas == null || this.RealCastAreas.Length != this.CastAreas.Length)
        {
            this.CalculateCastingAreas();
        }
    }

    public Vector3 GetAreaCenter(int hotSpot)
    {
        this.ValidateRealCastAreas();
        return this.RealCastAreas[hotSpot].Center;
    }

    public Vector3 GetAreaLeftEdge(int hotSpot)
    {
        this.ValidateRealCastAreas();
        return this.RealCastAreas[hotSpot].LeftEdge;
    }

    public Vector3 GetAreaRightEdge(int hotSpot)
    {
        this.ValidateRealCastAreas();
        return this.RealCastAreas[hotSpot].RightEdge;
    }

    public Vector3 GetMaxLeftEdge()
    {
        // The widest limits use MaxAngleSpread and MaxDistance and are independent of the sector
        // fan.
        return base.transform.position + base.transform.rotation * Quaternion.Euler(0f, -this.MaxAngleSpread / 2f, 0f) * (Vector3.forward * this.MaxDistance);
    }

    public Vector3 GetMaxRightEdge()
    {
        return base.transform.position + base.transform.rotation * Quaternion.Euler(0f, this.MaxAngleSpread / 2f, 0f) * (Vector3.forward * this.MaxDistance);
    }

    public float GetHotSpotRadius(int hotSpot)
    {
        this.ValidateRealCastAreas();
        return this.RealCastAreas[hotSpot].HotSpotRadius;
    }

    /// <summary>
    /// TotalWidth is the chord length between LeftEdge and RightEdge.
    /// </summary>
    private class CalculatedCastingArea
    {
        public Vector3 LeftEdge;

        public Vector3 Center;

        public Vector3 RightEdge;

        public float HotSpotRadius;

        public float TotalWidth;
    }
}
