/*
 * Holds save-game timestamps and counters for daily rewards as public fields for the
 * ReflectionSerializable base to persist; it has no logic of its own, and the last six fields are
 * marked Optional.
 */
using System;
using Rebar.Saving;
using Rebar.Util;

/// <summary>
/// The data for daily rewards.
/// </summary>
public class ScheduleData : ReflectionSerializable
{
    public DateTime LastFreeGiftRedeemed;
    public DateTime LastLaunch;
    public int ConsecutiveDays;
    public DateTime DoublePayoutDate;
    
    [Optional] public int GamesWithoutHotspot;
    [Optional] public int CastsWithoutCompletingJigPattern;
    [Optional] public int LastBuyLureReminderLevel;
    [Optional] public int LastUpgradeReminderLevel;
    [Optional] public int ConsecutiveSoloGames;
    [Optional] public int LastShortRodLevel;
}
