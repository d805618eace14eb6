using Cytera.LifePlatform;
using UnityEngine;

public class FishPopulationArea : MonoBehaviour
{
    public DecorativeFishSet DecorativeFish;

    #region Swim Area
    /// <summary>
    /// A sort of unity-gizmo-ish version of the Size variable used to offset the center of the Bounds.
    /// The transform scale also influences this value.
    /// </summary>
    [Header("Swim Area")]
    public Vector3 Size;

    /// <summary>
    /// The center of the Bounds relative to the transform's position.
    /// Defaults to 0 since this is offset by the transform's position.
    /// </summary>
    public Vector3 Center;

    /// <summary>
    /// The percentage of the size of the transform from 0-1.
    /// Determines how accurately the cast was compared to the actual cast target.
    /// Set in the SetCastResult() function when a new Cast Result is received.
    /// </summary>
    [Range(0.5f, 1)]
    public float AccuracySizeModifier = 1f;
    #endregion

    #region Fight Areas
    [DepthVector, Header("Fight Areas")]
    public Vector2 HighArea = new Vector2(0.55f, 2.25f);
    
    [DepthVector]
    public Vector2 MediumArea = new Vector2(0, 5f);

    [DepthVector]
    public Vector2 LowArea = new Vector2(-0.66f, 2.5f);
    #endregion

    private void Awake()
    {
        if (DecorativeFish != null)
        {
            foreach (var decorativeFish in DecorativeFish.GetComponentsInChildren<SchoolSwimBehavior>(true))
            {
                decorativeFish.BoundingArea = this;
            }
        }
    }

    /// <summary>
    /// Returns a new point anywhere inside the bouding box.<br/>
    /// Useful for a fish spawn location, for example.
    /// </summary>
    public Vector3 RandomPositionInside
    {
        get
        {
            Vector3 randomPosition = new Vector3(
                (Random.value - 0.5f) * Size.x * AccuracySizeModifier,
                (Random.value - 0.5f) * Size.y,
                (Random.value - 0.5f) * Size.z);
            randomPosition += Center;

            return transform.localToWorldMatrix.MultiplyPoint3x4(randomPosition);
        }
    }

    private Vector2 VectorForDepth(FishDepth depth)
    {
        switch (depth)
        {
            case FishDepth.High:
                return HighArea;
            case FishDepth.Medium:
                return MediumArea;
            case FishDepth.Low:
                return LowArea;
            case FishDepth.Undefined:
            default:
                return new Vector2(0, Size.y);
        }
    }

    private float OffsetForDepth(FishDepth depth)
    {
        return VectorForDepth(depth).x * Size.y;
    }

    private Vector3 CenterAtDepth(float offset)
    {
        Vector3 center = Center;
        center.y += offset * Size.y;
        return center;
    }

    public Vector3 CenterAtDepth(FishDepth depth)
    {
        return CenterAtDepth(VectorForDepth(depth).x);
    }

    private Vector3 AbsoluteCenterAtDepth(float offset)
    {
        return transform.localToWorldMatrix.MultiplyPoint3x4(CenterAtDepth(offset));
    }

    public Vector3 AbsoluteCenterAtDepth(FishDepth depth)
    {
        return AbsoluteCenterAtDepth(VectorForDepth(depth).x);
    }

    public Vector3 AbsoluteCenter { get { return AbsoluteCenterAtDepth(0f); } }

    public enum OutsideFishPopulationAreaImportance
    {
        Inside,
        SoftReturn,
        TurnBackNow
    }

    public OutsideFishPopulationAreaImportance IsPointInArea(Vector3 point, FishDepth depth = FishDepth.Undefined)
    {
        Vector3 localPosition = transform.worldToLocalMatrix.MultiplyPoint3x4(point);

        Vector3 center = CenterAtDepth(depth);

        Vector3 size = Size;
        size.x *= AccuracySizeModifier;
        float ySize = VectorForDepth(depth).y;
        size.y = ySize;

        Bounds bounds = new Bounds(center, size);
        if (bounds.Contains(localPosition))
        {
            return OutsideFishPopulationAreaImportance.Inside;
        }

        float depthOffset = OffsetForDepth(depth);
        if (localPosition.y < -ySize / 2f + depthOffset ||
            localPosition.y > ySize / 2f + depthOffset)
        {
                return OutsideFishPopulationAreaImportance.TurnBackNow;
        }
        
        return OutsideFishPopulationAreaImportance.SoftReturn;
    }

    #region Project Proof
    public void SetCastResult(CastResult castResult)
    {
        AccuracySizeModifier = 1f;
        if (DecorativeFish)
        {
            DecorativeFish.SetAccuracy(castResult.Accuracy);
        }
    }

    private class DepthVectorAttribute : PropertyAttribute{}
    #endregion
}
