/*
 * Defines a fishing line item whose tension and HP settings, plus a sorted table of weight tiers,
 * are read from a config dictionary. When the config has no tier list, three tiers are built from
 * a pound figure taken from the line's name. GetMultipliersForFish looks up a fish's weight in
 * that table and returns the first tier that can hold it. DefaultLine lazily builds one shared
 * line from a fixed dictionary.
 */
using System;
using System.Collections.Generic;
using Rebar.Config;
using Rebar.Util;
using UnityEngine;

public class FishingLine : InventoryItem
{
    [Range(0f, 250f)]
    public float MaxTension;
    [Range(0f, 500f)]
    public float HP;
    public LineWeightMultiplierInfo[] WeightMultipliers;

    [Range(0, 1f)]
    public float Visibility;

    /// <summary>
    /// Cached instance for DefaultLine; stays null until that property is first read.
    /// </summary>
    static FishingLine defaultLine;

    /// <summary>
    /// One weight tier: fish up to MaxWeight use this tier's HP and tension multipliers.
    /// </summary>
    public class LineWeightMultiplierInfo
    {

        [Range(4f, 80f)]
        public int MaxWeight;

        [Range(1f, 200f)]
        public float HPDecreaseMultiplier;

        [Range(0f, 2f)]
        public float LineTensionIncreateMultiplier;

        [Range(0f, 2f)]
        public float LineTensionDecreaseMultiplier;

        public LineWeightMultiplierInfo(int maxWeight, float hp, float incr, float decr)
        {
            MaxWeight = maxWeight;
            HPDecreaseMultiplier = hp;
            LineTensionIncreateMultiplier = incr;
            LineTensionDecreaseMultiplier = decr;
        }

        /// <summary>
        /// Used when no values are given: a 4-pound tier with every multiplier at 1.
        /// </summary>
        public LineWeightMultiplierInfo()
        {
            MaxWeight = 4;
            HPDecreaseMultiplier = 1f;
            LineTensionIncreateMultiplier = 1f;
            LineTensionDecreaseMultiplier = 1f;
        }

        public override string ToString()
        {
            return string.Format("[LineWeightMultiplierInfo: MaxWeight={0}]", MaxWeight);
        }
    }

    public FishingLine(Dictionary<string, object> dict, int index)
        : base(dict, index)
    {
        MaxTension = dict.GetValueType<float>("maxTension", 10f);
        HP = dict.GetValueType<float>("hp", 50f);
        List<object> multipliers = dict.GetList<string>("multipliers");
        if (multipliers != null)
        {
            WeightMultipliers = new LineWeightMultiplierInfo[multipliers.Count];
            for (int i = 0; i < WeightMultipliers.Length; i++)
                WeightMultipliers[i] = LoadMultipliers((Dictionary<string, object>)(multipliers[i]));
        }
        else
        {
            // Fallback when the config has no multipliers: read the pound figure from the name,
            // trying the second-to-last word first, then the first word, else 4. For "17 Pound
            // Line", "Pound" fails to parse and "17" succeeds.
            string[] n = Name.Split(' ');
            string maxHit = n[n.Length - 2];
            int hit;
            if (!int.TryParse(maxHit, out hit) && !int.TryParse(n[0], out hit))
                hit = 4;
            // With hit = 17, the tiers cap at RoundToInt(13.6) = 14 and RoundToInt(20.4) = 20, and
            // the last tier catches everything heavier.
            WeightMultipliers = new[]
            {
                new LineWeightMultiplierInfo(Mathf.RoundToInt(hit * .8f), 30f, .5f, 2f),
                new LineWeightMultiplierInfo(Mathf.RoundToInt(hit * 1.2f), 100f, 1f, 1f),
                new LineWeightMultiplierInfo(int.MaxValue, 100f, 2f, .5f),
            };
        }
        // Ascending MaxWeight order lets GetMultipliersForFish stop at the first tier that fits,
        // whatever order the config listed the tiers in.
        Array.Sort(WeightMultipliers, (LineWeightMultiplierInfo a, LineWeightMultiplierInfo b) => a.MaxWeight.CompareTo(b.MaxWeight));
        Visibility = dict.GetValueType<float>("visibility", .15f);
    }

    private static LineWeightMultiplierInfo LoadMultipliers(Dictionary<string, object> dict)
    {
        int hp = dict.GetValueType<int>("HpDecreaseMultiplier", 100);
        float incr = dict.GetValueType<float>("TensionIncreaseMultiplier", 1f);
        float decr = dict.GetValueType<float>("TensionDecreaseMultiplier", 1f);
        // A missing MaxWeight makes this entry a catch-all tier, which sorts last.
        int maxWeight = dict.GetValueType<int>("MaxWeight", int.MaxValue);

        return new LineWeightMultiplierInfo(maxWeight, hp, incr, decr);
    }

    public LineWeightMultiplierInfo GetMultipliersForFish(FishEntry fish)
    {
        float weightInLbs = fish.ReferenceFish.Weight[fish];
        // Tiers are sorted, so the first one whose MaxWeight reaches the weight is the tightest
        // fit; a 15 lb fish on the 17 lb fallback skips 14 and gets the 20 tier.
        foreach (LineWeightMultiplierInfo info in WeightMultipliers)
        {
            if (info.MaxWeight >= weightInLbs)
                return info;
        }

        // No tier is heavy enough, so the heaviest tier is used.
        return WeightMultipliers[WeightMultipliers.Length - 1];
    }

    internal static FishingLine DefaultLine
    {
        get
        {
            if (defaultLine == null)
            {
                var dict = new Dictionary<string, object>();
                dict.Add("id", "defaultLine");
                dict.Add("icon", "loadout_imageline_placeholder");
                dict.Add("name", "17 Pound Line");
                defaultLine = new FishingLine(dict, 0);
            }

            return defaultLine;
        }
    }
}
