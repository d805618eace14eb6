/*
 * Tracks a challenge by the summed weight of every fish caught and formats the amount in pounds,
 * or in tons when alternative units are requested.
 */
using System.Collections.Generic;
using System.Linq;

public class TotalWeightChallenge : Challenge
{
    public TotalWeightChallenge(Dictionary<string, object> dict, int index)
        : base(dict, index)
    {
    }

    public override float GetCurrentValue(ChallengeData challengeData, SaveGame saveGame)
    {
        // Each fish's weight is looked up through its reference fish, indexed by the caught entry.
        return challengeData.GetFishCaught().Sum(e => e.ReferenceFish.Weight[e]);
    }

    /// <summary>
    /// The format receives the number, the unit word and the time, in that order.
    /// </summary>
    public override string GetDisplayAmount(string format, string time, int amount, bool useAlternativeUnits, SaveGame saveGame)
    {
        if (amount == 1)
            return string.Format(format, 1, "pound", time);
        else
        if (!useAlternativeUnits || amount < 2000)
            return string.Format(format, amount, "pounds", time);
        else
        if (amount < 2100)
            return string.Format(format, 1, "ton", time);
        // Divides by 2000 and keeps at most one decimal, so 5000 shows "2.5 tons".
        return string.Format(format, (amount / 2000f).ToString("0.#"), "tons", time);
    }
}
