/*
 * A solo game fixed to the first location of the tutorial lake at a constant reference time. It
 * grants a fish finder, cannot be failed or paused, and triples lure attraction. Its EndOuting
 * only removes this object's notification observers.
 */
using System;
using System.Globalization;
using Rebar.Config;
using Rebar.Util;

public class TutorialGame : SoloGame
{
    public TutorialGame(SaveGame saveGame) : base(saveGame, TutorialLake, TutorialLake.GetLocations()[0], new DateTime(2015, 1, 1, CultureInfo.InvariantCulture.Calendar))
    {
        this.Player.HasFishFinder = true;
    }

    private const float TutorialLureAttractionMultiplier = 3;

    private static Lake TutorialLake
    {
        get { return TackleBox.Instance.Lakes.Get("lakeTutorial"); }
    }

    public override bool CanFail
    {
        get
        {
            return false;
        }
    }

    public override bool CanPause
    {
        get
        {
            return false;
        }
    }

    public override void EndOuting()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    public override float AdjustAttraction(float baseAttraction, LureBehavior lure, FishSwimBehavior fish)
    {
        // For example, if the base adjustment returns 0.2, the tutorial returns 0.6.
        return base.AdjustAttraction(baseAttraction, lure, fish) * TutorialLureAttractionMultiplier;
    }
}
