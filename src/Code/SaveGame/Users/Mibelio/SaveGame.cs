/*
 * Holds one player's saved data together with manager objects, each built with a reference back to
 * this instance so it can read that data. One constructor takes a full MainData record and also
 * keeps it as LastSaveData; the other assembles the game from separate game, preferences, identity
 * and transaction parts. Validation, the nontrivial-data check and difference collection extend
 * the base behavior with the preferences data. BecomeCurrentGame and ResignCurrentGame pass
 * through to some of the managers, and SaveGameFromContext finds the instance to use from
 * evaluator variables.
 */
using System.Collections.Generic;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;

#pragma warning disable 612
#pragma warning disable 618

public class SaveGame : SaveGameBase< MainData, GameData, MergedTransactionDataBase, AldedexPromoCodeRedeemer >
    {
        public readonly PreferencesData		PreferencesData;
        
        public readonly Prefs				Prefs;
        public readonly GameQuests			Quests;
        public readonly TeamPlay			TeamPlay;
        public readonly TutorialManager		Tutorials;
		public readonly GameAchievements	Achievements;
		public readonly LakeStatusManager	Lakes;
		public readonly ChallengeManager	Challenges;
		public readonly UnclaimedAwardsManager	UnclaimedAwards;
		public readonly ScheduleManager		Schedule;
		public readonly RaputationManager	Raputation;
        
        //---------------------------------------------------------------------

        public SaveGame( MainData data ) : base( data )
        {
            PreferencesData			= data.PreferencesData;
			
			Prefs					= new Prefs( this );
            Quests					= new GameQuests( this );
            TeamPlay				= new TeamPlay( this );
            Tutorials				= new TutorialManager( this );
			Achievements			= new GameAchievements( this );
			Lakes					= new LakeStatusManager( this );
			Challenges				= new ChallengeManager( this );
			UnclaimedAwards			= new UnclaimedAwardsManager( this );
			// ScheduleManager reads GameData.Schedule here and keeps that object, so the base
			// constructor must already have set GameData.
			Schedule				= new ScheduleManager( this );
			Raputation				= new RaputationManager( this );

            // Only this constructor records the incoming MainData as LastSaveData.
            LastSaveData			= data;
        }
        
        //---------------------------------------------------------------------
        
        public SaveGame( GameData game, PreferencesData prefs, IdentityData ids, MergedTransactionDataBase transactions ) : base( game, ids, transactions )
        {
            PreferencesData			= prefs;
            
            Prefs					= new Prefs( this );
            Quests					= new GameQuests( this );
            TeamPlay				= new TeamPlay( this );
            Tutorials				= new TutorialManager( this );
			Achievements			= new GameAchievements( this );
			Lakes					= new LakeStatusManager( this );
			Challenges				= new ChallengeManager( this );
			UnclaimedAwards			= new UnclaimedAwardsManager( this );
			Raputation				= new RaputationManager( this );
			Schedule				= new ScheduleManager( this );
		}
		
        //---------------------------------------------------------------------

		public override bool HasNontrivialData()
		{
			// Until the tutorial lake is finished, the game counts as trivial whatever the base or
			// preferences data hold.
			if( !Tutorials.TutorialLakeFinished() )
				return false;
			
			return		base.HasNontrivialData()
					||	PreferencesData.HasNontrivialData()
					;
		}

        //---------------------------------------------------------------------

        public override bool Validate()
        {
            return  base.Validate()
            		&& PreferencesData.Validate();
        }

		//---------------------------------------------------------------------

		public override void CollectDifferences( SaveGameBase<MainData, GameData, MergedTransactionDataBase, AldedexPromoCodeRedeemer> originalGame, List<Difference> differences, CollectDifferencesContext context )
    	{
			base.CollectDifferences( originalGame, differences, context );
			
			// The original is cast to SaveGame, so it must be one; any other subclass of the base
			// type throws an InvalidCastException.
			PreferencesData.CollectDifferences( ((SaveGame)originalGame).PreferencesData, differences, "Preferences" );
    	}
    	
		//---------------------------------------------------------------------

		public override void BecomeCurrentGame()
		{
			base.BecomeCurrentGame();
			
			Quests.BecomeCurrentGame();
			// Schedule updates its consecutive-day count for today and registers its notification
			// observers.
			Schedule.BecomeCurrentGame();
			
			Prefs.BecomeCurrentGame();
		}

		//---------------------------------------------------------------------

		public override void ResignCurrentGame()
		{
			base.ResignCurrentGame();
			
			Achievements.ResignCurrentGame();
			Quests.ResignCurrentGame();
			// Schedule removes all of its observers from the default notification center, stopping
			// its counters from changing.
			Schedule.ResignCurrentGame();
		}

        //---------------------------------------------------------------------

        public static SaveGame SaveGameFromContext( EvaluatorVariables context )
        {
            // With no context, the current save game is returned directly.
            if( context == null )
                return AldedexSaveManager.Instance.CurrentSaveGame;
			
            // Otherwise the "SaveGame" context value is used, with the current save game as the
            // fallback, or null when no save manager instance exists.
            return context.GetContextValue< SaveGame >( "SaveGame", (AldedexSaveManager.Instance == null)
																					? null
																					: AldedexSaveManager.Instance.CurrentSaveGame );
        }
    }
