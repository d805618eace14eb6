/*
 * Builds a fishing reel from configuration, holding fight speed, force and line-tension rates with
 * fixed defaults. It also reads a display level, taken from a "Level" key or else from the part of
 * Name after " - ". Reels report unlimited use, and DefaultReel is a lazily built, cached
 * fallback.
 */
using System;
using System.Collections.Generic;
using Rebar.Config;
using Rebar.Util;
using UnityEngine;

public class Reel : InventoryItem, IUpgradableInventoryItem
{
    [Range(0f, 25f)]
    public float Speed;

    [Range(0f, 25f)]
    public float Force;

    [Range(0, 10f)]
    public float LineTensionIncrease;

    [Range(0, 10f)]
    public float LineTensionDecrease;

    public string Level { get; private set; }

    static Reel defaultReel;
    public override bool UnlimitedUse
    {
        get
        {
            return true;
        }
    }

    public Reel(Dictionary<string, object> dict, int index)
        : base(dict, index)
    {
        Speed = dict.GetValueType<float>("fightingSpeed", 5f);
        Force = dict.GetValueType<float>("force", 5f);
        LineTensionIncrease = dict.GetValueType<float>("lineTensionIncrease", 4.5f);
        LineTensionDecrease = dict.GetValueType<float>("lineTensionDecrease", 5f);
        Level = dict.Get("Level", string.Empty);
        if (string.IsNullOrEmpty(Level))
        {
            // For "Shift Reel - Pro", IndexOf gives 10, so levelIndex 13 yields "Pro". Without " -
            // ", IndexOf gives -1 and levelIndex 2 fails the check, so Level stays empty.
            int levelIndex = Name.IndexOf(" - ") + 3;
            if (levelIndex >= 3)
                Level = Name.Substring(levelIndex);
        }
    }

    internal static Reel DefaultReel
    {
        get
        {
            if (defaultReel == null)
            {
                var dict = new Dictionary<string, object>();
                dict.Add("id", "defaultReel");
                dict.Add("icon", "loadout_imagereel_placeholder");
                dict.Add("name", "Shift Reel");
                defaultReel = new Reel(dict, 0);
            }

            return defaultReel;
        }
    }
}
