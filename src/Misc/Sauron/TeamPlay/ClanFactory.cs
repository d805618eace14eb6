/*
 * Interface with one lookup returning a Clan for a ulong ID.
 */
namespace Rebar.Sauron.TeamPlay
{
    public interface IClanFactory
    {
        Clan GetCached(ulong clanID);
    }
}
