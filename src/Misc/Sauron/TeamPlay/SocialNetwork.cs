/*
 * Lists the social networks a player ID can belong to, stored in one byte.
 */
namespace Rebar.Sauron.TeamPlay
{
    public enum SocialNetwork : byte
    {
        Facebook = 1,
        GooglePlus = 2,
    }
}
