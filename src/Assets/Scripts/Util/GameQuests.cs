/*
 * Connects the static QuestsManager quest events to the game's NotificationCenter and applies
 * quest awards to the bound SaveGame. BecomeCurrentGame subscribes the handlers and
 * ResignCurrentGame removes them, so each instance only reacts while its game is current. On
 * completion the award JSON is parsed, the shown title and description may be overridden, and a
 * notification carries the award and quest under AwardKey and QuestKey. On claim the parsed award
 * is applied to the game.
 */
using System.Collections.Generic;

using Rebar;
using Rebar.Util;
using Rebar.Saving;

public class GameQuests {

	#region Notification Parameter Keys

	public const string QuestCompletedNotification = "GameQuestsCompleted";
	public const string QuestAcceptedNotification = "GameQuestsAccepted";

	public const string QuestKey  = "quest";
	public const string AwardKey  = "award";

	#endregion

	public GameQuests (SaveGame game) {
		this.Game = game;
	}

	/// <summary>
	/// Pair each call with ResignCurrentGame; subscribing twice without resigning attaches every
	/// handler twice, so each event would be handled twice.
	/// </summary>
	public void BecomeCurrentGame () {
		QuestsManager.QuestAccepted  += this.QuestAccepted;
		QuestsManager.QuestCompleted += this.QuestCompleted;
		QuestsManager.QuestClaimed 	 += this.QuestClaimed;
	}

	public void ResignCurrentGame () {

		// Same as the initialization, we are releasing them when the current gameplay has ended,
		// otherwise, we will receive events that ended up screwing with other players' gameplay.
		QuestsManager.QuestAccepted  -= this.QuestAccepted;
		QuestsManager.QuestCompleted -= this.QuestCompleted;
		QuestsManager.QuestClaimed 	 -= this.QuestClaimed;
	}

	/// <summary>
	/// Nothing is posted when AwardData does not parse to an object. Optional "title" and
	/// "description" keys replace the quest's own text one by one, e.g. JSON with only "title"
	/// keeps e.Description.
	/// </summary>
	void QuestCompleted(object sender, QuestEventArgs e) {
		var awardData 	  = JSONObject.Parse(e.AwardData);
		if(awardData != null) {
			var awardActual   = ParseAward(awardData, e);
			var newDisplayArgs     = e;

			// The title and the description can be customized
			var hasCustomTitle 		= awardData.ContainsKey("title");
			var hasCustomDescription   = awardData.ContainsKey("description");
			if(hasCustomTitle || hasCustomDescription) {
				newDisplayArgs = new QuestEventArgs(
					hasCustomTitle ? awardData.GetString("title") : e.Name,
					hasCustomDescription ? awardData.GetString("description") : e.Description,
					e.AwardData
				);
			}

			var parameters    = new Dictionary<string, object>();
			parameters.Add(AwardKey, awardActual);
			parameters.Add(QuestKey, newDisplayArgs);

			NotificationCenter.DefaultCenter.PostNotification(GameQuests.QuestCompletedNotification, this, parameters);
		}
	}

	void QuestAccepted(object sender, QuestEventArgs e) {
		var parameters    = new Dictionary<string, object>();
		parameters.Add(QuestKey, e);

		NotificationCenter.DefaultCenter.PostNotification(GameQuests.QuestAcceptedNotification, this, parameters);
	}

	void QuestClaimed(object sender, QuestEventArgs e) {
		var awardData = JSONObject.Parse(e.AwardData);
		if(awardData != null) {
			var award = ParseAward(awardData, e);
			award.ApplyAwards(Game, QuestKey);
		}
	}

	/// <summary>
	/// Reads the award from the "awd" key and falls back to a default AwardData when that key is
	/// missing or not an object.
	/// </summary>
	private AwardData ParseAward(JSONObject awardJson, QuestEventArgs e) {
		if(awardJson.ContainsKey("awd")) {
			var awd = awardJson.GetObject("awd");
			if(awd != null) {
				var award = AwardDataParser.Instance.ConstructFromDictionary(awd.ToDictionary());
				return award;
			}
		}

		return new AwardData();
	}

	/// <summary>
	/// Zero or negative steps and a null or empty id are dropped instead of being forwarded to
	/// QuestsManager.
	/// </summary>
	public void IncrementEvent(string eventId, int steps = 1) {
		if(steps > 0 && !string.IsNullOrEmpty(eventId))
			QuestsManager.IncrementEvent(eventId, steps);	
	}
	
	#region Session

	private const string PremiumCurrencySpentEvent = "YOUR_PREMIUM_CURRENCY_SPENT_EVENT_ID";

	readonly SaveGame Game;

	#endregion
}
