/*
 * Weekly great-catches source, limited to the given lake or, when thisLakeOnly is false, to no
 * lake.
 */
using Rebar;

public class LakeGreatCatchesTickerMessageSource : WorldWideGreatCatchesTickerMessageSource
{
    public LakeGreatCatchesTickerMessageSource(Lake lake, bool thisLakeOnly) : base(thisLakeOnly ? lake : null, LeaderboardScope.Weekly)
    {
    }
}
