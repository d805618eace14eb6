/*
 * Builds a lure from configuration: a required prefab resource name, per-fish-type attraction
 * values, a buoyant depth and a swipe pattern. The pattern string is converted to
 * LureSwipeDirection values one character at a time. When no pattern is configured, one of
 * StandardPatterns is chosen by SortOrder. Prefab loading goes through the base class resource
 * methods, and DefaultLure is a lazily built, cached fallback.
 */
using System;
using System.Collections.Generic;
using Rebar.Config;
using UnityEngine.Serialization;
using Rebar.Util;
using UnityEngine;

public class Lure : InventoryItem
{
    public readonly string ResourceName;
    public Dictionary<string, float> FishAttraction;
    [Range(0, 8.5f)]
    public float BuoyantDepth;
    public LureSwipeDirection[] Pattern;

    private bool IsPremium;
    private bool CheckedPremium;

    private static readonly string[] StandardPatterns = new string[] { "lrlr", "lllrrr", "udud", "dduu", "uuddlrlr" };

    static Lure defaultLure;

    public Lure(Dictionary<string, object> dict, int index)
        : base(dict, index)
    {
        ResourceName = dict.Get("gameResources", (string)null);
        if (ResourceName == null)
        {
            // A lure without gameResources is rejected at construction, so ResourceName is never
            // null afterwards.
            throw new ArgumentException("Lure " + Name + " (" + ID + ") has no resources");
        }

        FishAttraction = new Dictionary<string, float>();
        Dictionary<string, object> fishAttractionDict = dict.GetChildDictionary("fishAttraction");
        foreach (string key in fishAttractionDict.Keys)
        {
            // Each configured fish type maps to a float, and a value that cannot be read as one
            // becomes 0.
            FishAttraction[key] = fishAttractionDict.GetValueType<float>(key, 0f);
        }


        BuoyantDepth = dict.GetValueType<float>("buoyantDepth", 5f);

        // The default cycles through the five standard patterns, e.g. SortOrder 6 uses 6 % 5 = 1,
        // giving "lllrrr".
        string pattern = dict.Get<string, string>("pattern", StandardPatterns[SortOrder % StandardPatterns.Length].ToLower());
        Pattern = new LureSwipeDirection[pattern.Length];
        int i = 0;
        foreach (char c in pattern)
        {
            // Matching is case-sensitive. Any character other than u, d, l or r leaves its slot at
            // the enum's default value, so Pattern keeps the full string length.
            switch (c)
            {
                case 'u':
                    Pattern[i] = LureSwipeDirection.Up;
                    break;
                case 'd':
                    Pattern[i] = LureSwipeDirection.Down;
                    break;
                case 'l':
                    Pattern[i] = LureSwipeDirection.Left;
                    break;
                case 'r':
                    Pattern[i] = LureSwipeDirection.Right;
                    break;
            }
            i++;
        }
    }

    public float AttractionForFish(Fish fish)
    {
        // Fish types without a configured attraction get 0.
        return FishAttraction.Get(fish.FishType, 0f);
    }

    public float AttractionForFishAtLake(Fish fish, Lake lake, DateTime time)
    {
        // Gives the same per-type value as AttractionForFish; the lake and time do not change it.
        float attraction = FishAttraction.Get(fish.FishType, 0f);
        return attraction;
    }

    public GameObject Prefab
    {
        // Fetches the resource directly. LoadPrefab is the callback-based path.
        get { return GetResource<GameObject>(ResourceName); }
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

    internal static Lure DefaultLure
    {
        get
        {
            if (defaultLure == null)
            {
                var dict = new Dictionary<string, object>();
                dict.Add("id", "defaultLure");
                dict.Add("gameResources", "TestLure2");
                dict.Add("icon", "TestLure2Icon");
                dict.Add("name", "Super Shad Rap");
                defaultLure = new Lure(dict, 0);
            }

            return defaultLure;
        }
    }
}
