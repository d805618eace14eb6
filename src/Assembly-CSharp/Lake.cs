/*
 * Builds a lake from a configuration dictionary: map scene, location IDs, license, tournament
 * schedule, legendary chance, map icon and a cumulative weather distribution, each with a fallback
 * when its key is absent. The weather table is built once in the constructor. GetWeather and
 * GetWaterCondition then draw from it with a seed taken from the date and SortOrder, so a given
 * lake and day always give the same result. GetLocations and License resolve the stored IDs
 * through TackleBox.Instance, and DefaultLake supplies a lazily built, cached lake made only from
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Config;
using UnityEngine.Serialization;
using Rebar.Util;
using UnityEngine;

public class Lake : Item
{
    public readonly string MapScene;
    public string[] LocationIDs;
    public readonly string LicenseID;
    public readonly long TournamentScheduleID;
    [Range(0f, 1f)]
    public float LegendaryPercent;
    public readonly string LakeMapIconResource;

    /// <summary>
    /// Cumulative weather probabilities, indexed by (int)WeatherType and normalised so the last
    /// entry is 1. This relies on the enum values running 0..n-1.
    /// </summary>
    float[] WeatherPercentages;

    static Lake defaultLake;

    public Lake(Dictionary<string, object> dict, int index)
        : base(dict, index)
    {
        MapScene = dict.Get("scene", "MapLake_Minnetonka");
        List<object> locationIDs = dict.GetList<string>("locations");
        if (locationIDs != null)
            LocationIDs = locationIDs.Cast<string>().ToArray();
        else
            LocationIDs = new[] { "defaultLocation1", "defaultLocation2", "defaultLocation3" };
        LicenseID = dict.Get<string, string>("license", null);

        // Derives the license from the lake ID when none is configured, e.g. "lake3" becomes
        // "license3".
        if (LicenseID == null && ID.StartsWith("lake"))
            LicenseID = "license" + ID.Substring(4);
        // Defaults to SortOrder + 1 when no schedule is configured.
        TournamentScheduleID = dict.GetValueType<int>("tournamentSchedule", SortOrder + 1);
        LegendaryPercent = dict.GetValueType<float>("legendaryPercent", .001f);
        LakeMapIconResource = dict.Get<string, string>("lakeMapIcon", null);

        // Builds a running sum. Raw weights 2, 1, 1 become 2, 3, 4, and after dividing by the
        // total 4 they become 0.5, 0.75, 1.
        float total = 0f;
        var weatherTypes = (WeatherType[])Enum.GetValues(typeof(WeatherType));
        WeatherPercentages = new float[weatherTypes.Length];
        foreach (var weather in weatherTypes)
        {
            float value = WeatherTypeAdditions.GetProbability(weather, dict);
            WeatherPercentages[(int)weather] = total + value;
            total += value;
        }

        // With no positive weights, only the first entry is 1 and the rest stay 0. FindIndex in
        // GetWeather then always returns the first weather type.
        if (total <= 0)  // Avoid any NaNs
            WeatherPercentages[0] = 1f;
        else
            foreach (var weather in weatherTypes)
                WeatherPercentages[(int)weather] /= total;
    }

    public WeatherType GetWeather(DateTime day)
    {
        int oldSeed = UnityEngine.Random.seed;
        // Multiplication binds tighter than ^, so the seed is the XOR of three products. It is
        // fixed per day, year and lake, so repeated calls for the same day return the same
        // weather. The previous seed is put back right after one value is drawn.
        UnityEngine.Random.seed = day.DayOfYear * 107 ^ day.Year * 367 ^ (SortOrder + 1) * 29;
        float val = UnityEngine.Random.value;
        UnityEngine.Random.seed = oldSeed;
        // Picks the first bucket whose cumulative value reaches val. With 0.5, 0.75, 1, a val of
        // 0.6 selects index 1. Sunny is returned only when no bucket reaches val.
        int found = Array.FindIndex(WeatherPercentages, (p) => val <= p);
        if (found >= 0)
            return (WeatherType)found;
        return WeatherType.Sunny;
    }

    public WaterConditionType GetWaterCondition(DateTime day)
    {
        int oldSeed = UnityEngine.Random.seed;
        // Uses a different seed formula from GetWeather so the two draws for the same day are not
        // the same number. It then combines this value with that day's weather.
        UnityEngine.Random.seed = day.DayOfYear * 127 ^ day.Year * 379 ^ (SortOrder + 1) * 31;
        float val = UnityEngine.Random.value;
        UnityEngine.Random.seed = oldSeed;
        return WeatherTypeAdditions.WaterCondition(GetWeather(day), val);
    }

    public static Lake DefaultLake
    {
        get
        {
            if (defaultLake == null)
            {
                var dict = new Dictionary<string, object>();
                dict.Add("id", "defaultLake");
                dict.Add("name", "Default Lake");
                defaultLake = new Lake(dict, 0);
            }


            return defaultLake;
        }
    }

    public void LoadLakeMapIcon(Action<Sprite> callback = null)
    {

        // With no icon configured, it returns without ever invoking the callback.
        if (LakeMapIconResource == null)
            return;

        LoadResource<Sprite>(LakeMapIconResource, delegate (GameObject loadedObject)
        {
            // Runs on the loaded object and extracts the sprite. It logs and yields null when the
            // object has no ItemResources component or that component has no icon.
            ItemResources resources = loadedObject.GetComponent<ItemResources>();
            if (resources == null || resources.Icon == null)
            {
                Debug.LogError(Name + " (" + ID + ") is missing its lake map icon resource.");
                return null;
            }

            return resources.Icon;
        }, delegate (Sprite result)
        {
            if (callback != null)
                callback(result);
        });
    }

    public List<LakeLocation> GetLocations()
    {
        var locations = new List<LakeLocation>();
        foreach (string id in LocationIDs)
        {
            var location = TackleBox.Instance.LakeLocations.Get(id);

            // Unknown location IDs are replaced with the shared default location, so the list
            // always has one entry per ID in LocationIDs.
            locations.Add(location == null ? LakeLocation.DefaultLocation : location);
        }
        return locations;
    }

    public ExpirableItem License
    {
        get
        {
            return TackleBox.Instance.Expirables.Get(LicenseID);
        }
    }
}
