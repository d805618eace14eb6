/*
 * Session-bound record of one team-play player. It holds an ID, a name, trophy and tournament
 * counters, raw profile JSON, a clan ID per tournament, and IDs per social network.
 * Server-supplied fields have internal setters. ProfileData parses the raw JSON lazily and caches
 * the result until RawProfileData is set again.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Sauron.TeamPlay
{
    public class Player : SessionObject
    {
        private string rawProfileData;
        private Dictionary<string, object> parsedProfileData;
        private Dictionary<SocialNetwork, string> socialNetworkIDs = new Dictionary<SocialNetwork, string>();
        /// <summary>
        /// Keyed by tournament ID. SetClanID replaces an earlier clan for the same tournament.
        /// </summary>
        private Dictionary<long, ulong> clanIDs = new Dictionary<long, ulong>();

        public Player(TeamPlaySession session, ulong playerID) : base(session)
        {
            this.PlayerID = playerID;
        }

        public ulong PlayerID { get; internal set; }

        public string Name { get; internal set; }

        public bool DisplaySocialImage { get; set; }

        public string RawProfileData
        {
            get { return rawProfileData; }
            internal set
            {
                // Dropping the cache makes ProfileData reparse the new text on its next read.
                parsedProfileData = null;
                rawProfileData = value;
            }
        }

        public Dictionary<string, object> ProfileData
        {
            get
            {
                // Null or empty raw data leaves the result null. A failed parse also returns null
                // and, since nothing is cached, is tried again on each read.
                if (parsedProfileData == null && !string.IsNullOrEmpty(rawProfileData))
                {
                    JSONObject jsonObject = JSONObject.Parse(rawProfileData);
                    if (jsonObject != null)
                    {
                        // Every read returns this same cached dictionary, so edits to it persist
                        // until the raw data changes.
                        parsedProfileData = jsonObject.ToDictionary();
                    }
                }
                return parsedProfileData;
            }
        }

        public long CheaterType { get; internal set; }

        public DateTime LastOnlineDate { get; internal set; }

        public int ClanWinTrophies { get; internal set; }

        public int OverallMVPTrophies { get; internal set; }

        public int ClanMVPTrophies { get; internal set; }

        public int TournamentsParticipated { get; internal set; }

        public void SetClanID(long tournamentID, ulong clanID)
        {
            clanIDs[tournamentID] = clanID;
        }

        public SocialNetwork? MainSocialNetwork { get; private set; }

        public int SocialNetworkIDCount
        {
            get { return socialNetworkIDs.Count; }
        }

        /// <summary>
        /// With isMain false, MainSocialNetwork keeps its value. Nothing in this class ever clears
        /// it.
        /// </summary>
        public void SetSocialNetworkID(SocialNetwork network, string id, bool isMain)
        {
            socialNetworkIDs[network] = id;
            if (isMain)
            {
                MainSocialNetwork = network;
            }
        }

        public string GetSocialNetworkID(SocialNetwork network)
        {
            string id;
            return socialNetworkIDs.TryGetValue(network, out id) ? id : null;
        }

        public IEnumerable<KeyValuePair<SocialNetwork, string>> GetSocialNetworkIDs()
        {
            // Returns the live dictionary, so later SetSocialNetworkID calls show through, and a
            // change made during enumeration makes the enumerator throw.
            return socialNetworkIDs;
        }

        public bool HasSocialNetwork(SocialNetwork network)
        {
            return socialNetworkIDs.ContainsKey(network);
        }
    }
}
