/*
 * Builds a design console screen with one slider per SoundCategory, each reading and writing that
 * category's entry in SoundManager.Volumes over a range of -80 to 20.
 */
using System;
using UnityEngine;
using Rebar.Util.DesignConsole;

public class DesignConsoleAudioScreen : DesignConsoleScreen
{
    public DesignConsoleAudioScreen() : base("Design Console Audio Screen")
    {
        foreach (var category in (SoundCategory[])Enum.GetValues(typeof(SoundCategory)))
        {
            // Each closure uses this per-iteration copy, so every slider stays bound to its own
            // category.
            SoundCategory boundCategory = category;
            AddSlider(boundCategory.ToString(), -80f, 20f,
                () => {
                    return SoundManager.Volumes[boundCategory];
                },
                (float value) => {
                    SoundManager.Volumes[boundCategory] = value;
                });
        }
    }

    private GameplayConfigurationConstants Consts
    {
        get
        {
            return GameplayConfigurationConstants.Instance;
        }
    }
}
