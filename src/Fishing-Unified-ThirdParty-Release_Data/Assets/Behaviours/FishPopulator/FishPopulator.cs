using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using Random = UnityEngine.Random;

public class FishPopulator
{
    private LakeLocation Location;
    private float LegendaryPercent;
    private string Modifier;

    /// <summary>
    /// Constructs a new populator object.
    /// </summary>
    /// <param name="game">The Game object containing the current lake information.</param>
    public FishPopulator(Game game)
    {
        this.Location = game.Location;
        this.Modifier = game.PopulationModifier;
		this.LegendaryPercent = game.Lake.LegendaryPercent;
        
        foreach (var id in this.Location.GetFishInLocation())
        {
            var fish = TackleBox.Instance.Fish.Get(id);
            if (fish == null)
            {
                Debug.LogError("Invalid fish ID " + id);
                continue;
            }
            if (Application.isPlaying)
            {
                fish.LoadPrefab();
            }
        }
    }

    /// <summary>
    /// Creates a fish population. The actual population is variable and based on the possible fish within the lake as well as a
    /// random population size.
    /// </summary>
    /// <param name="castResult">Information about the cast, including accuracy and other effects.</param>
    /// <returns>A list of prefabs that should be added to the lake. Empty list if nothing is possible with the current lake or hotspot environment.</returns>
    public List<FishSpawnProperties> CreatePopulation(CastResult castResult)
    {
        var accuracy = castResult.Accuracy;

        var toReturn = new List<FishSpawnProperties>();

        var variables = new EvaluatorVariables();
        variables.Add("luck", Random.value);
        variables.Add("accuracy", castResult.Accuracy);

        string baseKey = ValueDictPopulationKey(castResult.Hotspot);

        var awardLureChanceString = baseKey + ".LureChance";
        var awardLureChance = (float)TackleBox.Instance.GetValue(awardLureChanceString, variables, 1.0 / 30.0);
        
        float[] sizeCutoffs;

        if (castResult.Hotspot == HotspotType.Normal)
        {
            sizeCutoffs = new float[]{.5f, .4f, .1f};
        }
        else if (castResult.Hotspot == HotspotType.Secret)
        {
            sizeCutoffs = new float[]{0f, .6f, .4f};
        }
        else if (castResult.Hotspot == HotspotType.SmartZone)
        {
            sizeCutoffs = new float[]{.67f, .33f, 0f};
        }
        else
        {
            sizeCutoffs = new float[]{1.0f, 0.0f, 0f};
        }
        
        // Data driven
        sizeCutoffs = new float[] {
            (float) TackleBox.Instance.GetValue (baseKey + ".Medium", variables, sizeCutoffs [0]),
            (float) TackleBox.Instance.GetValue (baseKey + ".Large", variables, sizeCutoffs [1]),
            (float) TackleBox.Instance.GetValue (baseKey + ".Monster", variables, sizeCutoffs [2])
        };

        // Normalize the value.
        var sum = sizeCutoffs.Sum();
        if (sum == 0)
        {
            sizeCutoffs = new float[]{1f, 1f, 1f};
        }
        else if (sum != 1f)
        {
            sizeCutoffs[0] /= sum;
            sizeCutoffs[1] /= sum;
            sizeCutoffs[2] /= sum;
        }

		sizeCutoffs [2] -= LegendaryPercent;
		sizeCutoffs [1] += sizeCutoffs [0];
		sizeCutoffs [2] += sizeCutoffs [1];

        // Obtain all fish (and their weights) that match the accuracy, hotspot, and CastResult charactersitics (other things, like season, may
        // have been factored in when this population was created.)
        var actualPopulation = Location.GetPopulation(castResult, Modifier).ToList();

        foreach (LakeLocation.PopulationWeight populationWeight in actualPopulation)
        {
            toReturn.Add(CreateFishSpawnProperties(populationWeight, castResult, sizeCutoffs, ref awardLureChance));
        }

        var totalPopKey = baseKey + ".Total";

        // Generate a random population size, but don't make it too random (which would look silly)
        // Smaller numbers for non-dozers.
        var minPopSize = Mathf.Lerp(3, 5, accuracy);
        var maxPopSize = Mathf.Lerp(6, 8, accuracy);
        
        // Double if we're in a hotspot.
        if (castResult.Hotspot != HotspotType.None)
        {
            minPopSize *= 2;
            maxPopSize *= 2;
        }

        var randomPopSize = Random.Range(minPopSize, maxPopSize);
        
        // Generate actual size
        var populationSize = Mathf.RoundToInt((float)TackleBox.Instance.GetValue(totalPopKey, variables, randomPopSize));

        // Obtain the sum of the weights so we can get a value from 0 to 1.
        var totalWeight = actualPopulation.Sum(e => e.Weight);

        // Generate the fish.
        while (actualPopulation.Count > 0 && toReturn.Count < populationSize)
        {
            var value = Random.value * totalWeight;
            foreach (LakeLocation.PopulationWeight populationWeight in actualPopulation)
            {
                if (value <= populationWeight.Weight)
                {
                    toReturn.Add(CreateFishSpawnProperties(populationWeight, castResult, sizeCutoffs, ref awardLureChance));
                    break;
                };
                value -= populationWeight.Weight;
            }
        }

        return toReturn;
    }

    private FishSpawnProperties CreateFishSpawnProperties(LakeLocation.PopulationWeight population, CastResult result, float[] sizeCutoffs, ref float awardLureChance)
    {
        var toReturn = new FishSpawnProperties();

        toReturn.Fish = population.GenerateRandomEntry(result, sizeCutoffs);

        if (!toReturn.Fish.IsLegendary && Random.value < awardLureChance)
        {
            toReturn.AwardedLure = TackleBox.Instance.Inventory.GetItems<Lure>().Where(e => e.GetStoreItem()?.VirtualCurrency == CurrencyType.Basic).ToList().RandomElement();
            awardLureChance = 0f;
        }

        return toReturn;
    }

    private static string ValueDictPopulationKey(HotspotType hotspot)
    {
        switch (hotspot)
        {
            case HotspotType.None:
                return "Population.Default";
            case HotspotType.Normal:
                return "Population.Hotspot";
            case HotspotType.Secret:
                return "Population.Secret";
            case HotspotType.SmartZone:
                return "Population.SmartZone";
            default:
                return "Population.Default";
        }
    }

    public void PopulateLake(FishPopulationArea populationArea, IEnumerable<FishSpawnProperties> entries)
    {
        foreach (var entry in entries)
        {
            if (entry.Fish.ReferenceFish != null)
            {
                var obj = GameObject.Instantiate<GameObject>(entry.Fish.ReferenceFish.Prefab);
                obj.SendMessage("SetFishEntry", entry.Fish);
                if (entry.AwardedLure != null)
                {
                    obj.SendMessage("SetAwardedLure", entry.AwardedLure);
                }
                obj.transform.parent = populationArea.transform;
                obj.transform.position = populationArea.RandomPositionInside;
            }
        }
    }
}
