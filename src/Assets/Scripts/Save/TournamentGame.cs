/*
 * A tournament variant of Game that runs against a countdown made of the tournament's outing
 * duration plus any time granted through AddTime, with recasts charging elapsed time. Each caught
 * fish that passes the tournament's completion check is recorded with a value from the
 * tournament's fish order, and GetTournamentFish returns those fish highest value first. A score
 * passed to TournamentScoreAvailable enables submission. SubmitScore sends it with a submission
 * number one past those already recorded, and records the submission unless the reply is a network
 * error. AddToContext publishes tournament variables and the game itself, so
 * TournamentGameFromContext can recover it from an evaluator context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Config;
using Rebar.Util;

public class TournamentGame : Game
{
    public readonly AldedexTournament Tournament;
    private TimeSpan OutingDuration;
    private float TimeAdded;

    public TournamentGame(SaveGame saveGame, Lake lake, LakeLocation location, DateTime referenceTime, AldedexTournament tournament)
        : base(saveGame, lake, location, referenceTime, tournament.Weather, tournament.WaterCondition)
    {
        this.Tournament = tournament;
        this.OutingDuration = tournament.OutingDuration;
    }

    public long TournamentScore
    {
        get;
        private set;
    }

    public override bool TimedGame
    {
        get
        {
            return true;
        }
    }

    public override float TimeRemaining
    {
        get
        {
            // Remaining seconds: for example, a 600 s outing with 30 s added and 650 s elapsed
            // gives -20, so the value can go below zero.
            return (float)OutingDuration.TotalSeconds + this.TimeAdded - this.TimeElapsed;
        }
    }

    public void AddTime(float time)
    {
        // The count of grants is kept apart from the total seconds granted.
        TimeAddedCount++;
        TimeAdded += time;
    }

    public int TimeAddedCount
    {
        get;
        private set;
    }

    public int RecastCount
    {
        get;
        private set;
    }

    public override void FishHooked()
    {
        // Hooking a fish ends the recast streak, so the next recast is priced from its base cost
        // again.
        RecastCount = 0;
    }

    public override void Recast()
    {
        TimeElapsed += this.RecastDuration();

        float tr = TimeRemaining;
        if (tr < 0f)
        {
            TimeElapsed += -tr;
        }

        // The count is raised after the charge, so the first recast of a streak is priced with a
        // count of 0.
        RecastCount++;
    }

    public int RecastDuration()
    {
        // The context carries save-game and tournament variables plus the current streak, so the
        // configured formula can depend on any of them.
        EvaluatorVariables eval = new EvaluatorVariables();
        this.SaveGame.AddToContext(eval);
        AddToContext(eval);
        eval["Recast.Count"] = this.RecastCount;

        TackleBox Box = TackleBox.Instance;
        // The fallback grows by 5 s for each recast in the streak: a count of 0 gives 5 and a
        // count of 2 gives 15.
        int defaultTime = (5 * (this.RecastCount + 1));
        int result = Box.GetIntValue("Recast.ElapsedTime", eval, defaultTime);
        return result;
    }

    /// <summary>
    /// Keyed by fish entry, so catching the same entry again overwrites its value rather than
    /// adding a second ranking.
    /// </summary>
    Dictionary<FishEntry, double> RelevantFishByValue = new System.Collections.Generic.Dictionary<FishEntry, double>();

    public override void CaughtFish(FishEntry fish)
    {
        base.CaughtFish(fish);
        EvaluatorVariables context = GenerateContext();
        // Only catches that satisfy the tournament's completion action are ranked; the others
        // still go through the base handling but are ignored here.
        if (Tournament.Completion.EvaluateAction(this.SaveGame, context))
        {
            RelevantFishByValue[fish] = Tournament.Completion.FishOrder.GetValue(context);
        }
    }

    public List<FishEntry> GetTournamentFish()
    {
         return RelevantFishByValue.OrderByDescending(kvp => kvp.Value).Select(kvp => kvp.Key).ToList();
    }

    public void TournamentScoreAvailable(long score)
    {
        TournamentScore = score;
    }

    public bool CanSubmit
    {
        get
        {
            // Zero, including the default before any score arrives, and negative scores block
            // submission.
            return TournamentScore > 0;
        }
    }

    public void PrepareForNewOutingTo(LakeLocation newLocation)
    {
        this.reshowLoadoutForNewLocation = true;
        Location = newLocation;
    }

    private bool reshowLoadoutForNewLocation = false;

    public override bool ShouldShowLoadout
    {
        get
        {
            // Reading the property consumes the one-shot flag set by PrepareForNewOutingTo, so the
            // loadout is shown again only once after a move; it is also shown whenever no time has
            // elapsed.
            var result = reshowLoadoutForNewLocation;
            reshowLoadoutForNewLocation = false;
            return result || TimeElapsed == 0f;
        }
    }

    public void SubmitScore(Rebar.Sauron.TeamPlay.TeamPlayCallback<Rebar.Sauron.TeamPlay.Tournament> callback)
    {
        if (TournamentScore > 0)
        {
            // When offline, the callback at once receives a synthesized NetworkError response, and
            // nothing is sent or counted.
            if (ApplicationUtils.InternetReachability == UnityEngine.NetworkReachability.NotReachable)
            {
                if (callback != null)
                {
                    callback(new Rebar.Sauron.TeamPlay.Response<Rebar.Sauron.TeamPlay.Tournament>(null, default(Rebar.Sauron.TeamPlay.Headers), DateTime.MinValue, new Rebar.Sauron.TeamPlay.Error(Rebar.Sauron.TeamPlay.ErrorType.NetworkError)), null);
                }
            }
            else
            {
                SaveGame.TeamPlay.Session.LocalPlayer.ProfileData = SaveGame.TeamPlay.CreateProfileData();
                // The submission number is one past the count already recorded for this
                // tournament: two earlier submissions give 3.
                Tournament.SubmitScore(TournamentScore, 1+SaveGame.GameData.TeamPlay.GetScoreSubmissions(Tournament.TournamentID), delegate(Rebar.Sauron.TeamPlay.Response<Rebar.Sauron.TeamPlay.Tournament> result, Rebar.Sauron.TeamPlay.Tournament tournament)
                {
                    // Any reply except a network error, including other server errors, is counted
                    // as a submission.
                    if (result.Error == null || result.Error.Type != Rebar.Sauron.TeamPlay.ErrorType.NetworkError)
                    {
                        SaveGame.GameData.TeamPlay.ScoreSubmitted(Tournament.TournamentID);
                    }
                    if (callback != null)
                    {
                        callback(result, tournament);
                    }
                });
            }
        }
        else if (callback != null)
        {
            // Without a positive score, BadRequest is reported without contacting the server.
            callback(new Rebar.Sauron.TeamPlay.Response<Rebar.Sauron.TeamPlay.Tournament>(null, default(Rebar.Sauron.TeamPlay.Headers), DateTime.MinValue, new Rebar.Sauron.TeamPlay.Error(Rebar.Sauron.TeamPlay.ErrorType.BadRequest)), null);
        }
    }

    protected override void AddToContext(EvaluatorVariables context)
    {
        base.AddToContext(context);
        context.SetVariable("Game.Mode", 2d);
        context.SetVariable("Tournament.ID", (double)Tournament.TournamentID);
        context.SetVariable("Tournament.Schedule", (double)Tournament.TournamentSchedule.TournamentScheduleID);
        context.SetVariable("Outing.Duration", Tournament.OutingDuration.TotalSeconds);
        // The game object itself is stored so that TournamentGameFromContext can fetch it back out
        // of the same context.
        context.SetContextValue("TournamentGame", this);
    }

    public static TournamentGame TournamentGameFromContext(EvaluatorVariables context)
    {
        if (context == null)
        {
            // With a non-null context that lacks the entry, the lookup's default of null is
            // returned instead.
            return null;
        }
        return context.GetContextValue<TournamentGame>("TournamentGame", null);
    }
}
