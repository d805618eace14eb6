/*
 * Defines one fishing spot: its scene, unlock level and a weighted fish population read from
 * configuration, with a two-fish fallback when none is given. PopulationWeight turns a population
 * entry into a random FishEntry. It first picks a size tier against the caller's cutoffs, then a
 * position within that tier from a narrow bell curve shaped by SizeMultiplier and cast accuracy.
 * The owning lake is found lazily by searching TackleBox.Instance.Lakes for a lake whose
 * LocationIDs contain this location's ID. DefaultLocation is a cached fallback built from
 * defaults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rebar.Config;
using Rebar.Util;
using UnityEngine;

public class LakeLocation : Item
{
    public readonly string LocationScene;
    public readonly int UnlockLevel;
    public readonly List<PopulationWeight> Population;

    private Lake myLake;

    static LakeLocation defaultLocation;

    public class PopulationWeight
    {
        public string FishID;
        public float Weight;
        [Range(0.25f, 2f)]
        public float SizeMultiplier;

        public PopulationWeight()
            : base()
        {

        }

        public PopulationWeight(string fishID, float sizeMultiplier, float weight)
        {
            if (string.IsNullOrEmpty(fishID))
            {
                Debug.LogWarning("No fish ID for population weight entry");
                FishID = "largemouthbass";
            }
            else
                FishID = fishID;
            SizeMultiplier = sizeMultiplier;
            Weight = weight;
        }

        /// <summary>
        /// sizeCutoffs must hold at least three ascending thresholds in the range of
        /// UnityEngine.Random.value. With cutoffs 0.6, 0.9, 0.99, a roll of 0.95 gives Monster.
        /// Legendary needs a roll above the third cutoff and a hotspot other than None or
        /// SmartZone; otherwise such a roll falls back to Monster.
        /// </summary>
        public FishEntry GenerateRandomEntry(CastResult castResult, float[] sizeCutoffs)
        {
            float sizeRnd = UnityEngine.Random.value;
            FishSize.Level sizePick;
            if (sizeRnd <= sizeCutoffs[0])
                sizePick = FishSize.Level.Medium;
            else if (sizeRnd <= sizeCutoffs[1])
                sizePick = FishSize.Level.Large;
            else if (sizeRnd <= sizeCutoffs[2] || castResult.Hotspot == HotspotType.None || castResult.Hotspot == HotspotType.SmartZone)
                sizePick = FishSize.Level.Monster;
            else
                sizePick = FishSize.Level.Legendary;
            // Clamped so the position inside the size tier stays within 0..1 even when the curve's
            // tail passes an edge.
            float location = Mathf.Clamp01(BellCurve(1f / 8f, castResult.Accuracy));
            var fishSize = new FishSize(sizePick, location);
            return new FishEntry(TackleBox.Instance.Fish.Get(FishID), fishSize);
        }

        private float BellCurve(float curveWidth, float curveCenterModifier)
        {
            // Mathf.Lerp clamps t to 0..1. For SizeMultiplier 1 and width 1/8, minCenter is 0.0625
            // and maxCenter is lerp(0.5, 0.9375, 0.5) = 0.71875. A cast accuracy of 1 then centres
            // the curve at 0.71875.
            float minCenter = Mathf.Lerp(curveWidth / 2f, 0.5f, SizeMultiplier - 1f);
            float maxCenter = Mathf.Lerp(0.5f, 1f-curveWidth / 2f, SizeMultiplier - 0.5f);
            float curveCenter = Mathf.Lerp(minCenter, maxCenter, curveCenterModifier);

            float random = 0;
            // The mean of four uniform values has a bell-shaped spread around 0.5. Shifting it by
            // -0.5 and scaling by curveWidth gives at most ±curveWidth/2 around the centre.
            for(int i = 0; i < 4; i++)
                random += UnityEngine.Random.value;

            return ((random/4f) - 0.5f) * curveWidth + curveCenter;
        }

        public override string ToString()
        {
            return FishID;
        }
    }

    public LakeLocation(Dictionary<string, object> dict, int index)
        : base(dict, index)
    {
        LocationScene = dict.Get("scene", "MinnetonkaLocation1");
        // Defaults to index + 1 when no level is configured.
        UnlockLevel = dict.GetValueType<int>("unlockLevel", index + 1);

        List<object> populations = dict.GetList<string>("populations");
        Population = new List<PopulationWeight>();
        // A missing or empty population list falls back to two fish with equal weight.
        if (populations == null || populations.Count == 0)
        {
            Population.Add(new PopulationWeight("largemouthbass", 1f, 1f));
            Population.Add(new PopulationWeight("northernpike", 1f, 1f));
            Debug.LogWarning("Lake location " + ID + " has no population defined");
        }
        else
        {
            foreach (var pop in populations)
            {
                // Entries that are not dictionaries are logged and skipped. A missing fishType
                // becomes the bass default inside PopulationWeight.
                var popDict = pop as Dictionary<string, object>;
                if (popDict == null)
                {
                    Debug.LogWarning("Invalid population entry. Expected dictionary, but got " + (pop != null ? pop.GetType().Name : "null"));
                    continue;
                }
                string fishType = popDict.Get<string, string>("fishType", null);
                float weight = popDict.GetValueType<float>("weight", 1f);
                float sizeMultiplier = popDict.GetValueType<float>("sizeMultiplier", 1f);
                var populationData = new PopulationWeight(fishType, sizeMultiplier, weight);
                Population.Add(populationData);
            }
        }
    }

    public IEnumerable<PopulationWeight> GetPopulation(CastResult result, string modifier)
    {
        return Population;
    }

    public IEnumerable<string> GetFishInLocation()
    {
        return Population.Select(e => e.FishID);
    }

    public Lake Lake
    {
        get
        {
            // Only a found lake is cached. If no lake lists this ID, the search runs again on
            // every access.
            if (myLake == null)
                myLake = TackleBox.Instance.Lakes.FirstOrDefault(lake => lake.LocationIDs.Contains(ID)); ;

            return myLake;
        }
    }

    public bool ContainsFish(string fishID)
    {
        foreach (var e in Population)
            if (e.FishID == fishID)
                return true;
        return false;
    }

    public static LakeLocation DefaultLocation
    {
        get
        {
            if (defaultLocation == null)
            {
                var dict = new Dictionary<string, object>();
                dict.Add("id", "defaultLocation");
                dict.Add("name", "Dock");
                // Passes an empty population list, so the default location gets the two fallback
                // fish and logs the warning.
                dict.Add("populations", new List<Dictionary<string, object>>());
                defaultLocation = new LakeLocation(dict, 0);
            }

            return defaultLocation;
        }
    }
}
