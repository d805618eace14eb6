/*
 * Holds a clan's numeric ID, its name and a ClanData string, tied to a session through the
 * SessionObject base.
 */
namespace Rebar.Sauron.TeamPlay
{
    public class Clan : SessionObject
    {
        public Clan(TeamPlaySession session, ulong clanID, string name) : base(session)
        {
            this.ClanID = clanID;
            this.Name = name;
        }

        public ulong ClanID { get; set; }

        public string ClanData { get; set; }

        public string Name { get; set; }
    }
}
