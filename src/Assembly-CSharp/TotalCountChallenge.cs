/*
 * Scores a challenge by how many fish are counted as caught in its challenge data.
 */
using System.Collections.Generic;

public class TotalCountChallenge : Challenge
{
    public TotalCountChallenge(Dictionary<string, object> dict, int index)
        : base(dict, index)
    {
    }

    public override float GetCurrentValue(ChallengeData challengeData, SaveGame saveGame)
    {
        return challengeData.CountFishCaught();
    }
}
