/*
 * Exposes a team-play tournament's server dictionaries as typed game settings: title, level
 * limits, fee, weather, water, prizes and completion. The entry fee, completion evaluator and
 * winnings are cached on first read; WillUpdate clears the fee and completion caches so they are
 * read again from the next data. CurrentPlayerPrize fills an evaluator context through
 * AddToContext and tests each prize condition against it. DisplayState maps a time to a UI phase
 * using the start, end and buffered end dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar;
using Rebar.Saving;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using UnityEngine;
using Facebook.Unity;

public class AldedexTournament : Tournament {
	public AldedexTournament(TeamPlaySession session, long tournamentID) : base(session, tournamentID) {
	}

	private Dictionary<string, object> TournamentInfo {
		get {
			return TournamentData.GetChildDictionary("tournamentInfo");
		}
	}
	
	private Dictionary<string, object> LocationInfo {
		get {
			return TournamentData.GetChildDictionary("locationInfo");
		}
	}
	
	/// <summary>
	/// -1 marks the fee as not yet read; any fee below zero is therefore read again on every
	/// access.
	/// </summary>
	SecureValue EntryFeeValue = (SecureValue)(-1);
	EvaluatedTournament completionAction;
	
	public override void WillUpdate() {
		EntryFeeValue = (SecureValue)(-1);
		completionAction = null;
	}
		
	public string Title {
		get {
			return TournamentInfo.Get("title", "Fish Extravaganza!");
		}
	}
	
	public string Condition {
		get {
			return TournamentInfo.Get("condition", "Highest Fish Count");
		}
	}
	
	public int MinimumLevel {
		get {
			return TournamentInfo.GetValueType<int>("minLevel", 0);
		}
	}
	
	public int MaximumLevel {
		get {
			return TournamentInfo.GetValueType<int>("maxLevel", -1);
		}
	}
	
	public int DisplayCount {
		get {
			return TournamentInfo.GetValueType<int>("displayCount", 0);
		}
	}
	
	public int EntryFee {
		get {
			if ((int)EntryFeeValue < 0) {
				// A tournament without a "fee" entry costs 100.
				EntryFeeValue = (SecureValue)TournamentInfo.GetValueType<int>("fee", 100);
			}
			return (int)EntryFeeValue;
		}
	}
	
	public CurrencyType EntryFeeCurrency {
		get {
			return TournamentInfo.GetValueType<bool>("premium", false) ? CurrencyType.Premium : CurrencyType.Basic;
		}
	}
	
	public bool EntryFeeIsVideo {
		get {
			return TournamentInfo.GetValueType<bool>("entryVideo", false);
		}
	}
	
	public bool Retryable {
		get {
			return TournamentInfo.GetValueType<bool>("retryable", true);
		}
	}

	public TimeSpan OutingDuration {
		get {
			return TimeSpan.FromSeconds(TournamentInfo.GetValueType<float>("outingDuration", GameplayConfigurationConstants.Instance.DefaultTournamentOutingLength));
		}
	}
	
	public WeatherType Weather {
		get {
			// A missing or unrecognised weather string makes Enum.Parse throw, which is caught and
			// falls back to Sunny; matching ignores case.
			var weatherString = LocationInfo.Get("weather", (string)null);
			WeatherType weather = WeatherType.Sunny;
			try {
				weather = (WeatherType)Enum.Parse(typeof(WeatherType), weatherString, true);
			} catch (Exception) {
				Debug.Log("Invalid weather type " + weatherString);
				weather = WeatherType.Sunny;
			}
			return weather;
		}
	}
		
	public WaterConditionType WaterCondition {
		get {
			var waterString = LocationInfo.Get("waterCondition", (string)null);
			// Without a stored condition, or with an unparsable one, the water is derived from the
			// weather.
			if (waterString == null) {
				return Weather.WaterCondition(0);
			}
			WaterConditionType condition;
			try {
				condition = (WaterConditionType)Enum.Parse(typeof(WaterConditionType), waterString, true);
			} catch (Exception) {
				Debug.Log("Invalid water condition type " + waterString);
				condition = Weather.WaterCondition(0);
			}
			return condition;
		}
	}
	
	public EvaluatedTournament Completion {
		get {
			if (completionAction == null) {
				completionAction = new EvaluatedTournament(TournamentData.GetChildDictionary("completion"));
			}
			return completionAction;
		}
	}
	
	/// <summary>
	/// Prize groups are tested in their stored order and the first whose condition evaluates
	/// non-zero wins, so more specific groups must come first; null means no group matched.
	/// </summary>
	public TeamPlayPrizeGroup CurrentPlayerPrize() {
		var context = new EvaluatorVariables();
		this.AddToContext(context);
		var prizes = Winnings;
		foreach (var prize in prizes) {
			if (prize.Condition.GetValue(context).IsNonZero()) {
				return prize;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Place, player count and percentile are set only when the player has a score.
	/// </summary>
	public void AddToContext(EvaluatorVariables context) {
		var playerScore = PlayerScore;
		context.SetVariable("tournamentID", TournamentID);
		context.SetVariable("tournamentScheduleID", TournamentSchedule.TournamentScheduleID);
		context.SetVariable("Lake." + Lake.ID, 1);
		if (playerScore != null) {
			context.SetVariable("tournamentPlace", playerScore.OverallRank);
			context.SetVariable("tournamentPlayers", RegisteredPlayers);
			// Rank 5 of 20 players gives 0.25; the double division gives Infinity instead of
			// throwing when no players are registered.
			context.SetVariable("tournamentPercentile", (double)playerScore.OverallRank/ RegisteredPlayers);
		}
	}

	/// <summary>
	/// The lake is the first whose schedule ID matches this tournament's, or null.
	/// </summary>
	public Lake Lake {
		get {
			var scheduleID = TournamentSchedule.TournamentScheduleID;
			return TackleBox.Instance.Lakes.FirstOrDefault((l) => l.TournamentScheduleID == scheduleID);
		}
	}

	public static readonly System.TimeSpan TournamentBufferTime = System.TimeSpan.FromMinutes(10);

	public System.DateTime BufferedEndDate { get { return EndDate - TournamentBufferTime; } }
	
	public enum UIState {
		NotStarted,
		Active,
		ProcessingResults,
		Expired,
	}
	
	/// <summary>
	/// The order of checks matters: past EndDate is Expired before anything else, and the last ten
	/// minutes before EndDate, EndDate itself included, are ProcessingResults; with EndDate at
	/// 20:00, 19:55 gives ProcessingResults.
	/// </summary>
	public UIState DisplayState(System.DateTime time) {
		if (time > EndDate) {
			return UIState.Expired;
		}
		
		if (time < StartDate) {
			return UIState.NotStarted;
		}
		
		if (time > BufferedEndDate) {
			return UIState.ProcessingResults;
		}

		return UIState.Active;
	}
	
	
	TeamPlayPrizeGroup[] winnings;
	public TeamPlayPrizeGroup[] Winnings {
		get {
			return GetPrizes("winnings", ref winnings);
		}
	}
	
	/// <summary>
	/// The field passed by reference is filled on first use and reused afterwards.
	/// </summary>
	TeamPlayPrizeGroup[] GetPrizes(string dictionaryName, ref TeamPlayPrizeGroup[] loadedPrizes) {
		if (loadedPrizes == null) {
			loadedPrizes = LoadPrizes(TournamentData.GetList(dictionaryName));
		}
		return loadedPrizes;
	}

	/// <summary>
	/// A missing list gives an empty array and entries that are not dictionaries are dropped.
	/// </summary>
	TeamPlayPrizeGroup[] LoadPrizes(List<object> prizeList) {
		if (prizeList == null) {
			return new TeamPlayPrizeGroup[0];
		}
		
		var result = new List<TeamPlayPrizeGroup>();
		foreach (var prize in prizeList) {
			if (prize is Dictionary<string, object>) {
				result.Add(new TeamPlayPrizeGroup((Dictionary<string, object>)prize));
			}
		}
		return result.ToArray();
	}

	public void ShareOnFBFeed(FacebookDelegate<IAppRequestResult> callback = null) {
		var message = "Check out this new fishing tournament: " + Title + "!";
		var challengeMessage = "Can you win this tournament?";
		var title = "Aldedex Daily Catch";

		// Sent as a Facebook app request, with 40 in the maximum-recipients position.
		FB.AppRequest(message, null, null, null, 40, challengeMessage, title, callback);
	}

	/// <summary>
	/// Sets dates and capacity directly, without any server tournament data.
	/// </summary>
	public static AldedexTournament CreateTournamentForUnitTests(TeamPlaySession session, long tournamentId, DateTime startTime, DateTime endTime, int maxPlayers) {
		var tourney = new AldedexTournament(session, tournamentId);

		tourney.StartDate = startTime;
		tourney.EndDate = endTime;
		tourney.MaxPlayers = maxPlayers;

		return tourney;
	}
}
