/*
 * Creates, caches and fetches Tournament objects keyed by tournament ID, and exposes the cached
 * tournaments as a sequence. A fetch asks the session for tournaments by ID, using schedule ID 0
 * and the current date. It then picks the tournament with the matching ID out of the returned
 * array. That tournament is passed to the caller in a single-tournament response that keeps the
 * original headers, time and error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Util;

namespace Rebar.Sauron.TeamPlay
{
    public interface ITournamentFactory
    {
        IEnumerable<Tournament> CachedTournaments { get;  }
        Tournament GetCached(long tournamentID);
        Tournament GetCachedOrCreateNew(long tournamentID);
        void Get(long tournamentID, DateTime timeRequirement, object fetchHint, TeamPlayCallback<Tournament> callback);
        void Retain(long tournamentID, Tournament tournament);
        bool Release(long tournamentID);
    }

    public class TournamentFactory : 
        CachingObjectFactory<long, Tournament, object>, 
        ITeamPlayObjectFactory<long, Tournament, object>, ITournamentFactory
    {
        public TournamentFactory(TeamPlaySession session) : base(session, 50)
        {
        }

        protected override Tournament CreateNew(long objectID)
        {
            return new Tournament(Session, objectID);
        }

        protected override void Fetch(long objectID, DateTime timeRequirement, object fetchHint, TeamPlayCallback<Tournament> callback)
        {
            // The request date is always TimeUtil.CurrentDate, whatever timeRequirement the caller
            // passed.
            Session.GetTournaments(
                0, objectID, TimeUtil.CurrentDate, string.Empty,
                delegate(Response<TournamentSchedule, Tournament[]> response, 
                    TournamentSchedule tournamentSchedule, Tournament[] tournaments)
                {
                    if (callback != null)
                    {
                        Tournament tournament = null;
                        // If the array is null or holds no tournament with the requested ID, the
                        // callback still runs, with a null tournament and the original error.
                        if (tournaments != null)
                        {
                            foreach(var candidateTournament in tournaments)
                            {
                                if( candidateTournament.TournamentID == objectID )
                                {
                                    tournament = candidateTournament;
                                    break;
                                }
                            }
                        }
                        var realResponse = new Response<Tournament>(
                            tournament, response.Headers, response.ResponseTime, response.Error );
                        callback( realResponse, tournament );
                    }
                });
        }

        public IEnumerable<Tournament> CachedTournaments
        {
            get
            {
                // Select is deferred, so the cache entries are read when the caller enumerates the
                // sequence, not when the property is read.
                return cache.Values.Select(cacheEntry => cacheEntry.Value);
            }
        }

    }
}
