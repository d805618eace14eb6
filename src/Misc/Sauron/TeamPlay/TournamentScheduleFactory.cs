/*
 * Creates, caches and fetches TournamentSchedule objects keyed by schedule ID, and lists every
 * cached schedule. A fetch sends the schedule ID with tournament ID 0 and a LastUpdate taken from
 * the cached copy. That value is DateTime.MinValue when nothing is cached. The schedule from the
 * reply is then passed to the caller.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Rebar.Sauron.TeamPlay
{

    public interface ITournamentScheduleFactory
    {
        IEnumerable<TournamentSchedule> AllTournamentSchedules { get; }
        TournamentSchedule GetCached(long scheduleID);
        TournamentSchedule GetCachedOrCreateNew(long scheduleID);
        void Get(long scheduleID, DateTime timeRequirement, object fetchHint, TeamPlayCallback<TournamentSchedule> callback);
    }

    public class TournamentScheduleFactory : 
        CachingObjectFactory<long, TournamentSchedule, object>, ITournamentScheduleFactory
    {
        public TournamentScheduleFactory(TeamPlaySession session) : base(session, int.MaxValue - 1)
        {
        }

        protected override TournamentSchedule CreateNew(long objectID)
        {
            return new TournamentSchedule(Session, objectID);
        }

        protected override void Fetch(long objectID, DateTime timeRequirement, 
            object fetchHint, TeamPlayCallback<TournamentSchedule> callback)
        {
            TournamentSchedule cached = GetCached(objectID);
            // For example, a cached schedule whose LastUpdate is the previous day sends that time,
            // while an uncached ID sends DateTime.MinValue.
            DateTime lastUpdate = cached != null ? cached.LastUpdate : DateTime.MinValue;
            Session.GetTournaments(
                objectID, 
                0,
                lastUpdate, 
                string.Empty,
                delegate(Response<TournamentSchedule, Tournament[]> result, TournamentSchedule schedule, Tournament[] tournaments)
                {
                    if (callback != null)
                    {
                        // The tournaments array in the reply is not passed on; only the schedule
                        // and the response's headers, time and error reach the caller.
                        var realResponse = new Response<TournamentSchedule>( 
                            schedule, result.Headers, result.ResponseTime, result.Error );
                        callback( realResponse, schedule );
                    }
                });
        }

        public System.Collections.Generic.IEnumerable<TournamentSchedule> AllTournamentSchedules
        {
            get
            {
                // This is a deferred Select over the cache values, so it reflects the cache at the
                // moment it is enumerated.
                return cache.Values.Select( cacheEntry => cacheEntry.Value );
            }
        }
    }
}
