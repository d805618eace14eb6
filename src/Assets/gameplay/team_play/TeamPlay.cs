/*
 * Connects the game's save data to a team-play tournament session: logging in, checking saved
 * tournaments against the server, uploading the player profile and recording tournaments that end.
 * The session is created the first time Session is read, and that getter also starts a background
 * login whenever the saved PlayerID is nonzero and registration is still Unknown. Login gathers
 * the callbacks of concurrent callers into one request. After a successful login, the current
 * tournaments of every lake are fetched, and any saved tournament that is neither current nor
 * known to have ended is looked up on the server. A notification observer turns ended tournaments
 * into awards and stats.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Prime31;

using Rebar;
using Rebar.Saving;
using Rebar.Sauron;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;

using UnityEngine;

public class TeamPlay
{
	/// <summary>
	/// Source of identity, tournament entries and player stats; every persisted team-play read and
	/// write goes through it.
	/// </summary>
	SaveGame SaveGame;

	/// <summary>
	/// Created only by the Session getter; JoinTournament and ValidateSaveGameData use this field
	/// directly, so Session must already have been read.
	/// </summary>
	TeamPlaySession session;

	/// <summary>
	/// Set whenever a profile field differs from save data and cleared only after a successful
	/// register or update, so a failed upload is sent again on the next UpdateProfileIfNecessary
	/// even if nothing else changed.
	/// </summary>
	bool localPlayerDirty = false;

	/// <summary>
	/// True while a login request is in flight; further Login calls then only add their callback.
	/// </summary>
	bool loggingIn = false;

	/// <summary>
	/// Multicast delegate of every caller waiting on the in-flight login; all of them receive the
	/// same error, once.
	/// </summary>
	Action<Rebar.Sauron.TeamPlay.Error> runWhenLoginFinishes;

	/// <summary>
	/// Tournaments reported ended during this run; null until the first one, and read by
	/// ValidateTournaments to skip server lookups.
	/// </summary>
	List<Tournament> EndedTournaments;

	public TeamPlay(SaveGame saveGame)
	{
		SaveGame = saveGame;

		// TournamentEnded compares the sender's session with this one, so notifications for other
		// sessions are ignored.
		NotificationCenter.DefaultCenter.AddObserver(TournamentEnded, "TeamPlayTournamentEndedNotification");
	}

	/// <summary>
	/// Needs response.Error to be non-null, which DisplayError checks first; unlisted types fall to
	/// a message carrying the numeric type.
	/// </summary>
	static string GetErrorMessage(Response response)
	{
		switch (response.Error.Type) {
		case ErrorType.BadRequest:
			return "There was a communication error with the server. Please make sure the application is up to date.";

		case ErrorType.BadResponse:
		case ErrorType.ServerError:
			return "There was a communication error with the server. Please try again later.";

		case ErrorType.DatabaseUnavailable:
		case ErrorType.TeamPlayUnavailable:
			return "Tournaments are temporarily unavailable. Please try again later.";

		case ErrorType.Disabled:
			return "Tournaments are temporarily disabled. Please try again later.";

		case ErrorType.NetworkError:
			return "Please make sure you are connected to the Internet and try again.";

		case ErrorType.TournamentsNotFound:
			return "No tournaments could be found. Please try again later.";

		case ErrorType.PlayerAlreadyExists:
			return "You are already registered.";

		default:
			return "An unknown error occurred trying to communicate with the server (" + (int) response.Error.Type + "). Please try again later.";
		}
	}

	public static void DisplayError(Response response, string messageForNoError)
	{
		Debug.LogWarning("Displaying a team play error for response: " + response);
		string message;
		// A null response and a response without an Error both count as no error; the caller's
		// text is used, or generic text when that is also null.
		if (response == null || response.Error == null) {
			message = messageForNoError ?? "An unspecified error has occurred.";
		}
		else {
			message = GetErrorMessage(response);
		}
		
		MessageQueue.GameMessages.QueueAlert(message, "Error", null, "OK", null);
	}

	/// <summary>
	/// Built as "provider:id", from the saved identity when it has an ID and otherwise from the
	/// save manager's active identity provider.
	/// </summary>
	public string PlayerKey
	{
		get {
			if (SaveGame.Identity.ID == null) {
				return AldedexSaveManager.Instance.IdentityProvider.ProviderKey + ":" + AldedexSaveManager.Instance.IdentityProvider.Identity;
			}
			else {
				return SaveGame.Identity.Provider + ":" + SaveGame.Identity.ID;
			}
		}
	}

	public TeamPlaySession Session
	{
		get {
			if (session == null) {
				// The test server is passed only when configuration asks for it; otherwise the
				// session gets null.
				session = new TeamPlaySession("aldedex", GameplayConfigurationConstants.Instance.UseTestTeamPlayServer ? new TestTeamPlayServer() : null);
				session.ClanFactory = new AldedexClanFactory(session);
				session.TournamentFactory = new AldedexTournamentFactory(session);

				// The test-database flag is applied only on test devices; on other devices
				// UseTestDatabase keeps the session's default.
				if (TestDevice.IsTestDevice()) {
					session.UseTestDatabase = GameplayConfigurationConstants.Instance.UseTestTeamPlayServer;
				}
			}

			// A nonzero saved PlayerID means this install registered before, so each read of
			// Session starts a callback-less login until the state leaves Unknown.
			if (LocalPlayerRegistrationState.Unknown == session.LocalPlayer.RegistrationState
				&& 0 != SaveGame.GameData.TeamPlay.PlayerID) {
				Login(null);
			}

			return session;
		}
	}

	public void Login(Action<Rebar.Sauron.TeamPlay.Error> callback)
	{
		// Once the state is known, the login already happened and the callback runs at once with
		// no error.
		if (session != null && LocalPlayerRegistrationState.Unknown != session.LocalPlayer.RegistrationState) {
			if (callback != null) {
				callback(null);
			}
			return;
		}

		if (callback != null) {
			if (runWhenLoginFinishes == null) {
				runWhenLoginFinishes = callback;
			}
			else {
				runWhenLoginFinishes += callback;
			}
		}

		if (loggingIn) {
			return;
		}

		loggingIn = true;

		var teamPlay = SaveGame.GameData.TeamPlay;
		Session.Login(PlayerKey, teamPlay.PlayerID, teamPlay.NotificationKey, delegate(Response<LocalPlayer> response, LocalPlayer localPlayer) {
			Rebar.Sauron.TeamPlay.Error error = null;
			if (response != null && response.Error != null) {
				// PlayerNotFound is treated as success when the saved PlayerID is 0, since a
				// player who never registered is expected to be missing.
				if (response.Error.Type != ErrorType.PlayerNotFound || 0 != teamPlay.PlayerID) {
					error = response.Error;
				}
			}
			if (error == null) {
				// Saved tournaments are checked only after a login that counted as successful.
				ValidateSaveGameData();
			}
			
			loggingIn = false;
			if (runWhenLoginFinishes != null) {
				// Cleared before invoking, so a callback that calls Login again queues for a fresh
				// login instead of being wiped by a later null assignment.
				var toRun = runWhenLoginFinishes;
				runWhenLoginFinishes = null;
				toRun(error);
			}
		});
	}

	/// <summary>
	/// Only an unpaid tournament is processed; TournamentsEntered rises only when the tournament
	/// has no entries yet, so paying again to restart the same tournament does not count twice.
	/// </summary>
	public void JoinTournament(Tournament tournament)
	{
		var teamPlay = SaveGame.GameData.TeamPlay;
		if (!teamPlay.PaidForTournament(tournament.TournamentID)) {
			//We're joining a new tournament, not paying to restart the current one.
			if (0 == teamPlay.GetNumberOfEntriesInTournament(tournament.TournamentID)) {
				//We're new to this tournament as well
				++SaveGame.GameData.Player.TournamentsEntered;
			}

			AnalyticsEvents.TournamentEntered(SaveGame, tournament);

			teamPlay.PayEntryFee(tournament.TournamentID);
			teamPlay.NotificationKey = session.TournamentNotificationKey;
		}
	}

	/// <summary>
	/// remainingCount starts at the lake count and is decremented once per lake on both the success
	/// and failure paths, so ValidateTournaments runs once after the last reply: with 3 lakes,
	/// 3→2→1→0 triggers it. With no lakes it never runs.
	/// </summary>
	public void ValidateSaveGameData()
	{
		HashSet<long> retrievedTournaments = new HashSet<long>();
		int remainingCount = TackleBox.Instance.Lakes.Count;

		foreach (var lake in TackleBox.Instance.Lakes) {
			session.TournamentScheduleFactory.Get(lake.TournamentScheduleID, TeamPlaySession.NoTimeRequirement, null, delegate(Response<TournamentSchedule> response, TournamentSchedule schedule) {
				if (schedule != null) {
					schedule.GetCurrentTournaments(delegate(Response<Tournament[]> response2, Tournament[] tournaments) {
						// A failed tournament fetch still counts down, so a single bad lake does
						// not stall validation.
						if (tournaments != null) {
							retrievedTournaments.UnionWith(tournaments.Select(t => t.TournamentID));
						}

						if (0 == --remainingCount) {
							ValidateTournaments(retrievedTournaments);
						}
					});
				}
				else {
					//Assume an error; hope we re-login soon.
					if (0 == --remainingCount) {
						ValidateTournaments(retrievedTournaments);
					}
				}
			});
		}
	}

	/// <summary>
	/// Only a TournamentsNotFound reply removes a saved tournament; other errors and successful
	/// replies just log, leaving it saved.
	/// </summary>
	void ValidateTournaments(HashSet<long> retrievedTournaments)
	{
		foreach (var possiblyOpenTournament in SaveGame.GameData.TeamPlay.Tournaments) {
			var tournamentID = possiblyOpenTournament;

			if (retrievedTournaments.Contains(tournamentID)) {
				Debug.Log("Tournament " + tournamentID + " is current; no need to look it up.");
				continue;
			}

			if (EndedTournaments != null && EndedTournaments.Any(t => t.TournamentID == tournamentID)) {
				Debug.Log("Tournament " + tournamentID + " already ended; no need to look it up.");
				continue;
			}

			var toLookUp = tournamentID;

			Debug.Log("Looking up tournament " + tournamentID + " because we know nothing about it.");

			session.TournamentFactory.Get(toLookUp, TeamPlaySession.NoTimeRequirement, null, delegate(Response<Tournament> response, Tournament possiblyEndedTournament) {
				if (response != null && response.Error != null && response.Error.Type == ErrorType.TournamentsNotFound) {
					Debug.LogWarning("Tried looking up tournament ID " + toLookUp + " but it wasn't found. Removing this tournament from the list of active tournaments.");
					SaveGame.GameData.TeamPlay.FinishTournament(toLookUp);
				}
				else {
					Debug.Log("Finished lookup of tournament ID " + toLookUp + ". The tournament is " + (possiblyEndedTournament != null ? possiblyEndedTournament.State.ToString() : "null") + ". The response is " + response);
				}
			});
		}
	}

	/// <summary>
	/// Requires an authenticated identity; the callback runs on every path except when the user
	/// dismisses the dialog before login finishes.
	/// </summary>
	public void LoginWithWaitDialog(Action callback)
	{
		if (!AldedexSaveManager.Instance.IdentityProvider.Authenticated) {
			Debug.LogError("Called LoginWithWaitDialog while the user was unauthenticated.");
			MessageQueue.GameMessages.QueueAlert("You must log in to Facebook to be able to play in a tournament.", string.Empty, null, "OK", null);
			if (callback != null) {
				callback();
			}
			return;
		}

		if (session != null && LocalPlayerRegistrationState.Unknown != session.LocalPlayer.RegistrationState) {
			if (callback != null) {
				callback();
			}
			return;
		}

		var connectingMessage = new DialogMessage("Loading Tournaments...", "Tournaments", null, null, "Cancel", null);
		connectingMessage.FirstDisplayDelay = 0.5f;
		bool dismissed = false;
		// Any result from the dialog, Cancel included, marks it dismissed so the login callback
		// later does nothing.
		MessageQueue.GameMessages.QueueMessage(connectingMessage, delegate(MessageQueue.MessageResult result) {
			dismissed = true;
		});

		object receipt = null;
		Login(delegate(Rebar.Sauron.TeamPlay.Error error) {
			NotificationCenter.DefaultCenter.RemoveObserver(receipt);

			if (dismissed) {
				return;
			}

			// Login finished while the dialog was still up, so it is closed here before any error
			// alert is queued.
			MessageQueue.GameMessages.Remove(connectingMessage, DialogResult.Dismissed, null);

			// NoError and PlayerNotFound show no alert, but the callback still runs;
			// PlayerNotFound only arrives here when the saved PlayerID was nonzero.
			if (error != null) {
				switch (error.Type)
				{
				case ErrorType.DatabaseUnavailable:
				case ErrorType.TeamPlayUnavailable:
					MessageQueue.GameMessages.QueueAlert("Tournaments are temporarily unavailable. Please try again later.", "Error", null, "OK", null);
					break;
				case ErrorType.NetworkError:
					MessageQueue.GameMessages.QueueAlert("Please check your internet connection and try again.", "Error", null, "OK", null);
					break;
				case ErrorType.PlayerNotFound:
					Debug.LogWarning("Player that we thought existed wasn't found.");
					break;
				case ErrorType.NoError:
					break;
				default:
					MessageQueue.GameMessages.QueueAlert("An unexpected error occurred. (" + error.Type + ")", "Error", null, "OK", null);
					break;
				}

				if (callback != null) {
					callback();
				}
				return;
			}

			if (callback != null) {
				callback();
			}
		});
	}

	public string CreateProfileData()
	{
		var profile = new Dictionary<string, object>();
		profile["xp"] = (int) SaveGame.GameData.Player.Raputation;
		profile["entered"] = SaveGame.GameData.Player.TournamentsEntered;
		profile["placed"] = SaveGame.GameData.Player.TournamentsPlaced;
		profile["won"] = SaveGame.GameData.Player.TournamentsWon;
		profile["points"] = SaveGame.GameData.Player.GetLakeTournamentPoints(null);

		// Sponsorships are sorted by SortOrder and numbered by that position before filtering to
		// owned ones, so each bit always means the same sponsorship; owning those at positions 0
		// and 2 sets bits 0 and 2.
		profile["sponsors"] =
			TackleBox.Instance.Inventory.GetItems<Sponsorship>().OrderBy(
					e => e.SortOrder
				).Select(
					(sponsorship, index) => new { sponsorship, index }
				).Where(
					e => SaveGame.Inventory.OwnAny(e.sponsorship.ID)
				).Aggregate(
					0UL, (value, entry) => BitSetUtil.SetBit(value, entry.index)
				);

		var fish = new List<Dictionary<string, object>>();
		foreach (var entry in SaveGame.GameData.Fish.InterestingFish) {
			fish.Add(new Dictionary<string, object>{
				{ "id", entry.Fish.FishID },
				{ "level", (int) entry.Fish.Level },
				{ "scale", entry.Fish.Scale },
			});
		}
		profile["fish"] = fish;
		profile["character"] = (int) SaveGame.GameData.Player.Character;
		profile["skin"] = (int) SaveGame.GameData.Player.SkinColor;

		// Serialized so UpdateProfileIfNecessary can compare profiles as plain strings.
		return profile.toJson();
	}

	/// <summary>
	/// Local fields are synced even when unauthenticated or not yet logged in; those early exits
	/// report (null, null) and keep localPlayerDirty, so a later call uploads. A NewPlayer is
	/// registered; any other known state gets a profile update.
	/// </summary>
	public void UpdateProfileIfNecessary(TeamPlayCallback<LocalPlayer> callback = null)
	{
		var player = Session.LocalPlayer;

		if (player.Name != SaveGame.GameData.Player.PlayerName) {
			player.Name = SaveGame.GameData.Player.PlayerName;
			localPlayerDirty = true;
		}

		var newProfile = CreateProfileData();
		if (player.ProfileData != newProfile) {
			player.ProfileData = newProfile;
			localPlayerDirty = true;
		}

		if (player.DisplaySocialImage != SaveGame.GameData.TeamPlay.ShareAvatar) {
			player.DisplaySocialImage = SaveGame.GameData.TeamPlay.ShareAvatar;
			localPlayerDirty = true;
		}

		if (!AldedexSaveManager.Instance.IdentityProvider.Authenticated) {
			if (callback != null) {
				callback(null, null);
			}

			return;
		}

		if (player.GetSocialNetworkID(SocialNetwork.Facebook) != IdentityProviderFacebook.Instance.Identity) {
			player.SetSocialNetworkID(SocialNetwork.Facebook, IdentityProviderFacebook.Instance.Identity, true);
			localPlayerDirty = true;
		}

		if (GameServices.IsLoggedIn()) {
			var googleIdentity = GameServices.PlayerID;
			if (!string.IsNullOrEmpty(googleIdentity) && player.GetSocialNetworkID(SocialNetwork.GooglePlus) != googleIdentity) {
				player.SetSocialNetworkID(SocialNetwork.GooglePlus, googleIdentity, false);
				localPlayerDirty = true;
			}
		}

		if (LocalPlayerRegistrationState.Unknown == player.RegistrationState) {
			if (callback != null) {
				callback(null, null);
			}

			return;
		}

		if (localPlayerDirty) {
			TeamPlayCallback<LocalPlayer> completionCallback = delegate(Response<LocalPlayer> response, LocalPlayer localPlayer)
			{
				// Assumes the session always passes a non-null response.
				if (response.Error == null) {
					Debug.Log("Update profile succeeded!");
					localPlayerDirty = false;
				}
				else {
					Debug.LogError("response = " + response);
				}
				
				if (callback != null) {
					callback(response, localPlayer);
				}
			};

			if (player.RegistrationState == LocalPlayerRegistrationState.NewPlayer) {
				player.Register(PlayerKey, completionCallback);
			}
			else {
				player.UpdateProfile(completionCallback);
			}
		}
		else {
			// Nothing changed, so the callback gets (null, player), unlike the (null, null) of the
			// early exits.
			if (callback != null) {
				Debug.Log("Not necessary to update profile");
				callback(null, player);
			}
		}
	}

	void TournamentEnded(Notification note)
	{
		// The sender is assumed to be an AldedexTournament; the tournament is processed only if it
		// belongs to this session and the save shows the player in it.
		var tournament = (AldedexTournament) note.Sender;
		if (tournament.Session == session) {
			Debug.Log("Received notification of tournament ending: " + tournament.TournamentID);
			if (SaveGame.GameData.TeamPlay.IsInTournament(tournament.TournamentID)) {
				if (EndedTournaments == null) {
					EndedTournaments = new List<Tournament>();
				}
				EndedTournaments.Add(tournament);

				SaveGame.GameData.UnclaimedAwards.Add(new UnclaimedAwardData(tournament, tournament.EndDate));

				SaveGame.GameData.TeamPlay.FinishTournament(tournament.TournamentID);

				// A prize with tournament points counts as placing; an overall rank of 1 also
				// counts as a win.
				var prize = tournament.CurrentPlayerPrize();
				if (prize != null && prize.Prizes.GetTournamentPoints() != null) {
					++SaveGame.GameData.Player.TournamentsPlaced;
				}

				var score = tournament.PlayerScore;
				if (score != null && 1 == score.OverallRank) {
					++SaveGame.GameData.Player.TournamentsWon;
				}
			}
		}
	}
}
