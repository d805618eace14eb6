/*
 * Registration states of the local player: unknown, new, existing, banned.
 */
namespace Rebar.Sauron.TeamPlay
{
    public enum LocalPlayerRegistrationState
    {
        Unknown,
        NewPlayer,
        ExistingPlayer,
        Banned,
    }
}
