/*
 * Keeps the ordered list of fish caught and exposes it to the expression evaluator in two ways: as
 * variables written by AddToContext, and as "@" functions that read the bucket from the context
 * key "Bucket". InitializeEvaluatorFunctions registers the functions globally, once. The functions
 * return 0 when no bucket is in the context, so AddToContext must run on a context before they see
 * any fish. Counts, weights and lengths all go through one filter, sort and sum helper.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;


#pragma warning disable 0219

public class FishBucket 
{
    private System.Collections.Generic.List<FishEntry> AllFishCaught;
    
    public FishBucket()
    {
        AllFishCaught = new List<FishEntry>();
    }

    public static void InitializeEvaluatorFunctions()
    {
        // If the function has been created already, bail
        if (EvaluatorFunctions.HasFunction("@FishCount")) return;
        
        EvaluatorFunctions.AddFunction("@FishCount", EvaluatorFishCount, false);
        EvaluatorFunctions.AddFunction("@FishWeight", EvaluatorFishWeightAll, false);
        EvaluatorFunctions.AddFunction("@FishLength", EvaluatorFishLengthAll, false);
        EvaluatorFunctions.AddFunction("@TopFishWeight", new System.Func<EvaluatorVariables, string, double, double>(EvaluatorFishWeight), false);
        EvaluatorFunctions.AddFunction("@TopFishLength", new System.Func<EvaluatorVariables, string, double, double>(EvaluatorFishLength), false);
    }

    private static double EvaluatorFishCount(EvaluatorVariables context, string fishID)
    {
        var bucket = context.GetContextValue<FishBucket>("Bucket");

        if (bucket != null)
        {
            return bucket.GetNumberOfFishInBucket(fishID);
        }

        return 0;
    }

    private static double EvaluatorFishWeightAll(EvaluatorVariables context, string fishID)
    {
        // A top limit of 0 means every matching fish.
        return EvaluatorFishWeight(context, fishID, 0);
    }

    private static double EvaluatorFishWeight(EvaluatorVariables context, string fishID, double topLimit)
    {
        var bucket = context.GetContextValue<FishBucket>("Bucket");

        if (bucket != null)
        {
            // The evaluator's double is truncated, so a limit of 2.9 keeps 2 fish.
            return bucket.GetWeightOfFishInBucket(fishID, (int)topLimit);
        }

        return 0;
    }

    private static double EvaluatorFishLengthAll(EvaluatorVariables context, string fishID)
    {
        return EvaluatorFishLength(context, fishID, 0);
    }

    private static double EvaluatorFishLength(EvaluatorVariables context, string fishID, double topLimit)
    {
        var bucket = context.GetContextValue<FishBucket>("Bucket");

        if (bucket != null)
        {
            return bucket.GetLengthOfFishInBucket(fishID, (int)topLimit);
        }

        return 0;
    }
    
    public void AddToContext(EvaluatorVariables context)
    {
        context.SetContextValue("Bucket", this);

        // On an empty bucket only the context value is set; no variables are written, not even
        // Bucket.Count.
        if (AllFishCaught.Count > 0)
        {
            // "Fish." is the latest catch, "Fish.Last." the one before it, and "Fish.First." the
            // earliest. With one fish, "Fish." and "Fish.First." describe the same entry.
            SetVariablesForFish(context, "Fish.", AllFishCaught[AllFishCaught.Count - 1]);
            SetVariablesForFish(context, "Fish.First.", AllFishCaught[0]);

            if (AllFishCaught.Count > 1)
            {
                SetVariablesForFish(context, "Fish.Last.", AllFishCaught[AllFishCaught.Count - 2]);
            }

            context.SetVariable("Bucket.Count", GetNumberOfFishInBucket());
            context.SetVariable("Bucket.Weight", (double)GetWeightOfFishInBucket());
        }
    }

    private static void SetVariablesForFish(EvaluatorVariables context, string prefix, FishEntry fish)
    {
        context.SetVariable(prefix + "Weight", (double)fish.ReferenceFish.Weight[fish]);
        context.SetVariable(prefix + "Length", (double)fish.ReferenceFish.Length[fish]);
        context.SetVariable(prefix + "Size", (int)fish.Size.FishLevel);
        context.SetVariable(prefix + "Scale", (double)fish.Size.FishScale);
        context.SetVariable(prefix + "Legendary", fish.IsLegendary ? 1 : 0);
        // Sets a variable named by prefix plus the fish's ID to 1, so expressions can test which
        // species this was.
        context.SetVariable(prefix + fish.ReferenceFish.ID, 1);
    }

    public IEnumerable<FishEntry> AllFish
    {
        get { return AllFishCaught; }
    }

    public FishEntry LastFish
    {
        // Yields the default value on an empty bucket.
        get { return AllFishCaught.LastOrDefault(); }
    }

    public void AddFish(FishEntry entry)
    {
        AllFishCaught.Add(entry);
    }

    /// <summary>
    /// A null or empty fishID keeps every fish; otherwise a fish matches on either FishType or ID.
    /// A positive topLimit keeps the N largest: ranked by the summed value across all fish, or by
    /// Size within one ID. Weights 5, 3 and 8 with no ID and a limit of 2 sum to 13.
    /// </summary>
    private float CountFish(string fishID, int topLimit, System.Func<FishEntry, float> valueGetter)
    {
        var filteredFish = AllFishCaught.AsEnumerable();

        if (!string.IsNullOrEmpty(fishID))
        {
            filteredFish = filteredFish.Where(e => e.ReferenceFish.FishType == fishID || e.ReferenceFish.ID == fishID);
        }

        if (topLimit > 0)
        {
            System.Func<FishEntry, System.IComparable> orderByValue;
            if (string.IsNullOrEmpty(fishID))
            {
                // The float is boxed as IComparable for OrderByDescending.
                orderByValue = (e => (float)valueGetter(e));
            }
            else 
            {
                orderByValue = (e => e.Size);
            }
            filteredFish = filteredFish.OrderByDescending(orderByValue).Take(topLimit);
        }

        return filteredFish.Sum(e => valueGetter(e));
    }

    public int GetNumberOfFishInBucket(string fishID = null)
    {
        // Each fish contributes 1, so the sum is the count.
        return (int)CountFish(fishID, 0, _ => 1);
    }

    public float GetWeightOfFishInBucket(string fishID = null, int topLimit = 0)
    {
        return CountFish(fishID, topLimit, e => e.ReferenceFish.Weight[e]);
    }
    
    public float GetLengthOfFishInBucket(string fishID = null, int topLimit = 0)
    {
        return CountFish(fishID, topLimit, e => e.ReferenceFish.Length[e]);
    }
}
