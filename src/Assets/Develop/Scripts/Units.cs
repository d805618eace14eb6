/*
 * Converts weights stored in pounds and lengths stored in inches into the player's chosen unit
 * system for display. Imperial falls back to true when no save manager exists.
 */
using Rebar.Util;
using UnityEngine;

public class Units
{
    public static bool Imperial
    {
        get
        {
            if (AldedexSaveManager.Instance != null)
            {
                return AldedexSaveManager.Instance.CurrentSaveGame.PreferencesData.ImperialUnits;
            }

            return true;
        }
    }

    /// <summary>
    /// Returns a string representing this weight, with specific rounding for imperial/metric, and the 
    /// unit appended, unless requested not to.
    /// </summary>
    public static string GetWeightString(float pounds, uint lbDecimals = 2, uint kgDecimals = 2, bool includeUnit = true)
    {
        bool imperial = Imperial;
        float w = imperial ? pounds : PoundsToKG(pounds);
        uint fDigits = imperial ? lbDecimals : kgDecimals;
        // Example: 3.456 pounds with default decimals gives "3.46 lbs" in imperial, and in metric
        // 3.456 × 0.453592 ≈ 1.568 gives "1.57 kg".
        return w.ToString("F" + fDigits) + (includeUnit ? (imperial ? " lbs" : " kg") : string.Empty);
    }

    public static string GetLengthString(float inches, uint inchDecimals = 1, uint cmDecimals = 0, bool includeUnit = true)
    {
        bool imperial = Imperial;
        float l = imperial ? inches : InchesToCM(inches);
        uint fDigits = imperial ? inchDecimals : cmDecimals;
        // Example: 10 inches in metric is 25.4, shown with zero default decimals as "25 cm";
        // imperial shows "10.0 in".
        return l.ToString("F" + fDigits) + (includeUnit ? (imperial ? " in" : " cm") : string.Empty);
    }

    public static float GetWeight(float pounds)
    {
        return Imperial ? pounds : PoundsToKG(pounds);
    }

    public static float GetLength(float inches)
    {
        return Imperial ? inches : InchesToCM(inches);
    }

    public static float PoundsToKG(float pounds)
    {
        return pounds * 0.453592f;
    }

    public static float InchesToCM(float inches)
    {
        return inches * 2.54f;
    }
}
