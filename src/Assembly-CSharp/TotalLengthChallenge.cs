/*
 * Scores a challenge by the summed length of caught fish and formats that amount in feet, or in
 * miles when alternative units are enabled.
 */
using System.Collections.Generic;
using System.Linq;

public class TotalLengthChallenge : Challenge
{
    public TotalLengthChallenge(Dictionary<string, object> dict, int index)
        : base(dict, index)
    {
    }

    public override float GetCurrentValue(ChallengeData challengeData, SaveGame saveGame)
    {
        // Each fish's length comes from its reference fish's Length indexer, looked up with the
        // caught entry itself.
        return challengeData.GetFishCaught().Sum(e => e.ReferenceFish.Length[e]);
    }

    /// <summary>
    /// format receives the amount, then the unit word, then the time. Without alternative units
    /// everything stays in feet. With them, 5280 through 5543 show as "1 mile", and 6000 shows as
    /// 6000 / 5280 rounded to one decimal, i.e. "1.1" miles.
    /// </summary>
    public override string GetDisplayAmount(string format, string time, int amount, bool useAlternativeUnits, SaveGame saveGame)
    {
        if (amount == 1)
            return string.Format(format, 1, "foot", time);
        else
        if (!useAlternativeUnits || amount < 5280)
            return string.Format(format, amount, "feet", time);
        else
        if (amount < 5544)
            return string.Format(format, 1, "mile", time);
        return string.Format(format, (amount / 5280f).ToString("0.#"), "miles", time);
    }
}
