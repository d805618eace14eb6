/*
 * Runs a single-player outing with one active challenge per lake location, kept in the save's
 * challenge store. The constructor keeps or replaces that challenge. CurrentChallenge re-reads it
 * from the store on every access and picks a new one when none is active. Each caught fish, and
 * each end of fishing or of the outing, feeds the challenge. TryFinishChallenge then asks the
 * store to finish it, records the result in FinishedChallenge until ConsumeFinishedChallenge
 * clears it, and starts a fresh challenge. The game is untimed.
 */
using System;
using Rebar.Util;
using Rebar.Config;

public class SoloGame : Game
{
    public SoloGame(SaveGame saveGame, Lake lake, LakeLocation location, DateTime referenceTime)
        : base(saveGame, lake, location, referenceTime, lake.GetWeather(referenceTime), lake.GetWaterCondition(referenceTime))
    {
        if (this.SaveGame != null)
        {
            this.ChooseChallenge(false);
        }
    }

    public ChallengeData CurrentChallenge
    {
        get
        {
            ChallengeData data = this.SaveGame.Challenges.GetActiveChallenge(this.Location);
            if (data != null)
            {
                return data;
            }
            else return this.ChooseChallenge(true);
        }
    }

    public ChallengeData FinishedChallenge
    {
        get;
        private set;
    }

    public void ConsumeFinishedChallenge()
    {
        this.FinishedChallenge = null;
    }

    public bool ChallengeSeen
    {
        get;
        set;
    }

    public bool LastFishCaughtCountsTowardChallenge
    {
        get;
        private set;
    }

    public override bool ShouldShowLoadout
    {
        get
        {
            return !this.ChallengeSeen;
        }
    }

    private ChallengeData ChooseChallenge(bool forceNew)
    {
        ChallengeData data = SaveGame.Challenges.GetActiveChallenge(Location);
        // A stored challenge is kept only if it exists, is valid for this location and save, and
        // is neither failed nor completed. Otherwise, or when forceNew is set, the store selects a
        // new one and ChallengeSeen is reset, so ShouldShowLoadout becomes true again.
        if (forceNew || data == null || data.Challenge == null || data.Challenge.IsInvalid(Location, SaveGame) || data.IsFailed(SaveGame) || data.IsCompletedSuccessfully(SaveGame))
        {
            data = SaveGame.Challenges.SelectActiveChallenge(Location, true);
            ChallengeSeen = false;
        }
        // Every path starts an attempt at the current elapsed time, including when the existing
        // challenge is kept.
        data.StartChallengeAttempt(TimeElapsed);
        return data;
    }

    private void TryFinishChallenge()
    {
        if (SaveGame.Challenges.FinishChallenge(CurrentChallenge))
        {
            FinishedChallenge = CurrentChallenge;
            if (FinishedChallenge.IsFailed(SaveGame))
            {
                AnalyticsEvents.ChallengeFailed(FinishedChallenge.Challenge);
            }
            else
            {
                AnalyticsEvents.ChallengeSucceeded(FinishedChallenge.Challenge);
            }
            ChooseChallenge(true);
        }
    }

    public override void CaughtFish(FishEntry fish)
    {
        base.CaughtFish(fish);
        // A default StartDate is treated as no fish having counted yet, so the started event fires
        // only on the first counting catch.
        bool firstFish = CurrentChallenge.StartDate == default(DateTime);
        LastFishCaughtCountsTowardChallenge = CurrentChallenge.CaughtFish(fish, GenerateContext());
        if (firstFish && LastFishCaughtCountsTowardChallenge)
        {
            AnalyticsEvents.ChallengeStarted(CurrentChallenge.Challenge);
        }
        TryFinishChallenge();
    }

    public override void EndFishing(GameFishingEndReason reason)
    {
        ChallengeData challenge = CurrentChallenge;
        // The attempt is updated with the elapsed time before the finish check, and both happen
        // before the base class ends fishing.
        challenge.ContinueOrEndChallengeAttempt(TimeElapsed);
        TryFinishChallenge();
        base.EndFishing(reason);
    }

    public override void EndOuting()
    {
        ChallengeData challenge = CurrentChallenge;
        challenge.ContinueOrEndChallengeAttempt(TimeElapsed);
        TryFinishChallenge();
        base.EndOuting();
    }

    public override bool TimedGame
    {
        get
        {
            return false;
        }
    }

    public override float TimeRemaining
    {
        get
        {
            return 0f;
        }
    }

    protected override void AddToContext(EvaluatorVariables context)
    {
        base.AddToContext(context);
        context.SetVariable("Game.Mode", 1d);
    }
}
