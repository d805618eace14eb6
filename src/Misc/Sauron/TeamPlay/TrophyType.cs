/*
 * Declares a byte-backed trophy enum with no named values; any byte can still be cast to it.
 */
namespace Rebar.Sauron.TeamPlay
{
    public enum TrophyType : byte
    {
    }
}
