/*
 * Ticker source that builds "Great catch!" messages from the top score of each fish-weight
 * leaderboard and returns one of them at random on each call. Loading is lazy: the first call
 * starts the asynchronous score loads and returns null, and later calls keep returning null until
 * every leaderboard callback has reported. After that, Messages holds one message per board that
 * had at least one score. Once Messages is set, this class never reloads it.
 */
using System;
using System.Collections.Generic;
using Rebar;

public class WorldWideGreatCatchesTickerMessageSource : ITickerMessageSource
{
    private static readonly TimeSpan CachedLife = TimeSpan.FromMinutes(5);

    private readonly Lake Lake;
    private readonly LeaderboardScope Scope;
    private List<ITickerMessage> Messages;
    private bool Loading;

    /// <summary>
    /// The public constructor passes a null lake; thisWeek selects the weekly scope, and false
    /// selects the overall scope.
    /// </summary>
    public WorldWideGreatCatchesTickerMessageSource(bool thisWeek = true) : this(null, thisWeek ? LeaderboardScope.Weekly : LeaderboardScope.Overall)
    {
    }

    protected WorldWideGreatCatchesTickerMessageSource(Lake lake, LeaderboardScope scope)
    {
        Lake = lake;
        Scope = scope;
    }

    public ITickerMessage NextMessage(SaveGame saveGame)
    {
        if (Messages == null)
        {
            LoadMessages();
            return null;
        }
        if (Messages.Count == 0)
        {
            return null;
        }
        return Messages[UnityEngine.Random.Range(0, Messages.Count)];
    }

    private void LoadMessages()
    {
        // Loading is never cleared, so each instance starts its loads at most once.
        if (Loading)
        {
            return;
        }
        Loading = true;
        var found = new List<ITickerMessage>();
        var leaderboards = TackleBox.Instance.AllActions.GetLeaderboards(GameLeaderboards.LeaderboardType.FishWeight, Lake);
        // pending counts the callbacks still outstanding. With no leaderboards, the empty list is
        // published at once and NextMessage keeps returning null.
        int pending = leaderboards.Count;
        if (pending == 0)
        {
            Messages = found;
            return;
        }
        foreach (var leaderboard in leaderboards)
        {
            // Copied into a local, so each callback captures its own board.
            var board = leaderboard;
            LeaderboardsManager.LoadScores(board.LeaderboardID, Scope, false, CachedLife, scores =>
            {
                // A null or empty score list adds no message but still counts down pending, so one
                // empty board does not hold back the rest.
                if (scores != null && scores.Count > 0)
                {
                    found.Add(new SimpleTickerMessage(CatchText(board, scores[0])));
                }
                // Messages is assigned only when the last callback arrives, so NextMessage never
                // sees a partly filled list.
                if (--pending == 0)
                {
                    Messages = found;
                }
            });
        }
    }

    private string CatchText(EvaluatedLeaderboard leaderboard, LeaderboardScore score)
    {
        // E.g. in the weekly scope this gives "Great catch! <name> has the biggest <board> this
        // week: " followed by the weight string.
        string when = Scope == LeaderboardScope.Weekly ? "this week" : "ever";
        return "Great catch! " + score.DisplayName + " has the biggest " + leaderboard.Name + " " + when + ": " + Units.GetWeightString(score.GetScoreAsWeightInPounds());
    }
}
