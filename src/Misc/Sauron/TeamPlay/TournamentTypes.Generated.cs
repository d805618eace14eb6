//
//  TournamentTypes.Generated.cs
//  Sauron
//

using System;
using System.Collections.Generic;

using Rebar.Util;

namespace Rebar.Sauron.TeamPlay
{
    /// <summary>
    /// Models team tournaments and the schedules that group them as session objects whose requests
    /// all go through TeamPlaySession. Tournament derives a coarse state from RawState. It submits
    /// scores with a scope picked by scoring type and a passcode drawn from a seeded random
    /// sequence, and fetches leaderboards through the session's score-list factories.
    /// TournamentSchedule keeps recent, current and upcoming arrays, which UpdateTournaments
    /// refills by state while the setters retain and release entries in the session's tournament
    /// factory. Getters compare cached data with a time requirement and call the session only when
    /// data is stale or a tournament has crossed its start or end date.
    /// </summary>
    public class Tournament : SessionObject
    {
        public const String EndedNotification = "TeamPlayTournamentEndedNotification";
        
        /// <summary>
        /// Raw JSON text and its lazily parsed form; the parsed copy is dropped whenever the raw
        /// text is replaced.
        /// </summary>
        private String rawTournamentData;
        private Dictionary<String, Object> parsedTournamentData;
        
        /// <summary>
        /// Passcode generator, created on first use from ScoreSeed, and the count of values it has
        /// produced since its last seeding; together they let CalculatePasscode continue a sequence
        /// instead of replaying it each time.
        /// </summary>
        private JavaRandom random;
        private Int32 randomNumbersCalculated;
        
        public Tournament(TeamPlaySession session, Int64 tournamentID) : base(session)
        {
            this.TournamentID = tournamentID;
        }

        public Int64 TournamentID { get; private set; }
        
        public DateTime StartDate { get; internal set; }
        
        public DateTime EndDate { get; internal set; }
        
        public Int32 MaxPlayers { get; internal set; }
        
        public Int32 RegisteredPlayers { get; internal set; }
        
        public Byte RawState { get; internal set; }
        
        /// <summary>
        /// Maps RawState ranges to states: below 0x50 NotStarted, 0x50 to 0x8F Active, 0x90 to 0xAA
        /// Completing, 0xAB and above Completed; for example 0x90 gives Completing.
        /// </summary>
        public TournamentState State {
            get {
                if (this.RawState < (Byte)0x50) {
                    return TournamentState.NotStarted;
                } else if (this.RawState < (Byte)0x90) {
                    return TournamentState.Active;
                } else if (this.RawState < (Byte)0xAB) {
                    return TournamentState.Completing;
                } else {
                    return TournamentState.Completed;
                }
            }
        }
        
        public TournamentScoringType ScoreType { get; internal set; }
        
        /// <summary>
        /// Seed for the passcode sequence, read by CalculatePasscode both when creating and when
        /// reseeding the generator.
        /// </summary>
        internal Int64 ScoreSeed { get; set; }
        
        public String RawTournamentData {
            get {return this.rawTournamentData;}
            internal set {
                // Clearing the parsed cache first makes the next TournamentData read parse the new
                // text.
                this.parsedTournamentData = null;
                this.rawTournamentData = value;
            }
        }
        
        /// <summary>
        /// Parses on first read and caches the dictionary; if parsing yields null the property
        /// returns null and parsing is tried again on the next read.
        /// </summary>
        public Dictionary<String, Object> TournamentData {
            get {
                if (this.parsedTournamentData == null) {
                    JSONObject jsonObject = JSONObject.Parse(this.RawTournamentData);
                    if (jsonObject != null) {
                        this.parsedTournamentData = jsonObject.ToDictionary();
                    }
                }
                return this.parsedTournamentData;
            }
        }
        
        public Boolean Registered { get; internal set; }

        public void Join(Clan clan, TeamPlayCallback<Tournament> callback)
        {
            this.Session.Join(this, clan, callback);
        }
        
        public UInt64 PlayerClanID { get; internal set; }
        
        public Int64 PlayerClanNumberOfPlayers { get; internal set; }
        
        public PlayerScore PlayerScore { get; internal set; }

        public ClanScore ClanScore { get; internal set; }

        public TrophyType[] Trophies { get; internal set; }

        public TournamentSchedule TournamentSchedule { get; internal set; }

        /// <summary>
        /// Overridable hooks that do nothing here.
        /// </summary>
        public virtual void WillUpdate() { }

        public virtual void DidUpdate() { }

        public void SubmitScore(Int64 score, Int32 scoreNumber, TeamPlayCallback<Tournament> callback)
        {
            // Submits with no extra score data.
            this.SubmitScore(score, scoreNumber, null, callback);
        }

        public void SubmitScore(Int64 score, Int32 scoreNumber, String scoreDataOrNull, TeamPlayCallback<Tournament> callback)
        {
            // Scope groups submissions: TotalScore uses the score number itself, SessionBest and
            // OverallBest share scope 1, DailyBest uses one value per local calendar day, and any
            // other type keeps the score number set here.
            UInt64 scope = (UInt64)scoreNumber;
            switch (this.ScoreType)
            {
                case TournamentScoringType.TotalScore:
                    scope = (UInt64)scoreNumber;
                    break;
                case TournamentScoringType.SessionBest:
                    scope = 1;
                    break;
                case TournamentScoringType.DailyBest:
                    DateTime now = TimeUtil.BestGuessCurrentDateTime.ToLocalTime();
                    // Day of year plus year times 366 gives a distinct number per day, since no
                    // year has more than 366 days; day 45 of year 10 gives 45 + 3660 = 3705.
                    scope = (UInt64)(now.DayOfYear + now.Year * 366);
                    break;
                case TournamentScoringType.OverallBest:
                    scope = 1;
                    break;
            }

            // The passcode comes from the same scoreNumber, so the score number also picks the
            // position in the seeded sequence.
            this.Session.SubmitScore(this, score, scope, this.CalculatePasscode(scoreNumber), scoreDataOrNull, callback);
        }
        
        /// <summary>
        /// Returns the number-th value of the sequence seeded with ScoreSeed, drawing only the
        /// values still needed when positions are requested in increasing order.
        /// </summary>
        private Int32 CalculatePasscode(Int32 number)
        {
            if (this.random == null)
                this.random = new JavaRandom(this.ScoreSeed);
            
            // Asking for a position at or behind the current one reseeds and starts over; after 5
            // values, a request for 3 reseeds, draws 3 and returns the third, and a later request
            // for 6 then draws just 3 more.
            if (this.randomNumbersCalculated >= number) {
                this.random.SetSeed(this.ScoreSeed);
                this.randomNumbersCalculated = 0;
            }
            
            // For number 0 or below the loop never runs and 0 is returned.
            Int32 randomNumber = 0;
            while (this.randomNumbersCalculated < number) {
                randomNumber = this.random.NextInt();
                this.randomNumbersCalculated++;
            }
            
            return randomNumber;
        }
        
        public void Refresh(String actionRequirement, TeamPlayCallback<Tournament> callback)
        {
            // Asks the session for this tournament alone (schedule ID 0, this tournament ID),
            // passing the schedule's LastUpdate, so TournamentSchedule must be set.
            this.Session.GetTournaments(0, this.TournamentID, this.TournamentSchedule.LastUpdate, actionRequirement, (result, schedule, tournaments) => {
                if (callback != null) {
                    // The callback gets the returned instance with this ID, which may be a
                    // different object than this; if none matches or the list is null it gets null
                    // along with the request's headers, time and error.
                    Tournament me = null;
                    foreach (Tournament tournament in tournaments ?? new Tournament[0]) {
                        if (tournament.TournamentID == this.TournamentID) {
                            me = tournament;
                            break;
                        }
                    }
                    
                    Response<Tournament> response = new Response<Tournament>(me, result.Headers, result.ResponseTime, result.Error);
                    callback.Invoke(response, me);
                }
            });
        }
        
        /// <summary>
        /// Checks the cached lists named by the flags against timeRequirement and sends one
        /// rankings request only if at least one is missing or older.
        /// </summary>
        public void RefreshScores(DateTime timeRequirement, LeaderboardType leaderboardsToRefresh, TeamPlayCallback<Tournament> callback)
        {
            Boolean refreshNeeded = false;
            // Clan ID 0 in the identifier selects the tournament-wide list.
            if ((leaderboardsToRefresh & LeaderboardType.ClanRankings) == LeaderboardType.ClanRankings) {
                ScoreList<ClanScore> scoreList = this.Session.ClanScoreListFactory.GetCached(new ScoreListIdentifier(this.TournamentSchedule.TournamentScheduleID, this.TournamentID, 0));
                refreshNeeded = scoreList == null || scoreList.LastUpdate < timeRequirement;
            }
            
            // Each later check runs only while no earlier one has found a stale list, since one
            // stale or missing list is enough to trigger the single combined request.
            if (!refreshNeeded && (leaderboardsToRefresh & LeaderboardType.OverallMVPs) == LeaderboardType.OverallMVPs) {
                ScoreList<PlayerScore> scoreList = this.Session.PlayerScoreListFactory.GetCached(new ScoreListIdentifier(this.TournamentSchedule.TournamentScheduleID, this.TournamentID, 0));
                refreshNeeded = scoreList == null || scoreList.LastUpdate < timeRequirement;
            }
            
            // Clan MVPs need the player's clan, so with PlayerClanID 0 this check is skipped.
            if (!refreshNeeded && (leaderboardsToRefresh & LeaderboardType.ClanMVPs) == LeaderboardType.ClanMVPs && this.PlayerClanID != 0) {
                ScoreList<PlayerScore> scoreList = this.Session.PlayerScoreListFactory.GetCached(new ScoreListIdentifier(this.TournamentSchedule.TournamentScheduleID, this.TournamentID, this.PlayerClanID));
                refreshNeeded = scoreList == null || scoreList.LastUpdate < timeRequirement;
            }
            
            if (refreshNeeded) {
                // Requests every flagged leaderboard in one call; the tournament passed on is the
                // one attached to the first returned list, or null if none came back.
                this.Session.GetRankings(String.Empty, this.PlayerClanID, this.TournamentSchedule.TournamentScheduleID, this.TournamentSchedule.LastUpdate, this.TournamentID, 1, leaderboardsToRefresh, (response, scoreLists) => {
                    if (callback != null) {
                        Tournament me = null;
                        if (scoreLists != null && scoreLists.Length > 0) {
                            me = scoreLists[0].Tournament;
                        }
                        
                        Response<Tournament> updatedResponse = new Response<Tournament>(me, response.Headers, response.ResponseTime, response.Error);
                        callback.Invoke(updatedResponse, me);
                    }
                });
            }
            else {
                // Everything is fresh enough: the callback gets a null response and the factory's
                // cached tournament, falling back to this.
                if (callback != null)
                    callback.Invoke(null, this.Session.TournamentFactory.GetCached(this.TournamentID) ?? this);
            }
        }
        
        public void GetClanScores(TeamPlayCallback<Tournament, ScoreList<ClanScore>> callback)
        {
            // Defaults to accepting data at most five minutes old.
            this.GetClanScores(TimeUtil.BestGuessCurrentDateTime.AddMinutes(-5), callback);
        }
        
        public void GetClanScores(DateTime timeRequirement, TeamPlayCallback<Tournament, ScoreList<ClanScore>> callback)
        {
            // Clan ID 0 selects the tournament-wide clan ranking.
            ScoreListIdentifier identifier = new ScoreListIdentifier(this.TournamentSchedule.TournamentScheduleID, this.TournamentID, 0);
            this.Session.ClanScoreListFactory.Get(identifier, timeRequirement, null, (response, scoreList) => {
                if (callback != null) {
                    Tournament myTournament = (scoreList != null) ? scoreList.Tournament : null;
                    // The factory decides between cache and request; when its response is null the
                    // callback also gets null instead of a wrapped response, while the tournament
                    // still comes from the score list.
                    Response<Tournament, ScoreList<ClanScore>> updatedResponse = null;
                    if (response != null) {
                        updatedResponse = new Response<Tournament, ScoreList<ClanScore>>(myTournament, scoreList, response.Headers, response.ResponseTime, response.Error);
                    }
                    callback.Invoke(updatedResponse, myTournament, scoreList);
                }
            });
        }
        
        public void GetTopPlayersScores(TeamPlayCallback<Tournament, ScoreList<PlayerScore>> callback)
        {
            // Defaults to accepting data at most five minutes old.
            this.GetTopPlayersScores(TimeUtil.BestGuessCurrentDateTime.AddMinutes(-5), callback);
        }
        
        public void GetTopPlayersScores(DateTime timeRequirement, TeamPlayCallback<Tournament, ScoreList<PlayerScore>> callback)
        {
            // Clan ID 0 selects the tournament-wide player list.
            ScoreListIdentifier identifier = new ScoreListIdentifier(this.TournamentSchedule.TournamentScheduleID, this.TournamentID, 0);
            this.Session.PlayerScoreListFactory.Get(identifier, timeRequirement, null, (response, scoreList) => {
                if (callback != null) {
                    Tournament myTournament = (scoreList != null) ? scoreList.Tournament : null;
                    Response<Tournament, ScoreList<PlayerScore>> updatedResponse = null;
                    if (response != null) {
                        updatedResponse = new Response<Tournament, ScoreList<PlayerScore>>(myTournament, scoreList, response.Headers, response.ResponseTime, response.Error);
                    }
                    callback.Invoke(updatedResponse, myTournament, scoreList);
                }
            });
        }
        
        public void GetClanTopPlayerScores(Clan clan, TeamPlayCallback<Tournament, ScoreList<PlayerScore>> callback)
        {
            // Defaults to accepting data at most five minutes old.
            this.GetClanTopPlayerScores(clan, TimeUtil.BestGuessCurrentDateTime.AddMinutes(-5), callback);
        }
        
        public void GetClanTopPlayerScores(Clan clan, DateTime timeRequirement, TeamPlayCallback<Tournament, ScoreList<PlayerScore>> callback)
        {
            // The clan's ID scopes the list to that clan's players, so clan must not be null.
            ScoreListIdentifier identifier = new ScoreListIdentifier(this.TournamentSchedule.TournamentScheduleID, this.TournamentID, clan.ClanID);
            this.Session.PlayerScoreListFactory.Get(identifier, timeRequirement, null, (response, scoreList) => {
                if (callback != null) {
                    Tournament myTournament = (scoreList != null) ? scoreList.Tournament : null;
                    Response<Tournament, ScoreList<PlayerScore>> updatedResponse = null;
                    if (response != null) {
                        updatedResponse = new Response<Tournament, ScoreList<PlayerScore>>(myTournament, scoreList, response.Headers, response.ResponseTime, response.Error);
                    }
                    callback.Invoke(updatedResponse, myTournament, scoreList);
                }
            });
        }
    }
    
    /// <summary>
    /// Groups tournaments by phase and decides when the session must be asked again for them.
    /// </summary>
    public class TournamentSchedule : SessionObject
    {
        private String rawTournamentScheduleData;
        private Dictionary<String, Object> parsedTournamentScheduleData;
        
        /// <summary>
        /// Slot 0 is recent, 1 current and 2 upcoming, each null until first set; writes go through
        /// SetTournaments so factory retains match membership.
        /// </summary>
        private Tournament[][] tournaments = new Tournament[3][]; // recent, current, upcoming

        /// <summary>
        /// Response time of the last past-tournament check that succeeded or found no tournaments;
        /// GetRecentTournaments uses it as a freshness time too.
        /// </summary>
        private DateTime lastPreviousTournamentCheck = TeamPlaySession.NoTimeRequirement;
        
        public TournamentSchedule(TeamPlaySession session, Int64 scheduleID) : base(session)
        {
            this.TournamentScheduleID = scheduleID;
        }

        public Int64 TournamentScheduleID { get; private set; }
        
        public String RawTournamentScheduleData {
            get {return this.rawTournamentScheduleData;}
            internal set {
                this.parsedTournamentScheduleData = null;
                this.rawTournamentScheduleData = value;
            }
        }
        
        public Dictionary<String, Object> TournamentScheduleData {
            get {
                if (this.parsedTournamentScheduleData == null) {
                    JSONObject jsonObject = JSONObject.Parse(this.RawTournamentScheduleData);
                    if (jsonObject != null) {
                        this.parsedTournamentScheduleData = jsonObject.ToDictionary();
                    }
                }
                return this.parsedTournamentScheduleData;
            }
        }

        private Tournament[] RecentTournaments
        {
            get {return this.tournaments[0];}
            set {this.SetTournaments(0, value);}
        }
        
        private Tournament[] CurrentTournaments
        {
            get {return this.tournaments[1];}
            set {this.SetTournaments(1, value);}
        }

        private Tournament[] UpcomingTournaments
        {
            get {return this.tournaments[2];}
            set {this.SetTournaments(2, value);}
        }
        
        /// <summary>
        /// Keeps the factory's retain count in step with slot membership: entries leaving the slot
        /// are released, entries joining it are retained, entries in both are untouched.
        /// </summary>
        private void SetTournaments(Int32 index, Tournament[] value) {
            Tournament[] previousTournaments = this.tournaments[index];
            if (previousTournaments != null) {
                if (value != null) {
                    // Going from {A, B} to {B, C} releases A, retains C and leaves B alone.
                    foreach (Tournament previousTournament in previousTournaments) {
                        Int32 foundIndex = Array.IndexOf<Tournament>(value, previousTournament);
                        if (foundIndex == -1) {
                            this.Session.TournamentFactory.Release(previousTournament.TournamentID);
                        }
                    }
                }
                else {
                    // Setting null releases every previous entry.
                    foreach (Tournament previousTournament in previousTournaments) {
                        this.Session.TournamentFactory.Release(previousTournament.TournamentID);
                    }
                }
            }
            
            if (value != null) {
                if (previousTournaments != null) {
                    foreach (Tournament tournament in value) {
                        Int32 foundIndex = Array.IndexOf<Tournament>(previousTournaments, tournament);
                        if (foundIndex == -1) {
                            this.Session.TournamentFactory.Retain(tournament.TournamentID, tournament);
                        }
                    }
                }
                else {
                    // On the first fill every entry is retained.
                    foreach (Tournament tournament in value) {
                        this.Session.TournamentFactory.Retain(tournament.TournamentID, tournament);
                    }
                }
            }
            
            // The array is stored only after the factory bookkeeping.
            this.tournaments[index] = value;
        }
        
        public void GetRecentTournaments(TeamPlayCallback<Tournament[]> callback)
        {
            // By default results up to seven days old are accepted.
            DateTime now = TimeUtil.BestGuessCurrentDateTime;
            DateTime requirement = now.AddDays(-7);
            
            // Once a current or upcoming tournament has ended, recent results may have changed, so
            // the requirement becomes now, which forces a request unless data is newer than now.
            if (this.TournamentEnded(now, this.CurrentTournaments) || this.TournamentEnded(now, this.UpcomingTournaments))
                requirement = now;
            
            this.GetRecentTournaments(requirement, callback);
        }
        
        /// <summary>
        /// True when at least one tournament ended strictly before when; a null array counts as
        /// none.
        /// </summary>
        private Boolean TournamentEnded(DateTime when, Tournament[] tournaments)
        {
            if (tournaments == null)
                return false;
            
            foreach (Tournament tournament in tournaments) {
                if (tournament.EndDate < when)
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// True when at least one tournament started strictly before when; a null array counts as
        /// none.
        /// </summary>
        private Boolean TournamentStarted(DateTime when, Tournament[] tournaments)
        {
            if (tournaments == null)
                return false;
            
            foreach (Tournament tournament in tournaments) {
                if (tournament.StartDate < when)
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// Returns the oldest LastUpdate, so a group is only as fresh as its stalest member; null
        /// or empty yields NoTimeRequirement.
        /// </summary>
        private DateTime GetLeastRecentUpdateTime(Tournament[] tournaments)
        {
            if (tournaments == null || tournaments.Length == 0)
                return TeamPlaySession.NoTimeRequirement;
            
            DateTime lastUpdate = tournaments[0].LastUpdate;
            foreach (Tournament tournament in tournaments) {
                if (tournament.LastUpdate < lastUpdate)
                    lastUpdate = tournament.LastUpdate;
            }
            
            return lastUpdate;
        }

        public void GetRecentTournaments(DateTime timeRequirement, TeamPlayCallback<Tournament[]> callback)
        {
            // Freshness is the later of that oldest update and the last check, so a check that
            // found nothing still counts.
            DateTime lastUpdate = this.GetLeastRecentUpdateTime(this.RecentTournaments);
            if (this.lastPreviousTournamentCheck > lastUpdate)
                lastUpdate = this.lastPreviousTournamentCheck;
            
            if (lastUpdate < timeRequirement) {
                // Requests clan rankings for this schedule with clan 0 and tournament ID -1,
                // passing the schedule's own LastUpdate.
                this.Session.GetRankings(String.Empty, 0, this.TournamentScheduleID, LastUpdate, -1, 1, LeaderboardType.ClanRankings, (response, scoreLists) => {
                    // Only success or TournamentsNotFound advances the check time; other errors
                    // leave it unchanged so the next call tries again.
                    if (response.Error == null || response.Error.Type == ErrorType.TournamentsNotFound)
                        this.lastPreviousTournamentCheck = response.ResponseTime;
                    
                    // RecentTournaments is read when the callback runs, after the request, not
                    // captured before it.
                    if (callback != null)
                        callback.Invoke(new Response<Tournament[]>(this.RecentTournaments, response.Headers, response.ResponseTime, response.Error), this.RecentTournaments);
                });
            }
            else {
                // Fresh enough: null response and the cached array, which may itself be null.
                if (callback != null)
                    callback.Invoke(null, this.RecentTournaments);
            }
        }
        
        public void GetCurrentTournaments(TeamPlayCallback<Tournament[]> callback = null)
        {
            // Defaults to accepting data at most one hour old.
            this.GetCurrentTournaments(TimeUtil.BestGuessCurrentDateTime.AddHours(-1), callback);
        }
        
        public void GetCurrentTournaments(DateTime timeRequirement, TeamPlayCallback<Tournament[]> callback = null)
        {
            DateTime now = TimeUtil.BestGuessCurrentDateTime;
            // Fetches when there are no current tournaments and the schedule is older than the
            // requirement, when a current one has ended, or when an upcoming one has started; with
            // current tournaments present and none crossed, the time requirement is not consulted.
            if (((this.CurrentTournaments == null || this.CurrentTournaments.Length == 0) && this.LastUpdate < timeRequirement) || this.TournamentEnded(now, this.CurrentTournaments) || this.TournamentStarted(now, this.UpcomingTournaments)) {
                // Loads the whole schedule (tournament ID 0); the callback reads
                // CurrentTournaments after the response arrives.
                this.Session.GetTournaments(this.TournamentScheduleID, 0, this.LastUpdate, String.Empty, (response, me, tournaments) => {
                    if (callback != null) {
                        Response<Tournament[]> updatedResponse = new Response<Tournament[]>(this.CurrentTournaments, response.Headers, response.ResponseTime, response.Error);
                        callback.Invoke(updatedResponse, this.CurrentTournaments);
                    }
                });
            }
            else {
                if (callback != null)
                    callback.Invoke(null, this.CurrentTournaments);
            }
        }
       
        public void GetUpcomingTournaments(TeamPlayCallback<Tournament[]> callback)
        {
            // Defaults to accepting data at most four hours old.
            this.GetUpcomingTournaments(TimeUtil.BestGuessCurrentDateTime.AddHours(-4), callback);
        }
        
        public void GetUpcomingTournaments(DateTime timeRequirement, TeamPlayCallback<Tournament[]> callback)
        {
            // Fetches when there are no upcoming tournaments and the schedule is older than the
            // requirement, or when an upcoming one has already started.
            if (((this.UpcomingTournaments == null || this.UpcomingTournaments.Length == 0) && this.LastUpdate < timeRequirement) || this.TournamentStarted(TimeUtil.BestGuessCurrentDateTime, this.UpcomingTournaments)) {
                this.Session.GetTournaments(this.TournamentScheduleID, 0, this.LastUpdate, String.Empty, (response, me, tournaments) => {
                    if (callback != null) {
                        Response<Tournament[]> updatedResponse = new Response<Tournament[]>(this.UpcomingTournaments, response.Headers, response.ResponseTime, response.Error);
                        callback.Invoke(updatedResponse, this.UpcomingTournaments);
                    }
                });
            }
            else {
                if (callback != null)
                    callback.Invoke(null, this.UpcomingTournaments);
            }
        }
        
        /// <summary>
        /// Sorts a fetched batch into the three slots by State and merges it with still-valid
        /// tournaments already held; tournaments must not be null.
        /// </summary>
        internal void UpdateTournaments(Tournament[] tournaments)
        {
            List<Tournament> recentTournaments = new List<Tournament>();
            List<Tournament> currentTournaments = new List<Tournament>();
            List<Tournament> upcomingTournaments = new List<Tournament>();
            
            foreach (Tournament tournament in tournaments) {
                // Completing tournaments go into none of the three lists.
                switch (tournament.State) {
                    case TournamentState.Completed:
                        recentTournaments.Add(tournament);
                        break;
                    case TournamentState.Active:
                        currentTournaments.Add(tournament);
                        break;
                    case TournamentState.NotStarted:
                        upcomingTournaments.Add(tournament);
                        break;
                }
            }
            
            // A batch with no completed tournaments keeps the previous recent list instead of
            // clearing it.
            if (recentTournaments.Count > 0) {
                this.RecentTournaments = recentTournaments.ToArray();
            }
            
            DateTime now = TimeUtil.BestGuessCurrentDateTime;

            // Current tournaments missing from this batch stay while their end date is still
            // ahead; a batch holding only A over a stored {A, B} whose B ends later today yields
            // {A, B}.
            if (this.CurrentTournaments != null) {
                foreach (Tournament tournament in this.CurrentTournaments) {
                    if (!currentTournaments.Contains(tournament) && tournament.EndDate > now)
                        currentTournaments.Add(tournament);
                }
            }
            // Assigning through the property retains new entries and releases dropped ones.
            this.CurrentTournaments = currentTournaments.ToArray();
            
            // Upcoming tournaments missing from this batch stay while their start date is still
            // ahead.
            if (this.UpcomingTournaments != null) {
                foreach (Tournament tournament in this.UpcomingTournaments) {
                    if (!upcomingTournaments.Contains(tournament) && tournament.StartDate > now)
                        upcomingTournaments.Add(tournament);
                }
            }
            this.UpcomingTournaments = upcomingTournaments.ToArray();
        }
        
        public void Refresh(String actionRequirement, TeamPlayCallback<TournamentSchedule> callback)
        {
            // Passes on the schedule object the session's callback supplies, which need not be
            // this instance.
            this.Session.GetTournaments(this.TournamentScheduleID, 0, this.LastUpdate, actionRequirement, (result, schedule, tournaments) => {
                if (callback != null) {
                    Response<TournamentSchedule> response = new Response<TournamentSchedule>(schedule, result.Headers, result.ResponseTime, result.Error);
                    callback.Invoke(response, schedule);
                }
            });
        }
    }
}
