/*
 * Builds a fishing rod from configuration: a required prefab resource name plus casting parameters
 * for accuracy, angle range, maximum distance, target radius and hotspot radius multiplier, each
 * with a default from the constants. Rods report unlimited use. The prefab is loaded and unloaded
 * through the base class resource methods, and DefaultRod is a lazily built, cached fallback.
 */
using System;
using System.Collections.Generic;
using Rebar.Config;
using UnityEngine.Serialization;
using Rebar.Util;
using UnityEngine;

public class Rod : InventoryItem, IUpgradableInventoryItem
{
    const float DefaultAccuracyModifier = 0.1f;
    const float DefaultMaxDistance = 35f;
    const float DefaultAngleRange = 15f;
    const float DefaultTargetRadius = 2f;
    const float MaxDefaultHotspotRadiusMultiplier = 10f;

    public readonly string ResourceName;

    [Range(0f, 1f)]
    public float AccuracyModifier;
    public float TargetRadius;
    [Range(0f, 10f)]
    public float HotspotRadiusMultiplier;
    [Range(0f, 50f)]
    public float AngleRange;
    [Range(12f, 35f)]
    public float MaxDistance;

    public string Level { get; private set; }

    static Rod defaultRod;

    public override bool UnlimitedUse
    {
        get
        {
            return true;
        }
    }

    public Rod(Dictionary<string, object> dict, int index)
        : base(dict, index)
    {
        ResourceName = dict.Get("gameResources", (string)null);
        if (ResourceName == null)
        {
            // Construction fails without gameResources, so ResourceName is never null afterwards.
            throw new ArgumentException("Rod " + Name + " (" + ID + ") has no resources");
        }

        AccuracyModifier = dict.GetValueType<float>("accuracyModifier", DefaultAccuracyModifier);
        AngleRange = dict.GetValueType<float>("angleRange", DefaultAngleRange);
        MaxDistance = dict.GetValueType<float>("maxDistance", DefaultMaxDistance);
        TargetRadius = dict.GetValueType<float>("targetRadius", DefaultTargetRadius);
        // Must follow the AccuracyModifier read, since the default scales with it. The default
        // modifier 0.1 gives 1 + 9 × 0.1 = 1.9.
        HotspotRadiusMultiplier = dict.GetValueType<float>("hotspotMultiplier", Mathf.Lerp(1f, MaxDefaultHotspotRadiusMultiplier, AccuracyModifier));
        // Stays empty when the key is absent; it is not derived from Name.
        Level = dict.Get("Level", string.Empty);
    }

    public void LoadPrefab(Action<GameObject> callback = null)
    {
        LoadResource<GameObject>(ResourceName, null, delegate (GameObject result)
        {
            if (callback != null)
                callback(result);
        });
    }

    public void UnloadPrefab()
    {
        UnloadResource(ResourceName);
    }

    internal static Rod DefaultRod
    {
        get
        {
            if (defaultRod == null)
            {
                var dict = new Dictionary<string, object>();
                dict.Add("id", "defaultRod");
                dict.Add("gameResources", "TestRod1");
                dict.Add("icon", "loadout_imagerod_placeholder");
                dict.Add("name", "Concept Medium");
                defaultRod = new Rod(dict, 0);
            }

            return defaultRod;
        }
    }
}
