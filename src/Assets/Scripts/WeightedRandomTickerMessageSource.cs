/*
 * Ticker source that picks one of its child sources at random, in proportion to its weight in the
 * parallel Weights array, and asks it for a message. If that child returns nothing, the following
 * children are tried in wrap-around order, and null comes back only when none of them yields a
 * message.
 */
using System.Linq;

public class WeightedRandomTickerMessageSource : ITickerMessageSource
{
    private readonly float[] Weights;
    private readonly ITickerMessageSource[] Sources;

    public WeightedRandomTickerMessageSource(float[] weights, ITickerMessageSource[] sources)
    {
        Weights = weights;
        Sources = sources;
    }

    public ITickerMessage NextMessage(SaveGame saveGame)
    {
        // pick falls between 0 and the total weight, and subtracting weights in order finds the
        // slot it lands in. E.g. with weights [1,3] and pick 2.5: 2.5 ≥ 1, so pick becomes 1.5 and
        // first becomes 1. The loop stops at the last source, so leftover rounding never indexes
        // past the end.
        float pick = UnityEngine.Random.value * Weights.Sum();
        int first = 0;
        while (first < Sources.Length - 1 && pick >= Weights[first])
        {
            pick -= Weights[first];
            first++;
        }
        for (int i = 0; i < Sources.Length; i++)
        {
            ITickerMessage message = Sources[(first + i) % Sources.Length].NextMessage(saveGame);
            if (message != null)
            {
                return message;
            }
        }
        return null;
    }
}
