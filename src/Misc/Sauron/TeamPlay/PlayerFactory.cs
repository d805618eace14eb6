/*
 * Creates, caches and fetches Player objects for a session, keyed by player ID. A single
 * LocalPlayer is created lazily and kept in its own field, and GetCached checks that field first
 * so a lookup by its ID returns that instance. Fetch requests a profile through
 * Session.GetPlayerProfile, using the tournament schedule and tournament IDs from a
 * PlayerFetchContext. A lookup by social network ID first scans the cached players and, on a
 * match, goes through the ID-based Get; otherwise it asks the session by network and ID.
 */
using System;
using Rebar.Util;

namespace Rebar.Sauron.TeamPlay
{
    public interface IPlayerFactory
    {
        LocalPlayer GetCachedOrCreateNewLocalPlayer(ulong localPlayerID);
        Player GetCachedOrCreateNew(ulong playerID);
        void Retain(ulong playerID, Player player);
        void Get(ulong playerID, DateTime timeRequirement, PlayerFetchContext context, TeamPlayCallback<Player> callback);
        void GetFromGameServices(string gameServicesID, TeamPlayCallback<Player> callback);
    }

    /// <summary>
    /// Carries the tournament schedule and tournament IDs passed on to profile requests; the
    /// default value leaves both at zero, which is what GetFromGameServices passes.
    /// </summary>
    public struct PlayerFetchContext
    {
        public readonly long TournamentScheduleID;
        public readonly long TournamentID;

        public PlayerFetchContext(long scheduleID, long tournamentID)
        {
            TournamentScheduleID = scheduleID;
            TournamentID = tournamentID;
        }
    }

    public class PlayerFactory : 
        CachingObjectFactory<ulong, Player, PlayerFetchContext>, 
        IPlayerFactory
    {
        public PlayerFactory(TeamPlaySession session) : base(session, 100)
        {
        }

        /// <summary>
        /// Set once by GetCachedOrCreateNewLocalPlayer; later calls return this same instance
        /// whatever ID they are given.
        /// </summary>
        LocalPlayer localPlayer;
        public LocalPlayer GetCachedOrCreateNewLocalPlayer(ulong localPlayerID)
        {
            if (localPlayer == null)
            {
                localPlayer = new LocalPlayer(Session, localPlayerID);
            }

            return localPlayer;
        }

        protected override Player CreateNew(ulong objectID)
        {
            return new Player(Session, objectID);
        }

        /// <summary>
        /// Passes only the player ID and the context's tournament IDs, with a null network and
        /// social ID, and hands callback directly to the session.
        /// </summary>
        protected override void Fetch(ulong objectID, DateTime timeRequirement, PlayerFetchContext context, TeamPlayCallback<Player> callback)
        {
            // we could use the TimeRequirement here to reject freshly cached items.
            // or, we could just always refresh each object that gets requested.
            Session.GetPlayerProfile(objectID, null, null,
                context.TournamentScheduleID, context.TournamentID, string.Empty, callback);
        }

        /// <summary>
        /// Checked before the base cache because GetCachedOrCreateNewLocalPlayer does not store the
        /// local player there.
        /// </summary>
        public override Player GetCached(ulong objectID)
        {
            if (localPlayer != null && localPlayer.PlayerID == objectID)
            {
                return localPlayer;
            }
            return base.GetCached(objectID);
        }

        // Search cached 
        public void GetBySocialNetworkID(SocialNetwork network, string socialNetworkID,
            DateTime timeRequirement, PlayerFetchContext context,
            TeamPlayCallback<Player> callback)
        {
            // A null or empty ID reports a BadRequest error through the callback, with a null
            // player, instead of throwing or searching.
            if (string.IsNullOrEmpty(socialNetworkID))
            {
                callback(new Response<Player>(null, default(Headers), default(DateTime),
                    new Error(ErrorType.BadRequest, "The player's id was not supplied")), null);
            }
            else
            {
                // Linear scan of the cached players: the first one whose ID on this network equals
                // socialNetworkID wins, and the request then continues through Get with that
                // player's ID.
                foreach (var cacheEntry in cache)
                {
                    var player = cacheEntry.Value.Value;
                    var candidateSocialNetworkID = player.GetSocialNetworkID(network);
                    if (candidateSocialNetworkID == socialNetworkID)
                    {
                        Get(cacheEntry.Key, timeRequirement, context, callback);
                        return;
                    }
                }
                // With no cached match, the request goes by network and social ID, with 0 in place
                // of the player ID.
                Session.GetPlayerProfile(
                    0, network, socialNetworkID,
                    context.TournamentScheduleID, context.TournamentID, string.Empty, callback);
            }
        }

        public void GetFromGameServices(string gameServicesID, TeamPlayCallback<Player> callback)
        {
            // Treats the Game Services ID as the GooglePlus network ID, with a time requirement
            // one hour before TimeUtil's best-guess current time and an empty fetch context.
            GetBySocialNetworkID(SocialNetwork.GooglePlus, 
                gameServicesID, TimeUtil.BestGuessCurrentDateTime.AddHours(-1), new PlayerFetchContext(),
                callback);
        }
    }
}
