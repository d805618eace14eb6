/*
 * Holds one fishing outing and keeps its records: casts, catches, inventory use and save data.
 * StartFishing records a cast, spends line and posts a began notification, and EndFishing posts
 * the matching end. CaughtFish adds the fish to the bucket and runs the tackle box's after-catch
 * actions. Those actions read an evaluator context built from the save game, the bucket and this
 * game's own variables. The constructor subscribes to leaderboard high-score notifications;
 * EndOuting records the outing's results and removes that subscription.
 */
using Rebar.Saving;
using Rebar.Util;
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class Game
{
	private const int GreatCatchRankLimit = 10;

	public DateTime ReferenceTime;

	public const string FishingBeganNotification = "GameFishingBegan";

	public const string FishingEndedNotification = "GameFishingEnded";

	public const string CastResultKey = "cast";

	public const string EndReasonKey = "reason";

	public const string FishCaughtNotification = "GameFishCaught";

	public const string FishKey = "fish";

	public HashSet<string> ActiveLines = new HashSet<string>();

	public Player Player
	{
		get;
		private set;
	}

	public SaveGame SaveGame
	{
		get;
		private set;
	}

	public FishBucket FishBucket
	{
		get;
		private set;
	}

	public float TimeElapsed
	{
		get;
		set;
	}

	public float CastTime
	{
		get;
		private set;
	}

	public float CastTimeElapsed
	{
		get
		{
			// Before any cast CastTime is 0, so this equals Time.time.
			return Time.time - this.CastTime;
		}
	}

	public CastResult LastCastResult
	{
		get;
		set;
	}

	public bool LastFishWasGreatCatch
	{
		get;
		set;
	}

	public Lake Lake
	{
		get;
		private set;
	}

	public LakeLocation Location
	{
		get;
		protected set;
	}

	public string PopulationModifier
	{
		get;
		private set;
	}

	public WeatherType Weather
	{
		get;
		set;
	}

	public WaterConditionType WaterCondition
	{
		get;
		set;
	}

	public abstract bool TimedGame
	{
		get;
	}

	public abstract float TimeRemaining
	{
		get;
	}

	public abstract bool ShouldShowLoadout
	{
		get;
	}

	public Game(SaveGame saveGame, Lake lake, LakeLocation location, DateTime referenceTime, WeatherType weather, WaterConditionType waterCondition)
	{
		this.SaveGame = saveGame;
		this.Player = new Player(saveGame);
		this.FishBucket = new FishBucket();
		this.Lake = lake;
		this.Location = location;
		this.PopulationModifier = "normal";
		this.ReferenceTime = referenceTime;
		this.Weather = weather;
		this.WaterCondition = waterCondition;
		Rebar.Util.NotificationCenter.DefaultCenter.AddObserver(new Rebar.Util.NotificationCenter.NotificationHandler(this.HighScorePosted), "EvaluatedLeaderboardHighScorePosted", null, false);
	}

	public void StartFishing(CastResult castResult)
	{
		this.LastCastResult = castResult;
		if (castResult.Hotspot == HotspotType.Secret)
		{
			this.SaveGame.Lakes.DiscoverSecretHotspot(this);
		}
		this.CastTime = Time.time;
		// HashSet.Add returns true only the first time an ID goes in, so one unit of a line is
		// spent on its first cast, not on every cast. SubtractInventory removes the ID once that
		// line runs out, so the next cast spends again.
		if (this.ActiveLines.Add(this.Player.SelectedLine.ID))
		{
			this.SaveGame.Inventory.Spend(this.Player.SelectedLine.ID, 1);
		}
		Rebar.Util.NotificationCenter.DefaultCenter.PostNotification(Game.FishingBeganNotification, this, new Dictionary<string, object>
		{
			{
				Game.CastResultKey,
				castResult
			}
		});
	}

	public virtual void EndFishing(GameFishingEndReason reason)
	{
		Rebar.Util.NotificationCenter.DefaultCenter.PostNotification(Game.FishingEndedNotification, this, new Dictionary<string, object>
		{
			{
				Game.CastResultKey,
				this.LastCastResult
			},
			{
				Game.EndReasonKey,
				reason
			}
		});
	}

	public virtual void EndOuting()
	{
		this.SaveGame.Schedule.GameComplete(this);
		this.SaveGame.GameData.Fish.UpdateRecentCatches(this.FishBucket);
		this.SaveGame.GameData.Fish.ThrowBackSmallFish(GameplayConfigurationConstants.Instance.DailyCatchFishCount);
		// The context is built after the catches above are recorded, so after-outing actions see
		// the updated fish data.
		this.EvaluateActions(TackleBox.Instance.AfterOutingActions, this.GenerateContext());

		Rebar.Util.NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	public virtual void CaughtFish(FishEntry fish)
	{
		// Starts false for every catch; HighScorePosted sets it to true if a qualifying rank
		// arrives.
		this.LastFishWasGreatCatch = false;
		this.FishBucket.AddFish(fish);
		AnalyticsEvents.CaughtFish(this, fish);
		this.EvaluateActions(TackleBox.Instance.AfterCatchActions, this.GenerateContext());

		Rebar.Util.NotificationCenter.DefaultCenter.PostNotification(Game.FishCaughtNotification, this, new Dictionary<string, object>
		{
			{
				Game.FishKey,
				fish
			}
		});
	}

	public void UpdateRecord(FishEntry fish)
	{
		this.SaveGame.GameData.Fish.CaughtFish(this, fish);
		AldedexSaveManager.Instance.SaveData(false, false, false, null);
	}

	protected Rebar.Util.EvaluatorVariables GenerateContext()
	{
		// Each evaluation gets a new variable set; the game's own values are added last.
		Rebar.Util.EvaluatorVariables evaluatorVariables = new Rebar.Util.EvaluatorVariables();
		this.SaveGame.AddToContext(evaluatorVariables);
		this.FishBucket.AddToContext(evaluatorVariables);
		this.AddToContext(evaluatorVariables);
		return evaluatorVariables;
	}

	private void EvaluateActions(EvaluatedActionDatabase actions, Rebar.Util.EvaluatorVariables context)
	{
		foreach (EvaluatedAction action in actions)
		{
			action.EvaluateAction(this.SaveGame, context);
		}
	}

	protected virtual void AddToContext(Rebar.Util.EvaluatorVariables context)
	{
		context.SetContextValue("Game", this);
		context.SetVariable("CatchDuration", (double)this.CastTimeElapsed);
		context.SetVariable("Outing.Elapsed", (double)this.TimeElapsed);
		// Each choice becomes a flag variable named by prefix and value, such as Lake.<ID> = 1.0;
		// Weather and WaterCondition use the enum value's name.
		context.SetVariable("Weather." + this.Weather, 1.0);
		context.SetVariable("WaterCondition." + this.WaterCondition, 1.0);
		context.SetVariable("Lake." + this.Lake.ID, 1.0);
		context.SetVariable("Location." + this.Location.ID, 1.0);
		context.SetVariable("Lure." + this.Player.FinalLure.ID, 1.0);
		context.SetVariable("Rod." + this.Player.SelectedRod.ID, 1.0);
		context.SetVariable("Reel." + this.Player.SelectedReel.ID, 1.0);
		context.SetVariable("Line." + this.Player.SelectedLine.ID, 1.0);
		// Before the first cast this variable is not set.
		if (this.LastCastResult != null)
		{
			context.SetVariable("Cast.Accuracy", (double)this.LastCastResult.Accuracy);
		}
	}

	public static Game GameFromContext(Rebar.Util.EvaluatorVariables context)
	{
		// Returns the Game that AddToContext stored under "Game", or null when the context holds
		// none.
		return context.GetContextValue<Game>("Game", null);
	}

	private void SubtractInventory()
	{
		// An escaped fish or a cut line costs one lure and 5 units of line; saving happens after
		// both changes.
		this.SaveGame.Inventory.Spend(this.Player.SelectedLure.ID, 1);
		this.SaveGame.Inventory.Subtract(this.Player.SelectedLine.ID, 5);
		// At zero or below, the line leaves ActiveLines so that StartFishing spends it again.
		if (this.SaveGame.Inventory[this.Player.SelectedLine.ID] <= 0)
		{
			this.ActiveLines.Remove(this.Player.SelectedLine.ID);
		}
		AldedexSaveManager.Instance.SaveData(false, false, false, null);
	}

	public void UpdateInventoryForEscapedFish(FishEntry fish)
	{
		this.SubtractInventory();
	}

	public void UpdateInventoryForCutLine()
	{
		this.SubtractInventory();
	}

	public void UpdateInventoryForLureFound(Lure lureWon)
	{
		// A null lure means nothing was found, and the inventory is left alone.
		if (lureWon != null)
		{
			this.SaveGame.Inventory.AwardInGame(lureWon.ID, 1);
		}
	}

	public virtual void FishHooked()
	{
	}

	public virtual void Recast()
	{
	}

	protected void HighScorePosted(Rebar.Util.Notification notification)
	{
		// A missing rank reads as 0, which is below 1, so no award is given.
		int rank = notification.UserInfo.Get("rank", 0);
		// Ranks 1 to 10 count as a great catch; rank 11 or 0 does not.
		if (rank >= 1 && rank <= GreatCatchRankLimit)
		{
			AwardIDAdditions.GetAwardData(AwardID.GreatCatch, this.SaveGame).ApplyAwards(this.SaveGame, "highScore");
			this.LastFishWasGreatCatch = true;
		}
	}

	public virtual bool CanFail
	{
		get
		{
			return true;
		}
	}

	public virtual bool CanPause
	{
		get
		{
			return true;
		}
	}

	public virtual float AdjustAttraction(float baseAttraction, LureBehavior lure, FishSwimBehavior fish)
	{
		// The base rule leaves attraction unchanged.
		return baseAttraction;
	}
}
