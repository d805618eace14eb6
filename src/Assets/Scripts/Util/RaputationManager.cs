/*
 * Changes a save game's raputation and reacts to the level derived from it. Every change goes
 * through SetRaputation, which posts a raputation notification. On a level change it applies
 * level-up awards, posts a level notification, and logs analytics for increases.
 */
using System.Collections.Generic;

using UnityEngine;

using Rebar;
using Rebar.Saving;
using Rebar.Util;

public class RaputationManager {

	public const string RaputationChangedNotification = "raputationChanged";
	public const string LevelChangedNotification = "levelChanged";

	public const string OldKey = "old";
	public const string NewKey = "new";

	public RaputationManager(SaveGame saveGame) {
		this.SaveGame = saveGame;
	}


	public void AwardRaputation(int amount) {
		// Zero or negative amounts are ignored.
		if(amount > 0)
			SetRaputation((int)this.SaveGame.GameData.Player.Raputation + amount);
	}

	public void SetLevel(int newLevel) {
		if(this.SaveGame.GameData.Player.Level != newLevel) {
			// Sets raputation to the exact total at which the new level starts.
			SetRaputation(RaputationCalculator.TotalRaputationForLevel(newLevel));
		}
	}

	public void SetRaputation(int newAmount) {
		int oldAmount = (int)this.SaveGame.GameData.Player.Raputation;
		if(oldAmount != newAmount) {
			// The level is read before and after the write because Player.Level is recomputed from
			// raputation.
			var oldLevel = this.SaveGame.GameData.Player.Level;
			this.SaveGame.GameData.Player.Raputation = (SecureValue)newAmount;
			var newLevel = this.SaveGame.GameData.Player.Level;

			NotificationCenter.DefaultCenter.PostNotification(
				RaputationChangedNotification,
				this,
				new Dictionary<string, object> {
					{ OldKey, oldAmount },
					{ NewKey, newAmount }
				}
			);

			if(newLevel != oldLevel) {
				// Awards are applied before the level notification, so listeners see the updated
				// save.
				ApplyAwardsForLevelUp();
				
				NotificationCenter.DefaultCenter.PostNotification(
					LevelChangedNotification,
					this, 
					new Dictionary<string, object> {
						{ OldKey, oldLevel },
						{ NewKey, newLevel }
					}
				);

				if(newLevel > oldLevel) {
					AnalyticsEvents.LevelUp (newLevel);
				}
			}
		}
	}

	public AwardData GetAwardForLevelingUp(int oldLevel, int newLevel) {
		AwardData award = new AwardData();
		EvaluatorVariables evaluatorVariables = new EvaluatorVariables();
		SaveGame.AddToContext(evaluatorVariables);
		// Levels are evaluated one at a time into a single award. For example, going from 3 to 5
		// evaluates levels 4 and 5.
		for(int i = oldLevel + 1; i <= newLevel; ++i) {
			evaluatorVariables["Player.Level"] = i;
			AwardIDAdditions.GetAwardData(AwardID.LevelUp, evaluatorVariables, ref award);
		}
		return award;
	}

	private void ApplyAwardsForLevelUp() {
		int lastLevelUpAwarded = (int)this.SaveGame.GameData.Player.LastLevelUpAwarded;
		int newLevel = this.SaveGame.GameData.Player.Level;

		// LastLevelUpAwarded stops a level that was lost and regained from paying out twice.
		if(newLevel > lastLevelUpAwarded){
			this.SaveGame.GameData.Player.LastLevelUpAwarded = (SecureValue)newLevel;
			AwardData award = GetAwardForLevelingUp(lastLevelUpAwarded, newLevel);
			award.ApplyAwards(this.SaveGame, "levelUp");
		}

		// Locations are unlocked on every level change, including decreases.
		this.SaveGame.Lakes.UnlockLocations(newLevel);
	}

	private SaveGame SaveGame;
}
