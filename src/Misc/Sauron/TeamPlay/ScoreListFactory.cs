/*
 * Builds, caches and fetches ScoreList<T> objects keyed by ScoreListIdentifier, where T selects
 * player or clan rankings. A fetch runs in two stages. It first gets the identifier's tournament
 * schedule through the session's schedule factory. It then requests rankings using that schedule's
 * LastUpdate and unwraps the returned array into a single list for the caller. A score type other
 * than PlayerScore or ClanScore only logs an error.
 */
using System;
using UnityEngine;

namespace Rebar.Sauron.TeamPlay
{
    internal class ScoreListFactory<T> 
        : CachingObjectFactory<ScoreListIdentifier, ScoreList<T>, object> 
        where T : Score
    {
        public ScoreListFactory(TeamPlaySession session) : base(session, 10)
        {
        }

        protected override ScoreList<T> CreateNew(ScoreListIdentifier objectID)
        {
            return new ScoreList<T>(Session);
        }

        protected override void Fetch(ScoreListIdentifier objectID, DateTime timeRequirement, 
            object fetchHint, TeamPlayCallback<ScoreList<T>> callback)
        {
            // we only need the schedule to find out the last time rankings were updated.
            Session.TournamentScheduleFactory.Get(
                objectID.ScheduleID, 
                timeRequirement, null,
                delegate(Response<TournamentSchedule> response, TournamentSchedule schedule)
                {
                    // A missing schedule ends the fetch: the schedule response's headers, time and
                    // error are copied into a ScoreList<T> response that carries a null list.
                    if (schedule == null)
                    {
                        if (callback != null)
                        {
                            var realResponse = new Response<ScoreList<T>>(
                                null, response.Headers, response.ResponseTime, response.Error);
                            callback(realResponse, null);
                        }
                        return;
                    }

                    // Adapts the array result to a single list. Only the first element is used,
                    // and the list is null if the array is null or empty, or if its first element
                    // is a list of another score type.
                    TeamPlayCallback<ScoreList[]> arrayCallback = delegate(Response<ScoreList[]> arrayResponse, ScoreList[] scoreLists)
                    {
                        if( callback != null )
                        {
                            ScoreList<T> scoreList = null;
                            if( (scoreLists != null) && (scoreLists.Length > 0) )
                            {
                                scoreList = scoreLists[0] as ScoreList<T>;
                            }
                            var realResponse = new Response<ScoreList<T>>(
                                scoreList, arrayResponse.Headers, arrayResponse.ResponseTime, arrayResponse.Error );
                            callback( realResponse, scoreList );
                        }
                    };

                    // For player rankings, a ClanID of 0 requests overall player rankings, and any
                    // other value ranks the members of that clan.
                    if (typeof(T) == typeof(PlayerScore))
                    {
                        Session.GetRankings(string.Empty, objectID.ClanID, 
                            objectID.ScheduleID, schedule.LastUpdate, objectID.TournamentID, 1,
                            objectID.ClanID == 0 ? LeaderboardType.PlayerRankings : LeaderboardType.ClanMemberRankings,
                            arrayCallback);
                    }
                    else if (typeof(T) == typeof(ClanScore))
                    {
                        // Clan rankings ignore the identifier's ClanID and always pass 0.
                        Session.GetRankings(string.Empty, 0, 
                            objectID.ScheduleID, schedule.LastUpdate, objectID.TournamentID, 1,
                            LeaderboardType.ClanRankings,
                            arrayCallback);
                    }
                    else
                    {
                        // No rankings request is made on this branch, so callback is never invoked
                        // for this type.
                        Debug.LogError("Unsupported score type: " + typeof(T));
                    }
                });
        }
    }
}
