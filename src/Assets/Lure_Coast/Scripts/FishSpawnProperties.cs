/// <summary>
/// Plain data holder pairing a fish entry with an awarded lure.
/// </summary>
public class FishSpawnProperties
{
    public FishEntry Fish;
    public Lure AwardedLure;
}
