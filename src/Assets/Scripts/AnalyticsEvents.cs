/*
 * Builds analytics events for tournament entry, fishing sessions, fish catches, challenge outcomes
 * and level-ups. Each event is an EventParameters with an event name, an Action, a Label, an
 * optional Amount and a keyed parameter dictionary, and is handed to AnalyticsManager.LogEvent.
 * Session events share the location, game-type and tournament-ID fields built by the private
 * helpers. Pause and end both log the same stop event, and start and resume both log the same
 * start event. All challenge events go through one shared builder, which adds currency awards only
 * on success.
 */
using System;
using System.Collections.Generic;
using Rebar;
using Rebar.Analytics;
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;
using UnityEngine.SocialPlatforms;

using Rebar.Sauron.TeamPlay;

public static class AnalyticsEvents
{
	/// <summary>
	/// Yields 0 for any game that is not a TournamentGame, so solo and other games still send a
	/// tournamentID field.
	/// </summary>
	private static long TournamentID(Game game)
	{
		var tournamentGame = game as TournamentGame;
		return tournamentGame == null ? 0 : tournamentGame.Tournament.TournamentID;
	}
	
	private static string GameType(Game game)
	{
		// Matches by runtime type, so subclasses count too: a SoloGame subclass gives "Solo", and
		// a game that is neither kind gives "Other".
		return game is SoloGame ? "Solo" : game is TournamentGame ? "Tournament" : "Other";
	}

	public static void TournamentEntered(SaveGame saveGame, Rebar.Sauron.TeamPlay.Tournament tournament)
	{
		// The entry count is read once and sent twice, as the event Amount and as the entries
		// parameter.
		int entries = saveGame.GameData.TeamPlay.GetNumberOfEntriesInTournament(tournament.TournamentID);
		var eventParameters = new EventParameters(AnalyticsTarget.All, "Tournament Started") {
			Action = tournament.TournamentID.ToString(),
			Label = RebarAnalyticsEvents.ProductionOrTest(),
			Amount = entries,
		};
		eventParameters.Parameters.Add("tournamentID", tournament.TournamentID);
		eventParameters.Parameters.Add("level", saveGame.GameData.Player.Level);
		eventParameters.Parameters.Add("entries", entries);
		AnalyticsManager.LogEvent(eventParameters);
	}

	private static void FishingStarted(Game game)
	{
		var location = game.Location.ID;
		var gameType = GameType(game);
		
		var eventParameters = new EventParameters(AnalyticsTarget.All, "Fishing Started") {
			Action = location,
			Label = gameType,
		};
		eventParameters.Parameters.Add("location", location);
		eventParameters.Parameters.Add("type", gameType);
		eventParameters.Parameters.Add("tournamentID", TournamentID(game));
		AnalyticsManager.LogEvent(eventParameters);
	}
	
	/// <summary>
	/// Logs under "Fishing Stopped" with the same three fields as FishingStarted.
	/// </summary>
	private static void FishingEnded(Game game, bool gameOver)
	{
		var location = game.Location.ID;
		var gameType = GameType(game);
		
		var eventParameters = new EventParameters(AnalyticsTarget.All, "Fishing Stopped") {
			Action = location,
			Label = gameType,
		};
		eventParameters.Parameters.Add("location", location);
		eventParameters.Parameters.Add("type", gameType);
		eventParameters.Parameters.Add("tournamentID", TournamentID(game));
		AnalyticsManager.LogEvent(eventParameters);
	}
	
	public static void StartGame(Game game)
	{
		FishingStarted(game);
	}
	
	public static void EndGame(Game game)
	{
		FishingEnded(game, true);
	}
	
	/// <summary>
	/// A pause is reported as a stop and a resume as a fresh start, so one paused session shows up
	/// as two start/stop spans.
	/// </summary>
	public static void PauseGame(Game game)
	{
		FishingEnded(game, false);
	}
	
	public static void ResumeGame(Game game)
	{
		FishingStarted(game);
	}

	public static void CaughtFish(Game game, FishEntry fish)
	{
		var location = game.Location.ID;
		var gameType = GameType(game);

		var eventParameters = new EventParameters(AnalyticsTarget.All, "Fish Caught") {
			Action = location,
			Label = fish.ToString(),
			Amount = 1,
		};
		eventParameters.Parameters.Add("location", location);
		eventParameters.Parameters.Add("type", gameType);
		eventParameters.Parameters.Add("tournamentID", TournamentID(game));
		eventParameters.Parameters.Add("fishType", fish.ReferenceFish.NumericID);
		// The reference fish's Weight indexer is looked up with the caught entry itself, giving
		// this catch's weight.
		eventParameters.Parameters.Add("fishWeight", fish.ReferenceFish.Weight[fish]);
		// Gear is read from the player at log time, taking FinalLure for the lure and the selected
		// rod, reel and line.
		eventParameters.Parameters.Add("lure", game.Player.FinalLure.NumericID);
		eventParameters.Parameters.Add("rod", game.Player.SelectedRod.NumericID);
		eventParameters.Parameters.Add("reel", game.Player.SelectedReel.NumericID);
		eventParameters.Parameters.Add("line", game.Player.SelectedLine.NumericID);
		AnalyticsManager.LogEvent(eventParameters);
	}

	private static void LogChallengeInteraction(string interactionType, Challenge challenge, bool includeCurrency)
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters["challenge"] = challenge.NumericID;
		if (includeCurrency) {
			var basic = challenge.Awards.GetBasicCurrency();
			var premium = challenge.Awards.GetPremiumCurrency();
			// A missing currency award is sent as 0, and present amounts are cast to int.
			parameters["basicAward"] = basic == null ? 0 : (int)basic.Amount;
			parameters["premiumAward"] = premium == null ? 0 : (int)premium.Amount;
		}
		
		// The event name is built from the interaction, e.g. "Challenge Succeeded". The prepared
		// dictionary is assigned as Parameters rather than added to it.
		var eventParameters = new EventParameters(AnalyticsTarget.All, "Challenge " + interactionType) {
			Action = challenge.ID,
			Label = RebarAnalyticsEvents.ProductionOrTest(),
			Parameters = parameters,
		};
		AnalyticsManager.LogEvent(eventParameters);
	}

	public static void ChallengeStarted(Challenge challenge)
	{
		LogChallengeInteraction("Started", challenge, false);
	}

	/// <summary>
	/// Only success passes includeCurrency, so only this event carries basicAward and premiumAward.
	/// </summary>
	public static void ChallengeSucceeded(Challenge challenge)
	{
		LogChallengeInteraction("Succeeded", challenge, true);
	}

	public static void ChallengeFailed(Challenge challenge)
	{
		LogChallengeInteraction("Failed", challenge, false);
	}

	public static void ChallengeSkipped(Challenge challenge)
	{
		LogChallengeInteraction("Skipped", challenge, false);
	}

	public static void LevelUp(int newLevel)
	{
		// Two events are logged per level-up: a single-parameter one built by ToFacebook, then a
		// "Level Increased" event for the UnityGoogle target.
		AnalyticsManager.LogEvent(EventParameters.ToFacebook("fb_mobile_level_achieved", "fb_level", newLevel));

		var eventParameters = new EventParameters(AnalyticsTarget.UnityGoogle, "Level Increased") {
			Action = "Level Increased",
			Label = RebarAnalyticsEvents.ProductionOrTest(),
			Amount = 1,
		};
		eventParameters.Parameters.Add("level", newLevel);
		AnalyticsManager.LogEvent(eventParameters);
	}
	
}
