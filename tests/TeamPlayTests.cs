/*
 * Each test builds a fresh process, player and save in its own temporary folder. It then starts
 * the Sauron client until the inbox has loaded and a user ID is assigned, and signs in through the
 * abbreviated Facebook flow. Helpers chain the asynchronous team-play calls: each call stores its
 * callback result in a local, and Done steps the engine until that local is set or 3000 steps
 * pass. Other players are separate sessions on the same test server, so scores and ranks can be
 * built up. Dispose ends Sauron, logs out of Facebook and clears queued game messages before the
 * next test.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Rebar.Config;
using Rebar.Identity;
using Rebar.Saving;
using Rebar.Sauron;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using UnityEngine;
using Xunit;

// One test per job of team play, then the rules they rest on: through TeamPlay, TeamPlaySession and TournamentGame, over HTTP to the server stand-in (its /teamPlay/<api> is the game's TestTeamPlayServer); each test plays as its own linked account.
[Collection("Engine")]
public class TeamPlayTests : IDisposable
{
	/// <summary>
	/// The save under test, which every helper shares; its GameData.TeamPlay carries the registered
	/// player ID and the paid, joined and submitted tournament state between steps.
	/// </summary>
	readonly SaveGame game;

	/// <summary>
	/// Runs once, before any instance is built, so sound and the dialog prefab are in place before
	/// the sign-in dialog and the scenes below show dialogs.
	/// </summary>
	static TeamPlayTests()
	{
		SoundManager.Initialize(FishingScene.Mixer());
		Dialog.InitializeWithDialogPrefab(Resources.Load<GameObject>("Dialog"));
	}

	public TeamPlayTests()
	{
		// The setup runs in this order: process in a GUID-named temp folder, player, Sauron, then
		// the save manager whose current save is tested.
		GameStart.NewProcess(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "aldedex-teamplay-test-" + Guid.NewGuid().ToString("N")));
		GameStart.NewPlayer();
		StartSauron();
		game = GameStart.NewSaveManager().CurrentSaveGame;
		FacebookSigninDialogManager.DisplayFacebookDialog(game, FacebookSigninFlowType.Abbreviated, MessageQueue.GameMessages);
		// Sign-in is asynchronous, so stepping goes on until both an identity ID and a player name
		// have arrived, within StepUntil's default limit.
		Assert.True(Engine.StepUntil(() => game.Identity.ID != null && game.GameData.Player.PlayerName != null));
		// The GUID suffix makes the account unique to this test, so team-play registrations made
		// by other tests are not found as this player.
		game.Identity.ID += "-" + Guid.NewGuid().ToString("N");
	}

	public void Dispose()
	{
		// Sauron is ended first; Facebook is logged out only if still authenticated; leftover
		// alerts are cleared so they cannot surface in the next test's dialogs.
		SauronShutdown.End();
		if (IdentityProviderFacebook.Instance.Authenticated) {
			IdentityProviderFacebook.Instance.Logout(null);
		}
		MessageQueue.GameMessages.Clear();
	}

	static void StartSauron()
	{
		bool inboxLoaded = false;
		// The observer is added before the client starts so the loaded notification cannot be
		// missed, and its token is kept so it can be removed afterwards.
		object inbox = NotificationCenter.DefaultCenter.AddObserver(note => inboxLoaded = true, InboxManager.InboxMessagesLoadedNotification);
		SauronClientTests.StartSauron();
		Assert.True(Engine.StepUntil(() => inboxLoaded && RequestParameters.Instance.UserID != 0, 3000));
		NotificationCenter.DefaultCenter.RemoveObserver(inbox);
	}

	static void Done(Func<bool> done)
	{
		// Every asynchronous helper waits here: 3000 steps is the shared limit, after which the
		// assertion fails instead of the test hanging.
		Assert.True(Engine.StepUntil(done, 3000));
	}

	static void Unreachable(Action action)
	{
		// The old URL is saved and restored in finally, so even when an assertion inside the
		// action fails, later steps and tests reach the test server again.
		string url = Engine.ServerUrl;
		Engine.ServerUrl = ServerStandIn.UnreachableUrl();
		try {
			action();
		} finally {
			Engine.ServerUrl = url;
		}
	}

	// The dialog T, once the alerts queued before it are answered (the sign-in leaves some: no sync server, the test's own account ID).
	static T ShownAfterTheAlerts<T>() where T : Dialog
	{
		Dialog shown = null;
		Done(() => {
			// Takes the first dialog not yet dismissed; one of another type is answered Yes, and
			// the next step looks again, until the first undismissed dialog is a T.
			shown = UnityEngine.Object.FindObjectsOfType<Dialog>().FirstOrDefault(d => !d.Dismissed);
			if (shown != null && !(shown is T)) {
				shown.Yes();
			}
			return shown is T;
		});
		return (T)shown;
	}

	static string[] QueuedMessages()
	{
		// Reads the message queue's private messages list by reflection; each item's public
		// Message field is read, and only DialogMessage values give their text, so alerts still
		// waiting in the queue can be asserted on.
		var messages = (IList)typeof(MessageQueue).GetField("messages", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MessageQueue.GameMessages);
		return messages.Cast<object>().Select(m => m.GetType().GetField("Message").GetValue(m)).OfType<DialogMessage>().Select(m => m.Message).ToArray();
	}

	Rebar.Sauron.TeamPlay.Player Fetched(ulong playerID)
	{
		Rebar.Sauron.TeamPlay.Player fetched = null;
		// A fresh TeamPlay on the same save; its session's player factory fetches the profile as
		// of now, and the callback's player is what is returned.
		new TeamPlay(game).Session.PlayerFactory.Get(playerID, DateTime.UtcNow, new PlayerFetchContext(), (response, p) => fetched = p);
		Done(() => fetched != null);
		return fetched;
	}

	LocalPlayer Register()
	{
		bool loggedIn = false;
		// Login must finish without error before the profile update, whose callback hands back the
		// registered local player.
		game.TeamPlay.Login(error => { Assert.Null(error); loggedIn = true; });
		Done(() => loggedIn);
		LocalPlayer registered = null;
		game.TeamPlay.UpdateProfileIfNecessary((response, player) => registered = player);
		Done(() => registered != null);
		// The player ID is copied into the save; a TeamPlay created later on this save then logs
		// in as the same existing player, as the first test checks.
		game.GameData.TeamPlay.PlayerID = registered.PlayerID;
		return registered;
	}

	AldedexTournament[] Tournaments(Lake lake, bool upcoming)
	{
		TournamentSchedule schedule = null;
		// Two asynchronous calls waited for in turn: the lake's schedule by its ID with no time
		// requirement, then its current or upcoming tournaments.
		game.TeamPlay.Session.TournamentScheduleFactory.Get(lake.TournamentScheduleID, TeamPlaySession.NoTimeRequirement, null, (response, s) => schedule = s);
		Done(() => schedule != null);
		Tournament[] tournaments = null;
		TeamPlayCallback<Tournament[]> got = (response, t) => tournaments = t;
		if (upcoming) {
			schedule.GetUpcomingTournaments(got);
		} else {
			schedule.GetCurrentTournaments(got);
		}
		Done(() => tournaments != null);
		// The schedule hands back base Tournament objects, and Cast throws if any of them is not
		// an AldedexTournament.
		return tournaments.Cast<AldedexTournament>().ToArray();
	}

	AldedexTournament Joined(Lake lake)
	{
		// Single throws unless the lake has exactly one current tournament, so a lake with none or
		// several fails the test here.
		var tournament = Tournaments(lake, false).Single();
		Response<Tournament> joined = null;
		// The join is sent to the server and must come back without error; only then is the
		// tournament recorded in the game's own team-play state.
		tournament.Join(null, (response, t) => joined = response);
		Done(() => joined != null);
		Assert.Null(joined.Error);
		game.TeamPlay.JoinTournament(tournament);
		return tournament;
	}

	// The registered player joins the lake's tournament and submits a score; then the entrants join, the first five scoring 10 and the rest nothing.
	AldedexTournament ScoredAmong(Lake lake, long score, int entrants)
	{
		Register();
		var tournament = Joined(lake);
		Response<Tournament> submitted = null;
		tournament.SubmitScore(score, 1, (response, t) => submitted = response);
		Done(() => submitted != null);
		for (int i = 0; i < entrants; i++) {
			// For example, ScoredAmong(lake, 3, 7) gives entrants 10, 10, 10, 10, 10, 0, 0 beside
			// the player's 3, making the player sixth of eight registered.
			Entrant(tournament, i < 5 ? 10 : 0);
		}
		return tournament;
	}

	// Another player on the same team-play server, who joins the tournament and, given a score, submits it.
	void Entrant(Tournament tournament, long score = 0)
	{
		// The entrant's session reuses the private test server of the game's session, read by
		// reflection, so both players meet on one server.
		var session = new TeamPlaySession("aldedex", (Rebar.Sauron.Util.TestServer)typeof(TeamPlaySession).GetField("testServer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.TeamPlay.Session));
		// A fresh key per call registers a new player each time, even though every entrant is
		// named Entrant.
		string key = "entrant:" + Guid.NewGuid().ToString("N");
		session.LocalPlayer.Name = "Entrant";
		session.LocalPlayer.ProfileData = game.TeamPlay.CreateProfileData();
		session.LocalPlayer.SetSocialNetworkID(SocialNetwork.Facebook, key, true);
		Response<LocalPlayer> registered = null;
		session.LocalPlayer.Register(key, (response, p) => registered = response);
		Done(() => registered != null);
		Tournament entered = null;
		// The tournament is fetched again through the entrant's own session, so the join and the
		// score are sent as that player.
		session.TournamentFactory.Get(tournament.TournamentID, TeamPlaySession.NoTimeRequirement, null, (response, t) => entered = t);
		Done(() => entered != null);
		Response<Tournament> joined = null;
		entered.Join(null, (response, t) => joined = response);
		Done(() => joined != null);
		Assert.Null(joined.Error);
		// Zero means no submission: such an entrant counts as registered but has no score in the
		// standings.
		if (score != 0) {
			Response<Tournament> submitted = null;
			entered.SubmitScore(score, 1, (response, t) => submitted = response);
			Done(() => submitted != null);
			Assert.Null(submitted.Error);
		}
	}

	[Fact]
	public void ANewPlayerRegistersWithTheSavedProfile_AKnownPlayerLogsIn()
	{
		// A fresh save has no team-play ID; Register stores the one the server assigns.
		Assert.Equal(0UL, game.GameData.TeamPlay.PlayerID);
		var player = Register();
		Assert.NotEqual(0UL, player.PlayerID);
		Assert.Equal(LocalPlayerRegistrationState.ExistingPlayer, player.RegistrationState);
		Assert.Equal(game.GameData.Player.PlayerName, player.Name);
		Assert.Equal(game.TeamPlay.CreateProfileData(), player.ProfileData);

		// A second TeamPlay on the same save logs in with the stored ID and must come back as the
		// same existing player with the same name.
		var again = new TeamPlay(game);
		Rebar.Sauron.TeamPlay.Error loginError = null;
		bool loggedIn = false;
		again.Login(error => { loginError = error; loggedIn = true; });
		Done(() => loggedIn);
		Assert.Null(loginError);
		Assert.Equal(LocalPlayerRegistrationState.ExistingPlayer, again.Session.LocalPlayer.RegistrationState);
		Assert.Equal(player.PlayerID, again.Session.LocalPlayer.PlayerID);
		Assert.Equal(player.Name, again.Session.LocalPlayer.Name);
	}

	[Fact]
	public void AChangedNameAndLevelAreSentOnce_TheProfileDecodes()
	{
		var player = Register();
		// A caught pike, a new name and level 4's raputation all change the profile, so the next
		// update has something to send.
		game.GameData.Fish.InterestingFish.Add(new FishCaughtData.FishCaughtEntry { Fish = new SavableFishEntry { FishID = "pike", Level = FishSize.Level.Large, Scale = 0.5f } });
		game.GameData.Player.PlayerName = "Renamed Angler";
		game.GameData.Player.Raputation = RaputationCalculator.TotalRaputationForLevel(4);
		Response<LocalPlayer> sent = null;
		game.TeamPlay.UpdateProfileIfNecessary((response, p) => sent = response);
		Done(() => sent != null);
		Assert.Null(sent.Error);
		bool answered = false;
		Response<LocalPlayer> second = sent;
		// The second call answers at once, without any stepping, and with a null response, since
		// nothing has changed since the first send.
		game.TeamPlay.UpdateProfileIfNecessary((response, p) => { second = response; answered = true; });
		Assert.True(answered);
		Assert.Null(second);

		var fetched = Fetched(player.PlayerID);
		Assert.Equal("Renamed Angler", fetched.Name);
		// The level is derived from the raputation set above; the fetched profile must decode the
		// same level, a title starting with that level's title, and the pike's Large size.
		Assert.NotEqual(0, game.GameData.Player.Level);
		Assert.Equal(game.GameData.Player.Level, fetched.GetLevel());
		Assert.StartsWith(RaputationCalculator.TitleForLevel(game.GameData.Player.Level), fetched.GetTitle());
		Assert.Equal(FishSize.Level.Large, fetched.GetFish().Single(fish => fish.ReferenceFish.ID == "pike").Size.FishLevel);
	}

	[Fact]
	public void ALakeListsItsCurrentAndUpcomingTournamentsFromTheirJson()
	{
		Register();
		var lake = TackleBox.Instance.Lakes.First();
		var current = Tournaments(lake, false).Single();
		var upcoming = Tournaments(lake, true).Single();
		Assert.Equal(TournamentState.Active, current.State);
		Assert.Equal(TournamentState.NotStarted, upcoming.State);
		// The active tournament ends exactly when the upcoming one starts, so the two follow each
		// other without a gap.
		Assert.Equal(current.EndDate, upcoming.StartDate);
		Assert.Same(lake, current.Lake);
		foreach (var tournament in new[] { current, upcoming }) {
			// Tournaments are identified by title; whichever two of the three appear, each must
			// carry its own fee, currency, levels, weather and outing length, and every one six
			// prize tiers.
			switch (tournament.Title) {
			case "Fish Fryday":
				Assert.Equal(100, tournament.EntryFee);
				Assert.Equal(CurrencyType.Basic, tournament.EntryFeeCurrency);
				Assert.Equal(1, tournament.MinimumLevel);
				Assert.Equal(WeatherType.Sunny, tournament.Weather);
				Assert.Equal(WaterConditionType.Clear, tournament.WaterCondition);
				Assert.Equal(TimeSpan.FromMinutes(5), tournament.OutingDuration);
				break;
			case "Cash Classic":
				Assert.Equal(5, tournament.EntryFee);
				Assert.Equal(CurrencyType.Premium, tournament.EntryFeeCurrency);
				Assert.Equal(3, tournament.MinimumLevel);
				Assert.Equal(30, tournament.MaximumLevel);
				Assert.Equal(WeatherType.LightRain, tournament.Weather);
				Assert.Equal(WaterConditionType.Murky, tournament.WaterCondition);
				Assert.Equal(TimeSpan.FromMinutes(10), tournament.OutingDuration);
				break;
			default:
				Assert.Equal("Storm Chasers", tournament.Title);
				Assert.True(tournament.EntryFeeIsVideo);
				Assert.Equal(WeatherType.HeavyRain, tournament.Weather);
				Assert.Equal(TimeSpan.FromMinutes(3), tournament.OutingDuration);
				break;
			}
			Assert.Equal(6, tournament.Winnings.Length);
		}
	}

	[Fact]
	public void ATournamentsPosterShowsAllItsPrizes()
	{
		Register();
		var lake = TackleBox.Instance.Lakes.First();
		var tournament = Tournaments(lake, false).Single();
		game.Tutorials.SetHasSeenTutorial(Tutorial.TournamentPoster);
		using (var scene = new FishingScene("GlobeMap", GlobeMapController.LoadedNotification, game, GlobeMapController.Settings(lake, tournament, true))) {
			scene.Until(() => scene.Globe && scene.Globe.Poster.gameObject.activeSelf, "the poster");
			scene.Globe.Poster.ViewAllPrizes();
			var prizes = ShownAfterTheAlerts<TournamentPrizesDialog>();
			Assert.Equal("1st PLACE", prizes.FirstPlace.Title.text);
			// First place has its own row, so Skip(1) leaves the five other tiers; first place
			// shows 100 basic and a second prize text ending in 20.
			Assert.Equal(new[] { "2nd PLACE", "3rd PLACE", "4th PLACE", "5th PLACE", "TOP 10%" }, prizes.OtherPlaces.transform.parent.GetComponentsInChildren<TournamentPrizeRow>().Skip(1).Select(row => row.Title.text));
			Assert.Equal(new[] { CurrencyType.Basic.ToString(100), "<color=white>`</color>20" }, prizes.FirstPlace.PrizeContainer.GetComponentsInChildren<UnityEngine.UI.Text>().Select(text => text.text));
		}
	}

	[Fact]
	public void TheGlobeMapJoinsPayingTheFeeInItsCurrency_OrRefusesWhenThePlayerCannotPay()
	{
		Register();
		var lake = TackleBox.Instance.Lakes.First();
		// Picks the first tournament, current or upcoming, whose entry fee is paid in currency
		// rather than by watching a video.
		var tournament = Tournaments(lake, false).Concat(Tournaments(lake, true)).First(t => !t.EntryFeeIsVideo);
		var currency = game.Currency.GetCurrency(tournament.EntryFeeCurrency);
		if (currency.Balance >= tournament.EntryFee) {
			// If the player could pay, the balance is spent to one below the fee: a balance of 250
			// and a fee of 100 spends 151, leaving 99.
			Assert.True(currency.Spend(currency.Balance - tournament.EntryFee + 1, "test"));
		}
		int balance = currency.Balance;
		using (var scene = new FishingScene("GlobeMap", GlobeMapController.LoadedNotification, game, GlobeMapController.Settings())) {
			scene.Until(() => scene.Globe && scene.Globe.SceneLoadTime != default(DateTime), "the globe map");
			scene.Globe.JoinTournament(lake, tournament);
			// The not-enough dialog for the fee's currency must appear; it is cancelled, and
			// nothing may be charged, registered or marked as paid.
			GameStart.ShownDialog(tournament.EntryFeeCurrency == CurrencyType.Basic ? "NotEnoughBasicDialog" : "NotEnoughPremiumDialog").Cancel();
			Assert.Equal(balance, currency.Balance);
			Assert.False(tournament.Registered);
			Assert.False(game.GameData.TeamPlay.PaidForTournament(tournament.TournamentID));

			// Awarding exactly the fee makes the player just able to pay, so the second join goes
			// through to the lake map.
			currency.AwardInGame(tournament.EntryFee, "test");
			scene.Globe.JoinTournament(lake, tournament);
			scene.Until(() => scene.LakeMap, "the lake map");
		}
		// The balance is back where it was before the award, so exactly the fee was charged, and
		// the tournament is registered, paid, joined and counted once.
		Assert.Equal(balance, currency.Balance);
		Assert.True(tournament.Registered);
		Assert.True(game.GameData.TeamPlay.PaidForTournament(tournament.TournamentID));
		Assert.True(game.GameData.TeamPlay.IsInTournament(tournament.TournamentID));
		Assert.Equal(1, game.GameData.Player.TournamentsEntered);
	}

	[Fact]
	public void ATournamentGameSubmitsItsScoreWithThePasscode_TheStandingComesBack()
	{
		Register();
		var lake = TackleBox.Instance.Lakes.ElementAt(1);
		var tournament = Joined(lake);
		game.GameData.TeamPlay.StartTournamentGame(tournament.TournamentID);
		var outing = new TournamentGame(game, lake, lake.GetLocations()[0], GameTime.Now, tournament);
		// The outing is handed 42 first, and SubmitScore sends it; the save then counts one
		// submission, and as the only scorer the player ranks first.
		outing.TournamentScoreAvailable(42);
		Response<Tournament> submitted = null;
		outing.SubmitScore((response, t) => submitted = response);
		Done(() => submitted != null);
		Assert.Null(submitted.Error);
		Assert.Equal(1, game.GameData.TeamPlay.GetScoreSubmissions(tournament.TournamentID));
		Assert.Equal(42, tournament.PlayerScore.Value);
		Assert.Equal(1, tournament.PlayerScore.OverallRank);
	}

	[Fact]
	public void StandingsListTopPlayersAndTheLocalRank()
	{
		var player = Register();
		var lake = TackleBox.Instance.Lakes.ElementAt(2);
		var tournament = Joined(lake);
		Entrant(tournament, 9);
		Response<Tournament> submitted = null;
		tournament.SubmitScore(7, 1, (response, t) => submitted = response);
		Done(() => submitted != null);
		Entrant(tournament, 5);

		ScoreList<PlayerScore> top = null;
		tournament.GetTopPlayersScores(DateTime.UtcNow, (response, t, scores) => top = scores);
		Done(() => top != null);
		// Scores arrive as 9 (entrant), 7 (player), 5 (entrant), so the top list reads 9, 7, 5
		// with the player second of three registered.
		Assert.Equal(new long[] { 9, 7, 5 }, top.Scores.Select(score => score.Value));
		Assert.Equal(player.PlayerID, top.Scores[1].PlayerID);
		Assert.True(top.Scores[1].IsLocalPlayerScore);
		ScoreList<ClanScore> clans = null;
		tournament.GetClanScores(DateTime.UtcNow, (response, t, scores) => clans = scores);
		Done(() => clans != null);
		Assert.Empty(clans.Scores);
		Assert.Equal(2, tournament.PlayerScore.OverallRank);
		Assert.Equal(3, tournament.RegisteredPlayers);
	}

	[Fact]
	public void BackOnTheGlobeMapAfterATournamentGameTheStandingsShowThePlayersPercentile()
	{
		// The flag is global, so the finally switches it off again even when an assertion fails.
		GameplayConfigurationConstants.Instance.UseTestTeamPlayServer = true;
		try {
			var lake = TackleBox.Instance.Lakes.First();
			var tournament = ScoredAmong(lake, 3, 7);

			using (var scene = new FishingScene("GlobeMap", GlobeMapController.LoadedNotification, game, GlobeMapController.Settings(lake, tournament, false))) {
				var standings = ShownAfterTheAlerts<TournamentStandingsDialog>();
				Done(() => standings.Losing.activeSelf);
				// The player is sixth of eight registered (five at 10, own 3, two without a
				// score), so the percentile is 6f / 8 = 0.75, formatted with P0.
				Assert.Equal(string.Format("YOU - TOP {0:P0}", 6f / 8), standings.Percentile.text);
				// The losing section lists the five scorers ranked ahead of the player, all named
				// Entrant.
				Assert.Equal(Enumerable.Repeat("Entrant", 5), standings.LosingRow.transform.parent.GetComponentsInChildren<TournamentStandingsScoreRow>().Select(row => row.Name.text));
				standings.No();
			}
		} finally {
			GameplayConfigurationConstants.Instance.UseTestTeamPlayServer = false;
		}
	}

	[Fact]
	public void AnEndedTournamentLeavesItsPrizeUnclaimed()
	{
		GameplayConfigurationConstants.Instance.UseTestTeamPlayServer = true;
		try {
			var lake = TackleBox.Instance.Lakes.First();
			// Score 9 among five entrants at 10 and fifty-four without a score makes the player
			// sixth of sixty.
			var tournament = ScoredAmong(lake, 9, 59);

			var testServer = (TestTeamPlayServer)typeof(TeamPlaySession).GetField("testServer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.TeamPlay.Session);
			// The test server's clock moves a day ahead, and the tournament is fetched as of
			// tomorrow, so it comes back completed.
			testServer.ClockOffset = TimeSpan.FromDays(1);
			Tournament ended = null;
			game.TeamPlay.Session.TournamentFactory.Get(tournament.TournamentID, DateTime.UtcNow.AddDays(1), null, (response, t) => ended = t);
			Done(() => ended != null);
			Assert.Equal(TournamentState.Completed, tournament.State);

			// Ending removes the tournament from the joined list and leaves one unclaimed
			// tournament award; rank 6 of 60 is 10%, a placing but not a win.
			Assert.False(game.GameData.TeamPlay.IsInTournament(tournament.TournamentID));
			var award = game.GameData.UnclaimedAwards.Single(a => a.AwardType == UnclaimedAwardData.UnclaimedAwardType.Tournament);
			Assert.Equal("Top 10%", tournament.CurrentPlayerPrize().Display);
			Assert.Equal(1, game.GameData.Player.TournamentsPlaced);
			Assert.Equal(0, game.GameData.Player.TournamentsWon);
			Assert.NotNull(game.UnclaimedAwards.GetAward(award, tournament));
		} finally {
			GameplayConfigurationConstants.Instance.UseTestTeamPlayServer = false;
		}
	}

	[Fact]
	public void TheDailyStreakReachesABonusDayThatDoublesPayoutsForThatDayOnly()
	{
		var schedule = game.GameData.Schedule;
		game.Tutorials.SetHasSeenTutorial(Tutorial.ClaimDialog);
		// Last launch yesterday with a six-day streak: becoming the current game extends it to 7,
		// a bonus day on which double payouts can be turned on.
		schedule.LastLaunch = GameTime.Now.Date.AddDays(-1);
		schedule.ConsecutiveDays = 6;
		game.Schedule.BecomeCurrentGame();
		Assert.Equal(7, schedule.ConsecutiveDays);
		Assert.True(game.Schedule.IsBonusDay());
		Assert.False(game.Schedule.PayoutsDoubledToday());
		game.Schedule.ActivateDoublePayouts();
		Assert.True(game.Schedule.PayoutsDoubledToday());
		// Each stage resigns the current game so that the next BecomeCurrentGame counts the streak
		// again from LastLaunch.
		game.Schedule.ResignCurrentGame();

		schedule.LastLaunch = GameTime.Now.Date.AddDays(-1);
		// Next day: 8 days is not a bonus day, so with the double-payout date set to yesterday,
		// activating leaves today undoubled.
		schedule.DoublePayoutDate = GameTime.Now.Date.AddDays(-1);
		game.Schedule.BecomeCurrentGame();
		Assert.Equal(8, schedule.ConsecutiveDays);
		Assert.False(game.Schedule.IsBonusDay());
		game.Schedule.ActivateDoublePayouts();
		Assert.False(game.Schedule.PayoutsDoubledToday());
		game.Schedule.ResignCurrentGame();

		// A three-day gap breaks the streak, which restarts at 1.
		schedule.LastLaunch = GameTime.Now.Date.AddDays(-3);
		game.Schedule.BecomeCurrentGame();
		Assert.Equal(1, schedule.ConsecutiveDays);
		game.Schedule.ResignCurrentGame();
	}

	[Fact]
	public void LoggingInWithTheWaitDialogWhenTheServerCannotBeReachedAlertsAndCallsBack()
	{
		bool called = false;
		Unreachable(() => {
			game.TeamPlay.LoginWithWaitDialog(() => called = true);
			// Done runs inside Unreachable, so the whole login, callback included, happens while
			// the server cannot be reached.
			Done(() => called);
		});
		// Afterwards the loading text is no longer queued but the connection alert is, and the
		// player's registration state stays Unknown.
		Assert.DoesNotContain("Loading Tournaments...", QueuedMessages());
		Assert.Contains("Please check your internet connection and try again.", QueuedMessages());
		Assert.Equal(LocalPlayerRegistrationState.Unknown, game.TeamPlay.Session.LocalPlayer.RegistrationState);
	}

	[Fact]
	public void AnAnswerThatIsNotGzippedCallsBackWithABadResponse()
	{
		// The test server answers with plain text bytes that are not gzipped, so login must fail
		// with BadResponse rather than a network error.
		var session = new TeamPlaySession("aldedex", new Rebar.Sauron.Util.TestServer(new Rebar.Sauron.Util.TestResponse(System.Text.Encoding.UTF8.GetBytes("Bad Gateway"), null, null)));
		Response<LocalPlayer> answered = null;
		session.Login("key", 0, new TournamentNotificationKey(), (response, player) => answered = response);
		Done(() => answered != null);
		Assert.Equal(ErrorType.BadResponse, answered.Error.Type);
	}

	[Fact]
	public void LoggingInDropsASavedTournamentTheServerDoesNotKnow()
	{
		Register();
		var lake = TackleBox.Instance.Lakes.First();
		long current = Tournaments(lake, false).Single().TournamentID;
		// Built from the schedule ID as an ID the server has no tournament for; the save records
		// both it and the current one as paid for.
		long unknown = lake.TournamentScheduleID * 100000 + 1;
		game.GameData.TeamPlay.PayEntryFee(current);
		game.GameData.TeamPlay.PayEntryFee(unknown);

		bool loggedIn = false;
		new TeamPlay(game).Login(error => loggedIn = error == null);
		// Done waits for both the login and the unknown ID leaving the save, while the known
		// tournament must stay joined.
		Done(() => loggedIn && !game.GameData.TeamPlay.IsInTournament(unknown));
		Assert.True(game.GameData.TeamPlay.IsInTournament(current));
	}

	[Fact]
	public void AScoreThatCannotReachTheServerIsNotCounted_ItsProfileGoesWithTheNextScore()
	{
		var player = Register();
		var lake = TackleBox.Instance.Lakes.ElementAt(1);
		var tournament = Joined(lake);
		game.GameData.TeamPlay.StartTournamentGame(tournament.TournamentID);
		var outing = new TournamentGame(game, lake, lake.GetLocations()[0], GameTime.Now, tournament);
		outing.TournamentScoreAvailable(12);
		// The level is raised after the score is ready; the failed send must not count as a
		// submission, and the later send carries the updated profile.
		game.GameData.Player.Raputation = RaputationCalculator.TotalRaputationForLevel(6);

		Response<Tournament> failed = null;
		Unreachable(() => {
			outing.SubmitScore((response, t) => failed = response);
			Done(() => failed != null);
		});
		Assert.Equal(ErrorType.NetworkError, failed.Error.Type);
		Assert.Equal(0, game.GameData.TeamPlay.GetScoreSubmissions(tournament.TournamentID));

		Response<Tournament> submitted = null;
		outing.SubmitScore((response, t) => submitted = response);
		Done(() => submitted != null);
		Assert.Null(submitted.Error);
		Assert.Equal(1, game.GameData.TeamPlay.GetScoreSubmissions(tournament.TournamentID));
		// The fetched profile shows level 6, so the retried submission carried the profile as it
		// stood after the raise.
		Assert.Equal(6, Fetched(player.PlayerID).GetLevel());
	}
}
