using System;
using UnityEngine;
using Rebar.Config;
using Rebar.Util;

public class ScheduleManager
{
	private SaveGame		SaveGame;
	private ScheduleData	Schedule;

	public ScheduleManager( SaveGame saveGame )
	{
		this.SaveGame	= saveGame;
		this.Schedule	= this.SaveGame.GameData.Schedule;
	}
	
	public void BecomeCurrentGame()
	{
		// Reset our last launch date, and check if our
		// day count needs to be incremented or reset
		
		DateTime	currentTime	= GameTime.Now,
					today		= currentTime.Date,
					lastDay		= Schedule.LastLaunch.AddDays( 1d ).Date;
		
		// If the last day plus one is today, then the
		// day count gets incremented by one
		
		if( lastDay == today )
			Schedule.ConsecutiveDays += 1;
		
		// Otherwise, if it's in the past, then reset
		// the day count to one
		
		else if( lastDay < today )
			Schedule.ConsecutiveDays = 1;
		
		// In either case, update our last launch to today
		
		Schedule.LastLaunch = today;
		
		// Then, add the observers we need to monitor changes
		
		NotificationCenter.DefaultCenter.AddObserver( FishingEnded,
													  "GameFishingEnded",
													  null,
													  false );
		
		NotificationCenter.DefaultCenter.AddObserver( ItemPurchased,
													  "ShopItemPurchased",
													  null,
													  false );

		NotificationCenter.DefaultCenter.AddObserver( JigPatternCompleted,
													  "JigPatternFinishedNotification",
													  null,
													  false );
		
		NotificationCenter.DefaultCenter.AddObserver( TutorialStarted,
													  "TutorialBegan",
													  null,
													  false );
	}
	
	public void ResignCurrentGame()
	{
		NotificationCenter.DefaultCenter.RemoveObserver( this );
	}
	
	public bool IsBonusDay()
	{
		// See if the player has reached day 7
		
		var dayCount = Schedule.ConsecutiveDays;
		
		// If they have, have they seen the claim dialog?
		
        return SaveGame.Tutorials.HasSeenTutorial( Tutorial.ClaimDialog )
				&&
				(dayCount > 6 && (dayCount % 7) == 0);
	}
	
	public bool PayoutsDoubledToday()
	{
		return Schedule.DoublePayoutDate == GameTime.Now.Date;
	}
	
	public void ActivateDoublePayouts()
	{
		// If we're not a bonus day at all, then we can't activate the bonus
		
		if( !IsBonusDay() )
			return;
		
		// Set us as having the promo date
		
		Schedule.DoublePayoutDate = GameTime.Now.Date;
	}
	
	public bool FreeGiftAvailable()
	{
		// Don't allow it before the first dialog has been seen.
		
		if( !SaveGame.Tutorials.HasSeenTutorial( Tutorial.ClaimDialog ) )
			return false;

        double delay = TackleBox.Instance.GetValue("FreeGift.Delay", null, 6d * 60 * 60);
		
		return GameTime.Now > Schedule.LastFreeGiftRedeemed + TimeSpan.FromSeconds( delay );
	}
	
	private void FishingEnded( Notification note )
	{
		var cast = note.UserInfo.Get< CastResult >( "cast", null );
		
		if( cast == null )
			return;
		
		var reason = note.UserInfo.Get( "reason", GameFishingEndReason.None );

		if( reason == GameFishingEndReason.FishCaught )
		{
			// Once a fish is caught, we can start counting from scratch
			
			Schedule.CastsWithoutCompletingJigPattern = 0;
		}
		else
		if( reason == GameFishingEndReason.ReeledIn )
		{
			// It's another reeled-in cast
			
			Schedule.CastsWithoutCompletingJigPattern += 1;
		}
		
		// If we caught the hotspot species, then reset the counter back to -1, because
		// it gets incremented again when the game completes
		
		if( cast.Hotspot != HotspotType.None )
			Schedule.GamesWithoutHotspot = -1;
	}
	
	public void GameComplete( Game game )
	{
		// A complete game means we at least didn't hit the hotspot at the end of the game
		
		Schedule.GamesWithoutHotspot += 1;

		// A tournament resets the solo count, otherwise the solo count is incremented
		if( game is TournamentGame )
			Schedule.ConsecutiveSoloGames = 0;
		else
			Schedule.ConsecutiveSoloGames += 1;
	}
	
	private void ItemPurchased( Notification note )
	{
		var item = note.UserInfo.Get< StoreItemBundle >( "item", null );
		
		if( item == null )
			return;
		
		var invitem = TackleBox.Instance.Inventory.Get( item.PrimaryInventoryItem );
		
		// If it's a lure, save that the user has just newly purchased a lure
		// so we don't remind them for a few levels
		
		if( invitem is Lure )
			Schedule.LastBuyLureReminderLevel = SaveGame.GameData.Player.Level;
		
		// If it's an upgrade, just forget about ever suggesting a new upgrade to
		// ensure we don't annoy the user
		
		else if( (invitem is Rod) || (invitem is Reel) )
			Schedule.LastUpgradeReminderLevel = int.MaxValue;
	}
	
	private void JigPatternCompleted( Notification note )
	{
		Schedule.CastsWithoutCompletingJigPattern = 0;
	}
	
	private void TutorialStarted( Notification note )
	{
		var tutorial = note.UserInfo.Get< Tutorial >( "tutorial" , default( Tutorial ) );
		
		switch( tutorial )
		{
			case Tutorial.RescueJigPattern:
			{
				// When a Jig rescue tutorial begins,
				// reset our counter
				
				Schedule.CastsWithoutCompletingJigPattern = 0;
				
				break;
			}

			case Tutorial.RescueEnterTournament:
			{
				// When the tournament rescue begins,
				// reset our counter

				Schedule.ConsecutiveSoloGames = 0;
				
				break;
			}

			case Tutorial.RescueUpgradeRodReel:
			{
				// Set the last reminder level, so we
				// don't keep reminding the player
				
				Schedule.LastUpgradeReminderLevel = SaveGame.GameData.Player.Level;

				break;
			}

			case Tutorial.RescueBuyLure:
			{
				// Set the last reminder level, so we
				// don't keep reminding the player
				
				Schedule.LastBuyLureReminderLevel = SaveGame.GameData.Player.Level;
				
				break;
			}
			
			case Tutorial.ShortRod:
			{
				// Set the last reminder levels, so we
				// don't keep reminding the player
				
				Schedule.LastUpgradeReminderLevel = SaveGame.GameData.Player.Level;
				Schedule.LastShortRodLevel        = SaveGame.GameData.Player.Level;
				break;
			}
		}
	}
	
	public bool HotspotNotHitRecently
	{
		get { return Schedule.GamesWithoutHotspot >= TackleBox.Instance.GetIntValue( "Tutorial.RescueHotspotGameCount", null, 3 ); }
	}
	
	public bool JigNotCompletedRecently
	{
		get { return Schedule.CastsWithoutCompletingJigPattern >= TackleBox.Instance.GetIntValue( "Tutorial.RescueJigCastCount", null, 5 ); }
	}
	
	public bool HasNotEnteredTournamentRecently
	{
		get { return Schedule.ConsecutiveSoloGames >= TackleBox.Instance.GetIntValue( "Tutorial.RescueTournamentSoloGameCount", null, 5 ); }
	}
	
	public bool ShouldHavePurchasedLureByNowButHasNot
	{
		get
		{
			var level = SaveGame.GameData.Player.Level;

			return     level >= 3
					&& Schedule.LastBuyLureReminderLevel < ( level - 1 );
		}
	}
	
	public bool ShouldHavePurchasedUpgradeByNowButHasNot
	{
		get
		{
			var level = SaveGame.GameData.Player.Level;

			return     level >= 3
					&& Schedule.LastUpgradeReminderLevel < ( level - 1 );
		}
	}
	
	public bool UserProbablyForgotTheyHaveAShortRod
	{
		get
		{
			return Schedule.LastShortRodLevel < SaveGame.GameData.Player.Level;
		}
	}
}
