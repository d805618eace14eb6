/*
 * Maps each SoundEffect to the clip name, category, volume, pitch and looping flag used to play
 * it. The static table is built once with the UI and Gameplay helpers, which fix the category and
 * fill in defaults. GetSoundInfo is the lookup entry point: it goes through
 * GetOverrideOrDefaultSoundInfo and logs a warning when an effect has no entry. Callers get null
 * for unmapped effects, so they must handle that case.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundFileMapper
{
    /// <summary>
    /// Several effects share one clip and differ only in settings. Premium currency reuses the
    /// rewards clip at pitch 0.7, and the jig entries rise in volume from 0.125 for the first three
    /// to 0.75, so CorrectJig6 is set six times as loud as CorrectJig1. Only the steady slow and
    /// fast reeling entries loop; the transitions between them play once.
    /// </summary>
    private static Dictionary<SoundEffect, SoundEffectInfo> DefaultSoundEffectMappings = new Dictionary<SoundEffect, SoundEffectInfo>
    {
        { SoundEffect.UIButtonDown, UI("SFX_UI_Click_Forward") },
        { SoundEffect.UIButtonUp, UI("") },

        { SoundEffect.ChallengePortionComplete, UI("SFX_Results_Portion_Complete") },
        { SoundEffect.ChallengeComplete, UI("SFX_Results_Challenge_Complete") },
        { SoundEffect.ChallengeFailed, UI("SFX_Results_Challenge_Fail") },
        { SoundEffect.ChallengeSkipped, UI("SFX_Menu_Challenge_Skip") },

        { SoundEffect.RewardsClaimBasicCurrency, UI("SFX_Menu_Rewards") },
        { SoundEffect.RewardsClaimPremiumCurrency, UI("SFX_Menu_Rewards", 1f, 0.7f) },

        { SoundEffect.SellCatch, UI("SFX_Results_SellCatch") },

        { SoundEffect.TournamentStart, UI("SFX_Menu_Tournament_Start") },
        { SoundEffect.PlacedInTournament, UI("STING_Results_Tournament_Placed") },
        { SoundEffect.TournamentClockTickingDown, Gameplay("SFX_Gameplay_Tournament_Clock") },
        { SoundEffect.TournamentClockTickingDownFinal, Gameplay("SFX_Gameplay_Tournament_ClockFinal") },
        { SoundEffect.TournamentMulligan, UI("SFX_Results_Mulligan") },

        { SoundEffect.Casting, Gameplay("SFX_Gameplay_Cast_01") },
        { SoundEffect.PerfectCast, Gameplay("SFX_Gameplay_Cast_Perfect") },
        { SoundEffect.LureSplash1, Gameplay("SFX_Gameplay_Lure_01") },
        { SoundEffect.LureSplash2, Gameplay("SFX_Gameplay_Lure_02") },
        { SoundEffect.LureSplash3, Gameplay("SFX_Gameplay_Lure_03") },

        { SoundEffect.CorrectJig1, Gameplay("SFX_Gameplay_LureSwipe_Good01", 0.125f) },
        { SoundEffect.CorrectJig2, Gameplay("SFX_Gameplay_LureSwipe_Good01", 0.125f) },
        { SoundEffect.CorrectJig3, Gameplay("SFX_Gameplay_LureSwipe_Good01", 0.125f) },
        { SoundEffect.CorrectJig4, Gameplay("SFX_Gameplay_LureSwipe_Good02", 0.25f) },
        { SoundEffect.CorrectJig5, Gameplay("SFX_Gameplay_LureSwipe_Good03", 0.5f) },
        { SoundEffect.CorrectJig6, Gameplay("SFX_Gameplay_LureSwipe_Good04", 0.75f) },

        { SoundEffect.LuckyFishNear, Gameplay("SFX_Gameplay_Vicinity_Lucky") },
        { SoundEffect.LegendaryFishNear, Gameplay("SFX_Gameplay_Vicinity_Legendary") },
        { SoundEffect.FishStrikeMedium, Gameplay("SFX_Gameplay_FishStrike_Medium") },
        { SoundEffect.FishStrikeLarge, Gameplay("SFX_Gameplay_FishStrike_Large") },
        { SoundEffect.FishStrikeMonster, Gameplay("SFX_Gameplay_FishStrike_Monster") },
        { SoundEffect.FishStrikeLegendary, Gameplay("SFX_Gameplay_FishStrike_Legendary") },
        { SoundEffect.FishCaughtRecord, UI("STING_Results_RecordFish") },
        { SoundEffect.SecondaryFishStrike, Gameplay("SFX_Gameplay_FishStrike_Secondary") },

        { SoundEffect.QTESuccess, Gameplay("SFX_Gameplay_Swipe_Success") },
        { SoundEffect.QTEFailure, Gameplay("SFX_Gameplay_Swipe_Wrong") },

        { SoundEffect.ReelingSlow, Gameplay("SFX_Gameplay_Reel_Slow", loop: true) },
        { SoundEffect.ReelingSlow2Fast, Gameplay("SFX_Gameplay_Accel2Fast") },
        { SoundEffect.ReelingFast2Slow, Gameplay("SFX_Gameplay_Decel2Slow") },
        { SoundEffect.ReelingFast, Gameplay("SFX_Gameplay_Reel_Fast", loop: true) },
        { SoundEffect.ReelingFishTakingOff, Gameplay("SFX_Gameplay_FishRun") },

        { SoundEffect.LineSnap, Gameplay("SFX_Gameplay_LineSnap") },
        { SoundEffect.PlayerCutLine, Gameplay("SFX_Gameplay_LineSnap_Choose") },

        { SoundEffect.FishCaughtMedium, Gameplay("SFX_Results_FishCaught_Medium") },
        { SoundEffect.FishCaughtLarge, Gameplay("SFX_Results_FishCaught_Large") },
        { SoundEffect.FishCaughtMonster, Gameplay("SFX_Results_FishCaught_Monster") },
        { SoundEffect.FishCaughtLegendary, Gameplay("SFX_Results_FishCaught_Legendary") },
        { SoundEffect.FishCaughtLucky, Gameplay("SFX_Gameplay_FishCaught_Lucky") },

        { SoundEffect.OpenTackleBox, Gameplay("SFX_Gameplay_Tackle_Open") },
        { SoundEffect.CloseTackleBox, Gameplay("SFX_Gameplay_Tackle_Close") }
    };

    /// <summary>
    /// Builds a UI-category entry with full volume and normal pitch by default; there is no loop
    /// parameter, so Loop keeps its default of false.
    /// </summary>
    private static SoundEffectInfo UI(string name, float volume = 1f, float pitch = 1f)
    {
        return new SoundEffectInfo
        {
            Name = name,
            Category = SoundCategory.UI,
            Volume = volume,
            Pitch = pitch
        };
    }

    /// <summary>
    /// Builds a Gameplay-category entry. Callers that only need looping pass loop by name, as the
    /// reeling entries do, so they can skip the volume argument.
    /// </summary>
    private static SoundEffectInfo Gameplay(string name, float volume = 1f, bool loop = false, float pitch = 1f)
    {
        return new SoundEffectInfo
        {
            Name = name,
            Category = SoundCategory.Gameplay,
            Volume = volume,
            Loop = loop,
            Pitch = pitch
        };
    }

    /// <summary>
    /// Returns the mapped info or null; a missing entry is logged as a warning but not thrown, so
    /// the caller decides how to handle it.
    /// </summary>
    public static SoundEffectInfo GetSoundInfo(SoundEffect effect)
    {
        var info = GetOverrideOrDefaultSoundInfo(effect);

        if (info == null)
        {
            // PlaySound(SoundEffect) isn't supported for this effect. Use PlaySound and pass in the clip name directly
            Debug.LogWarning("No sound info specified for " + effect);
        }

        return info;
    }

    /// <summary>
    /// Checks the key first, so a missing effect yields null instead of the KeyNotFoundException
    /// that the indexer would throw.
    /// </summary>
    private static SoundEffectInfo GetOverrideOrDefaultSoundInfo(SoundEffect effect)
    {
        if(DefaultSoundEffectMappings.ContainsKey(effect))
        {
            return DefaultSoundEffectMappings[effect];
        }

        return null;
    }
    
    /// <summary>
    /// Plain mutable settings holder. Lookups return the same instance stored in the table, so
    /// changing its fields changes every later lookup for that effect.
    /// </summary>
    public class SoundEffectInfo
    {
        public string Name;
        public SoundCategory Category;
        public float Volume;
        public bool Loop;
        public float Pitch;
    }
}
