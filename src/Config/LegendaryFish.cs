/// <summary>
/// Static holder for LegendKind, an enum with five legend themes.
/// </summary>
public static class LegendaryFish
{
    public enum LegendKind
    {
        Demon,
        Dragon,
        Aztec,
        Fantasy,
        Pirate
    }
}
