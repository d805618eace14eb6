/*
 * Exposes fish jump timing, lure radii and the fight timer as sliders over fields of the shared
 * gameplay constants, plus buttons that print sample legendary fish names. Each slider gets a
 * delegate that hands its callback a ref to one field, so the slider reads and writes the
 * singleton field in place rather than a copy.
 */
using Rebar.Util.DesignConsole;

public class DesignConsoleGamePlayFishingScreen : DesignConsoleScreen
{
    public DesignConsoleGamePlayFishingScreen() : base("Fishing")
    {
        AddText("<b>Fish</b>");
        AddSlider("Big Jump Duration", 0.1f, 2.5f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => { callback(ref Consts.FishBigJumpDuration); });
        AddSlider("Big Jump Time Scale", 0.1f, 1f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => { callback(ref Consts.FishBigJumpTimeScale); });
        AddSlider("Little Jump Duration", 0.1f, 2.5f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => { callback(ref Consts.FishLittleJumpDuration); });
        AddSlider("Little Jump Time Scale", 0.1f, 1f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => { callback(ref Consts.FishLittleJumpTimeScale); });
        // The kind passed as the third argument comes back as parameters.Context in DisplayName,
        // so one handler serves all five buttons.
        AddButton("Generate Name (Demon)", DisplayName, LegendaryFish.LegendKind.Demon);
        AddButton("Generate Name (Dragon)", DisplayName, LegendaryFish.LegendKind.Dragon);
        AddButton("Generate Name (Aztec)", DisplayName, LegendaryFish.LegendKind.Aztec);
        AddButton("Generate Name (Fantasy)", DisplayName, LegendaryFish.LegendKind.Fantasy);
        AddButton("Generate Name (Pirate)", DisplayName, LegendaryFish.LegendKind.Pirate);

        AddText("<b>Lure</b>");
        AddSlider("Base Attraction Radius", 1f, 6f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => { callback(ref Consts.LureBaseAttractionRadius); });
        AddSlider("Strike Attraction Radius", 0.1f, 2f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => { callback(ref Consts.LureStrikeRadius); });
        
        AddText("<b>Fighting</b>");
        AddSlider("Quick Time Event Duration", 0.5f, 5f, (DesignConsoleSliderControl.FloatReferenceCallback callback) => { callback(ref Consts.DefaultQTEDuration); });

    }
    GameplayConfigurationConstants Consts
	{
		get { return GameplayConfigurationConstants.Instance; }
	}
    /// <summary>
    /// Each click adds another text control to this screen, so generated names accumulate rather
    /// than replacing an earlier one; the kind is cast to int for the name generator.
    /// </summary>
    void DisplayName(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        var kind = (LegendaryFish.LegendKind)parameters.Context;
        AddText(Fish.RandomLegendaryName((int)kind));
    }
}
