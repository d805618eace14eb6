/*
 * Builds a fishing challenge from a config dictionary and answers questions about it during play:
 * which caught fish count, what goal and progress text to show, whether it succeeded or failed
 * within its time limit, and how well it suits a lake location. The constructor turns the optional
 * fish type list and constraint expression into FishTypes and FishFitsConstraints, which
 * DoesFishCount then checks together. Progress comes from the abstract GetCurrentValue that
 * subclasses supply, and the goal, remaining-text and completion methods all compare it against
 * FishNumber. ChallengeWeight and IsInvalid decide whether the challenge may be offered at a
 * location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;

public abstract class Challenge : Item
{
    /// <summary>
    /// Null means any fish type qualifies; a non-null empty set means none does.
    /// </summary>
    protected readonly HashSet<string> FishTypes;
    /// <summary>
    /// Only true when FishTypes is non-null; it makes ChallengeWeight require every listed type at
    /// the location instead of just one.
    /// </summary>
    protected bool NeedAllFishTypes;

    public string RemainingText;

    public int FishNumber;
    
    public AwardData Awards;

    public bool Skippable;

    public int TimeAllowed;

    public int MinLevel;

    /// <summary>
    /// Per-fish constraint evaluated against the catch context; stays null when no constraint was
    /// given, it failed to parse, or it reduced to a constant.
    /// </summary>
    EvaluatorFunc FishFitsConstraints;

    static Challenge defaultChallenge;

    public Challenge(Dictionary<string, object> dict, int index) : base(dict, index)
    {
        // An absent or empty list leaves FishTypes null, so no type filter applies.
        List<object> list = dict.GetList<string>("fishTypes");
        if (list != null && list.Count > 0)
        {
            FishTypes = new HashSet<string>(list.Cast<string>().ToList());
        }
        else
        {
            FishTypes = null;
        }

        NeedAllFishTypes = FishTypes != null && dict.GetValueType<bool>("needAllFish");

        RemainingText = dict.Get<string, string, object>("remainingText", "{0} to go");

        FishNumber = dict.GetValueType<int>("value", 3);

        Awards = new AwardData();
        Awards.AddRaputation(dict.GetValueType<int>("reputationAward", 20));
        Awards.AddBasicCurrency(dict.GetValueType<int>("basicCurrencyAward", 0));
        Awards.AddPremiumCurrency(dict.GetValueType<int>("premiumCurrencyAward", 0));

        // Defaults to -1; zero or less means no limit to GetTime, IsChallengeCompletedSuccessfully
        // and IsChallengeFailed.
        TimeAllowed = dict.GetValueType<int>("timeAllowed", -1);

        // Defaults to true for every challenge except the tutorial challenge, whose default is
        // false.
        Skippable = dict.GetValueType<bool>("skippable", ID != "tutorialChallenge");

        MinLevel = dict.GetValueType<int>("minLevel");

        string constraint = dict.Get<string, string, object>("constraint", null);
        if (!string.IsNullOrEmpty(constraint))
        {
            bool isConstant;
            FishFitsConstraints = ExpressionParser.ParseInfixToFunction(constraint, out isConstant);

            if (FishFitsConstraints != null)
            {
                // A constant constraint is evaluated once here with no context and then dropped;
                // if it is zero, FishTypes becomes an empty set so DoesFishCount rejects every
                // fish, and if nonzero FishTypes stays as parsed.
                if (isConstant)
                {
                    bool passes = FishFitsConstraints.Invoke(null).IsNonZero();
                    FishFitsConstraints = null;
                    if (!passes)
                    {
                        FishTypes = new HashSet<string>();
                    }
                }
            }
        }
    }

    public virtual bool DoesFishCount(FishEntry fish, EvaluatorVariables context)
    {
        // A fish counts only if it passes the constraint and, when a type filter exists, either
        // its reference fish's FishType or its ID is listed.
        return (FishFitsConstraints == null || FishFitsConstraints.Invoke(context).IsNonZero()) && (FishTypes == null || FishTypes.Contains(fish.ReferenceFish.FishType) || FishTypes.Contains(fish.ReferenceFish.ID));
    }

    public string GetTime(float timeElapsed)
    {
        if (TimeAllowed <= 0)
        {
            return string.Empty;
        }

        // Elapsed seconds are truncated: a 150-second limit with 29.7 elapsed leaves 121, shown as
        // 2 min 1 sec.
        int timeLeft = TimeAllowed - (int)timeElapsed;

        if (timeLeft < 60)
        {
            //Less than a minute is left, show the exact number of seconds left.
            return timeLeft + " seconds";
        }

        if ((timeLeft % 60) == 0)
        {
            //Sometimes there will be no extra seconds.
            if (timeLeft == 60)
            {
                //We want to say "minute" and not "minutes."
                return "1 minute";
            }
            // For example 120 seconds left gives 2 minutes.
            return (timeLeft / 60) + " minutes";
        }

        return (timeLeft / 60) + " min " + (timeLeft % 60) + " sec.";
    }

    public virtual string GetDisplayAmount(string format, string time, int amount, bool useAlternativeUnits, SaveGame saveGame)
    {
        // Placeholder {0} receives the amount, {1} an empty string and {2} the time text; the unit
        // flag and save game are not used by this version.
        return string.Format(format, amount, string.Empty, time);
    }

    public virtual bool IsChallengeCompletedSuccessfully(ChallengeData challengeData, SaveGame saveGame)
    {
        float currentValue = GetCurrentValue(challengeData, saveGame);
        // Elapsed time is truncated before comparing, so 30.9 seconds against a 30-second limit
        // still counts as in time here.
        return (TimeAllowed <= 0 || (int)challengeData.ElapsedTime <= TimeAllowed) && currentValue >= FishNumber;
    }

    public virtual bool IsChallengeFailed(ChallengeData challengeData, SaveGame saveGame)
    {
        // Uses the untruncated elapsed time.
        return (TimeAllowed > 0 && challengeData.ElapsedTime > TimeAllowed);
    }

    public virtual string GetGoalText(ChallengeData challengeData, SaveGame saveGame)
    {
        // Without challenge data progress is zero, so the whole FishNumber is shown. The shortfall
        // is rounded up: FishNumber 3 with progress 1.2 shows 2.
        float currentValue = challengeData != null ? GetCurrentValue(challengeData, saveGame) : 0;
        float amount = FishNumber - currentValue;
        float elapsedTime = challengeData != null ? challengeData.ElapsedTime : 0;
        return GetDisplayAmount(Description, GetTime(elapsedTime), Mathf.CeilToInt(amount), true, saveGame);
    }

    public virtual string GetRemainingText(ChallengeData challengeData, SaveGame saveGame)
    {
        float currentValue = challengeData != null ? GetCurrentValue(challengeData, saveGame) : 0;
        float amount = FishNumber - currentValue;
        float elapsedTime = challengeData != null ? challengeData.ElapsedTime : 0;
        // Same computation as GetGoalText, formatted with RemainingText instead of Description.
        return GetDisplayAmount(RemainingText, GetTime(elapsedTime), Mathf.CeilToInt(amount), true, saveGame);
    }

    public virtual int ChallengeWeight(LakeLocation location, SaveGame saveGame)
    {
        if (FishTypes != null)
        {
            // With three listed types, NeedAllFishTypes needs all three present at the location,
            // otherwise one suffices; a shortfall returns -1000.
            int fishCount = FishTypes.Intersect(location.GetFishInLocation()).Count();
            int fishRequired = NeedAllFishTypes ? FishTypes.Count : 1;
            if (fishCount < fishRequired)
            {
                return -1000;
            }
        }

        // The tutorial challenge is favoured only at the tutorial lake and excluded everywhere
        // else.
        if (ID == "tutorialChallenge")
        {
            if (location.Lake.ID == "lakeTutorial")
            {
                return 2;
            }
            else
            {
                return -1000;
            }
        }
        return 0;
    }

    public bool IsInvalid(LakeLocation location, SaveGame saveGame)
    {
        // Any negative weight, or a player level below MinLevel, rules the challenge out.
        return (ChallengeWeight(location, saveGame) < 0) || (saveGame.GameData.Player.Level < MinLevel);
    }

    public abstract float GetCurrentValue(ChallengeData challengeData, SaveGame saveGame);

    public static Challenge DefaultChallenge
    {
        get
        {
            if (defaultChallenge == null)
            {
                // Built once on first access from a dictionary holding only an id and name, then
                // reused.
                defaultChallenge = new TotalCountChallenge(new Dictionary<string, object>()
                {
                    {"id", "defaultChallenge"},
                    {"name", "Default challenge"}
                }, 0);
            }

            return defaultChallenge;
        }
    }
}
