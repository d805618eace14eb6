/*
 * Manages the game's local notifications. Initialize cancels the claim, sponsorship and tip-sheet
 * notices and hooks the app's pause and shutdown events, so the set is rebuilt each time the game
 * goes to the background or closes. A rebuild schedules a tip-sheet notice while a subscription
 * lasts, or else a daily-catch reward reminder. It then replaces the tournament-end notices and
 * adds a come-back notice a week out. At launch, the first received notification is examined once
 * per process: a tournament-start notice logs into team play and opens the globe map on that
 * tournament, and every failure falls back to the caller's normal start action.
 */
using Rebar;
using Rebar.Sauron;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using UnityEngine;

public class AldedexLocalNotifications
{
    /// <summary>
    /// Notification IDs read back through GetID. The two tournament bases get the tournament ID
    /// appended, so tournament 42 gives "tournament42" and "startTournament42". Prefix matching
    /// keeps the two families apart.
    /// </summary>
    private const string ClaimNotificationID = "claim";
    private const string TournamentEndNotificationIDBase = "tournament";
    private const string TournamentStartNotificationIDBase = "startTournament";
    private const string ReturnForSponsorshipID = "sponsor";
    private const string TipSheetAvailableID = "tipSheet";
    
    /// <summary>
    /// Tournament-start notices are not cancelled here, so ones scheduled in an earlier session
    /// stay pending.
    /// </summary>
    public static void Initialize()
    {
        CancelLocalNotification(ClaimNotificationID);
        CancelLocalNotification(ReturnForSponsorshipID);
        CancelLocalNotification(TipSheetAvailableID);

        // Removing each handler before adding it keeps repeated Initialize calls from registering
        // the reschedule twice.
        Aragog.Instance.OnPause -= RescheduleLocalNotifications;
        Aragog.Instance.OnPause += RescheduleLocalNotifications;
        Aragog.Instance.OnShutdown -= RescheduleLocalNotifications;
        Aragog.Instance.OnShutdown += RescheduleLocalNotifications;
    }

    /// <summary>
    /// Cancels only the first scheduled notice with a matching ID, and does nothing when the list
    /// is null or has no match.
    /// </summary>
    private static void CancelLocalNotification(string id)
    {
        var scheduledNotes = LocalNotificationManager.ScheduledLocalNotifications;
        if (scheduledNotes != null)
        {
            var note = scheduledNotes.FirstOrDefault(e => e.GetID() == id);
            if (note != null)
            {
                LocalNotificationManager.CancelLocalNotification(note);
            }
        }
    }

    /// <summary>
    /// Returns true only when the launch notification has taken over startup, and the caller must
    /// then not start normally itself. False means nothing was handled: a repeat call, no received
    /// notice, an unsuitable notice, or an exception, which is logged.
    /// </summary>
    public static bool HandleLaunchNotification(SaveGame saveGame, Action normalStart)
    {
        if (LaunchNotificationHandled)
        {
            return false;
        }
        // The flag is set before the try, so a throw still stops later calls from processing the
        // same notice again.
        LaunchNotificationHandled = true;
        try
        {
            var receivedNotes = LocalNotificationManager.ReceivedLocalNotifications;
            if (receivedNotes != null && receivedNotes.Length > 0)
            {
                var launchNotification = receivedNotes[0];
                if (HandleLaunchNotificationInternal(saveGame, launchNotification, normalStart))
                {
                    // Received notices are cleared only after a successful handoff.
                    LocalNotificationManager.ClearLocalNotifications();
                    return true;
                }
            }
        }
         catch (Exception ex)
        {
            Debug.LogException(ex);
        }
        return false;
    }

    /// <summary>
    /// Only tournament-start IDs whose UserInfo holds a tournamentID qualify. Every other notice
    /// leaves normal startup to the caller.
    /// </summary>
    private static bool HandleLaunchNotificationInternal(SaveGame saveGame, LocalNotification launchNotification, Action normalStart)
    {        
        if (launchNotification.GetID().StartsWith(TournamentStartNotificationIDBase) && launchNotification.UserInfo != null && launchNotification.UserInfo.Contains("tournamentID"))
        {
            if (LaunchToTournament(saveGame, launchNotification, normalStart))
            {
                return true;
            }
        }        
        return false;
    }

    /// <summary>
    /// Returns true for any positive ID as soon as login has been started; the outcome arrives
    /// later through callbacks. Every path that doesn't load the globe map ends in normalStart, so
    /// the caller's start action runs exactly once. An ID of zero or below returns false at once.
    /// </summary>
    private static bool LaunchToTournament(SaveGame saveGame, LocalNotification launchNotification, Action normalStart)
    {        
        // The invariant culture lets a value stored as text or as a number convert the same way.
        long tournamentID = Convert.ToInt64(launchNotification.UserInfo["tournamentID"], CultureInfo.InvariantCulture);
        if (tournamentID > 0)
        {
            TeamPlay teamplay = saveGame.TeamPlay;
            teamplay.Login(error =>
            {
                try
                {
                    // A login error or a player still in the new-player state skips the tournament
                    // fetch and goes to normalStart below.
                    if (error == null && teamplay.Session.LocalPlayer.RegistrationState != LocalPlayerRegistrationState.NewPlayer)
                    {
                        teamplay.Session.TournamentFactory.Get(tournamentID, TeamPlaySession.NoTimeRequirement, null, (response, genericTournament) =>
                        {
                            try
                            {

                                AldedexTournament aldedexTournament = genericTournament as AldedexTournament;
                                // A negative bound means no limit. With MinimumLevel 5 and player
                                // level 3, underMinLevel is true and the launch falls through to
                                // normalStart.
                                bool underMinLevel = aldedexTournament.MinimumLevel >= 0 && saveGame.GameData.Player.Level < aldedexTournament.MinimumLevel;
                                bool overMaxLevel = aldedexTournament.MaximumLevel >= 0 && saveGame.GameData.Player.Level > aldedexTournament.MaximumLevel;
                                if (aldedexTournament != null && aldedexTournament.State == TournamentState.Active && !underMinLevel && !overMaxLevel)
                                {
                                    SceneLoadHelper.LoadWithBusyIndicator(SceneController.GlobeMap, SceneController.GlobeMapSceneLoaded, saveGame, GlobeMapController.Settings(tournamentToShow: aldedexTournament));
                                    // Returning here skips normalStart once the scene load has
                                    // begun.
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                Debug.LogException(ex);
                            }
                            normalStart();
                        });
                        // The fetch callback now owns the fallback, so this return keeps
                        // normalStart from also running below.
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
                normalStart();
            });
            return true;
        }
        return false;
    }

    /// <summary>
    /// Needs server time and the "tipSheet90" expirable. The notice fires at 18:57 on the date
    /// GetNextDateOnDayOfWeek gives for Thursday. The subscription must last past that whole day:
    /// an expiry at 20:00 that Thursday is earlier than Friday 00:00, so nothing is scheduled.
    /// </summary>
    private static bool ScheduleTipSheetSubscriptionNotification(SaveGame saveGame, out DateTime scheduledDate)
    {
        // scheduledDate may hold the Thursday date even when false is returned. The caller reads
        // it only on true.
        scheduledDate = DateTime.MinValue;
        if (!TimeUtil.HasServerTime)
        {
            return false;
        }
        DateTime orderExpiration = saveGame.Expirables.GetExpirationDate(TackleBox.Instance.Expirables.Get("tipSheet90"));
        if (orderExpiration < GameTime.Now)
        {
            return false;
        }
        DateTime nextThursday = TimeUtil.GetNextDateOnDayOfWeek(GameTime.Now, DayOfWeek.Thursday).Date;
        scheduledDate = nextThursday + new TimeSpan(18,57,0);
        DateTime dayAfterNextThursday = nextThursday.AddDays(1);

        if (orderExpiration < dayAfterNextThursday)
        {
            return false;
        }
        LocalNotification tipSheetNotification = new LocalNotification();
        tipSheetNotification.SetID(TipSheetAvailableID);
        tipSheetNotification.Action = "Check The Report";
        tipSheetNotification.Title = "New Aldedex Report";
        tipSheetNotification.Body = "The latest issue of the Aldedex Report is out now";
        tipSheetNotification.FireDate = scheduledDate;
        LocalNotificationManager.ScheduleLocalNotification(tipSheetNotification);
        return true;
    }

    /// <summary>
    /// Picks a fire time at the 18:57 cutoff. Paused at 10:00 with a catch dated yesterday, it
    /// fires today at 18:57. Paused at 20:00 with a catch today, it fires tomorrow at 18:57. With
    /// neither, nothing is scheduled.
    /// </summary>
    private static bool ScheduleDailyCatchNotification(SaveGame saveGame)
    {
        if (saveGame.GameData.Fish.RecentCatches.Count == 0)
        {
            return false;
        }
        LocalNotification dailyNotification = new LocalNotification();
        dailyNotification.SetID(ClaimNotificationID);
        dailyNotification.Action = "Claim Your Reward";
        dailyNotification.Title = "Claim Your Reward";
        dailyNotification.Body = "Don't forget your reward for yesterday's catch";

        var cutoffTime = new TimeSpan(18, 57, 0);
        DateTime fireDate;
        var yesterday = GameTime.Now.AddDays(-1).Date;
        if (DateTime.Now.TimeOfDay < cutoffTime && AldedexSaveManager.Instance.CurrentSaveGame.GameData.Fish.RecentCatches.Any(e => e.DateCaught.Date == yesterday))
        {
            fireDate = DateTime.Now;
        }
        else
        {
            var today = GameTime.Now.Date;
            if (AldedexSaveManager.Instance.CurrentSaveGame.GameData.Fish.RecentCatches.Any(e => e.DateCaught.Date == today))
            {
                fireDate = DateTime.Now.AddDays(1);
            }
            else
            {
                return false;
            }
        }
        // Only the date of fireDate is kept; the time is always replaced by the cutoff.
        dailyNotification.FireDate = fireDate.Date + cutoffTime;

        LocalNotificationManager.ScheduleLocalNotification(dailyNotification);
        return true;        
    }

    /// <summary>
    /// Only tournaments not yet started get a notice. It fires a minute after the start, and the
    /// tournamentID in UserInfo is what HandleLaunchNotificationInternal looks for at launch.
    /// </summary>
    public static void ScheduleTournamentStartNotification(AldedexTournament tournament)
    {
        if (tournament.State == TournamentState.NotStarted)
        {            
            string noteID = TournamentStartNotificationIDBase + tournament.TournamentID;
            var scheduledNotes = LocalNotificationManager.ScheduledLocalNotifications;
            // A notice already pending for this tournament is left as it is, so repeated calls
            // don't stack duplicates.
            if (scheduledNotes != null && scheduledNotes.Any(e => e.GetID() == noteID))
            {
                return;
            }
            LocalNotification startTournament = new LocalNotification();
            startTournament.SetID(noteID);
            startTournament.Action = "Enter the Tournament";
            startTournament.Title = "Tournament Started";
            startTournament.Body = tournament.Title + " has just started";
            startTournament.FireDate = tournament.StartDate.AddMinutes(1);
            IDictionary userInfo = startTournament.UserInfo ?? new System.Collections.Generic.Dictionary<string, object>();
            userInfo["tournamentID"] = tournament.TournamentID;
            startTournament.UserInfo = userInfo;
            LocalNotificationManager.ScheduleLocalNotification(startTournament);
        }
    }

    /// <summary>
    /// Matches on the same ID scheme that ScheduleTournamentStartNotification uses.
    /// </summary>
    public static bool IsTournamentStartNotificationScheduled(AldedexTournament tournament)
    {
        var scheduledNotes = LocalNotificationManager.ScheduledLocalNotifications;
        return scheduledNotes != null && scheduledNotes.Any(e => e.GetID() == TournamentStartNotificationIDBase + tournament.TournamentID);
    }

    /// <summary>
    /// Returns false and leaves existing notices alone for a new player. Otherwise it cancels every
    /// "tournament"-prefixed notice, then schedules one per active tournament an hour after its end
    /// date. Tournaments missing from the factory cache are skipped.
    /// </summary>
    private static bool ScheduleTournamentEndNotifications(SaveGame saveGame)
    {
        if (saveGame.TeamPlay.Session.LocalPlayer.RegistrationState == LocalPlayerRegistrationState.NewPlayer)
        {
            return false;
        }
        var scheduledNotes = LocalNotificationManager.ScheduledLocalNotifications;
        if (scheduledNotes != null)
        {
            foreach (var scheduledNote in scheduledNotes)
            {
                if (scheduledNote.GetID().StartsWith(TournamentEndNotificationIDBase))
                {
                    LocalNotificationManager.CancelLocalNotification(scheduledNote);
                }
            }
        }
        long[] tournamentIDs = saveGame.GameData.TeamPlay.Tournaments.ToArray();
        foreach (long id in tournamentIDs)
        {
            AldedexTournament tournament = (AldedexTournament)saveGame.TeamPlay.Session.TournamentFactory.GetCached(id);
            if (tournament != null && tournament.State == TournamentState.Active)
            {
                LocalNotification tournamentEnd = new LocalNotification();
                tournamentEnd.SetID(TournamentEndNotificationIDBase + id);
                tournamentEnd.Action = "View Your Results";
                tournamentEnd.Title = "View Your Results";
                tournamentEnd.Body = "A tournament has ended";
                tournamentEnd.FireDate = tournament.EndDate.AddHours(1);
                LocalNotificationManager.ScheduleLocalNotification(tournamentEnd);
            }
        }
        return true;
    }

    /// <summary>
    /// Does nothing unless pushes are enabled. It fires seven days out at 17:50 local time, and
    /// rescheduling on each pause keeps pushing it back.
    /// </summary>
    private static void ScheduleGenericComeBackNotification(SaveGame saveGame)
    {
        if (!PushManager.Instance.ArePushesEnabled())
        {
            return;
        }
        LocalNotification returnForSponsorship = new LocalNotification();
        returnForSponsorship.SetID(ReturnForSponsorshipID);
        string action = "Enter A Tournament";
        if (saveGame.Inventory.GetSponsorships() > 0)
        {
            // Range(0, 3) on integers yields 0, 1 or 2. Only case 2 replaces the default action,
            // which also serves as the title.
            switch (UnityEngine.Random.Range(0, 3))
            {
                case 0:
                    returnForSponsorship.Body = "Make sure to keep playing and keep your sponsorships!";
                    break;
                case 1:
                    returnForSponsorship.Body = "Don't dissapoint your sponsors!";
                    break;
                case 2:
                    action = "Make Your Sponsors Happy";
                    returnForSponsorship.Body = "Enter a tournament!";
                    break;
            }
        }
        else
        {
            returnForSponsorship.Body = "Unlock achievements to earn sponsorships!";
        }
        returnForSponsorship.Action = action;
        returnForSponsorship.Title = action;
        returnForSponsorship.FireDate = DateTime.Now.Date.AddDays(7).Add(new TimeSpan(17,50,0));
        LocalNotificationManager.ScheduleLocalNotification(returnForSponsorship);
    }

    /// <summary>
    /// The tip sheet is tried first. If its notice falls on today's date, the daily-catch reminder
    /// is skipped, since it too can fire at 18:57 today.
    /// </summary>
    private static void RescheduleLocalNotifications()
    {
        SaveGame game = AldedexSaveManager.Instance.CurrentSaveGame;
        DateTime notificationDate;
        bool tipSheet = false;
        if (ScheduleTipSheetSubscriptionNotification(game, out notificationDate))
        {
            tipSheet = notificationDate.Date == DateTime.Now.Date;
        }
        if (!tipSheet)
        {
            ScheduleDailyCatchNotification(game);
        }
        ScheduleTournamentEndNotifications(game);
        ScheduleGenericComeBackNotification(game);
    }

    
#region startup

    /// <summary>
    /// Static, so launch handling happens at most once per process, however many times the startup
    /// path runs.
    /// </summary>
    static bool LaunchNotificationHandled;

    static AldedexLocalNotifications()
    {
    }
	
    #endregion
}
