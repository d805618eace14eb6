using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Prime31;
using Rebar.Util;

namespace Rebar
{
	///<summary>
	///Service to check and update achievements on a system level (such as Google Play or Game Center). Subscribe to the AchievementUnlocked event to
	///process local changes (e.g. for showing a popup toast, or granting local rewards).
	///</summary>
	public static class AchievementsManager
	{
		private static Dictionary<string, AchievementMetadata> nativeAchievements;

		static AchievementsManager()
		{
			// The fromIncrement flag is ignored, so completions from incremental progress take the
			// same path as direct unlocks.
			GPGManager.unlockAchievementSucceededEvent += (id, fromIncrement) => AchievementUnlockComplete(id);
			// Clearing the cache makes the next lookup reload every achievement from the native
			// service.
			GPGManager.authenticationSucceededEvent += str => nativeAchievements = null; //Refresh achievements on refreshed credentials, in the event that achievements were unlocked elsewhere
		}

		/// <summary>
		/// Occurs after an unlock of an achievement that is marked as completed locally succeeds with the native system manager
		/// </summary>
		public static event Action<string> AchievementUnlocked;
		private static void AchievementUnlockComplete(string achievementID)
		{
			var metadata = GetAchievementMetadata().Get(achievementID);
			if (metadata != null)
			{
				// A known achievement that is not locally completed raises no event. An unknown ID
				// falls through and still raises it.
				if (!metadata.Completed) return; //Not marked as completed locally, don't report it
			}
			else
			{
				UnityEngine.Debug.Log("No metadata loaded for achievement " + achievementID);
			}
			if (AchievementUnlocked != null)
			{
				AchievementUnlocked(achievementID);
			}
		}

		private static Dictionary<string, AchievementMetadata> GetAchievementMetadata()
		{
			// Null means no cache or a stale one. The dictionary is built on first use.
			if (nativeAchievements == null)
			{
				nativeAchievements = new Dictionary<string, AchievementMetadata>();
				foreach (var native in PlayGameServices.getAllAchievementMetadata())
				{
					// If an ID repeats, the later entry replaces the earlier one.
					nativeAchievements[native.achievementId] = new AchievementMetadata(native);
				}
			}
			return nativeAchievements;
		}

		/// <summary>
		/// Attempts to get the metadata and current state of an achievement
		/// </summary>
		/// <param name="achievementID">The achievement ID to query</param>
		public static AchievementMetadata GetMetadata(string achievementID)
		{
			return GetAchievementMetadata().Get(achievementID);
		}

		/// <summary>
		/// Attempts to unlock an achievement, if it has not already been unlocked by the player.
		/// This method returns if the user is not logged in, and simply returns false if the
		/// achievement is already unlocked.
		/// </summary>
		/// <param name="achievementID">The achievement ID to unlock</param>
		/// <returns>True if the achievement was not unlocked and the unlock message went through</returns>
		public static bool UnlockAchievementOnce(string achievementID)
		{
			if (!GameServices.IsLoggedIn()) return false;
			var achievement = GetMetadata(achievementID);
			// An unknown ID returns false and sends nothing, whereas UnlockAchievement still sends
			// the native unlock.
			if (achievement != null && !achievement.Completed)
			{
				UnlockAchievement(achievementID);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reports that an achievement as unlocked to the native game service.
		/// This method returns if the user is not logged in.
		/// </summary>
		public static void UnlockAchievement(string achievementID)
		{
			if (!GameServices.IsLoggedIn()) return;

			var metadata = GetMetadata(achievementID);
			if (metadata != null)
			{
				// The flag must be set before the native call, because the success handler drops
				// the unlock event unless Completed is already true.
				metadata.Completed = true;
			}

			PlayGameServices.unlockAchievement(achievementID, true);
		}

		/// <summary>
		/// Use to increment or set progress of an incremental achievement locally. Values will be submitted periodically to the native services.
		/// This method returns if the user is not logged in. Divisor mode may cause percentComplete to be 99.x% rather than 100%.
		/// </summary>
		public static void SetOrIncrementAchievementProgress(string achievementID, int stepsToAdd, int totalSteps, int maxSteps)
		{
			if (!GameServices.IsLoggedIn()) return;
			var metadata = GetMetadata(achievementID);
			// totalSteps and maxSteps only set the local flag; just stepsToAdd goes to the
			// service. With totalSteps 10 and maxSteps 10 the achievement is marked completed.
			if (metadata != null && totalSteps >= maxSteps)
			{
				metadata.Completed = true;
			}
			PlayGameServices.incrementAchievement(achievementID, stepsToAdd);
		}

		public static void MoveBannersToBottom()
		{
			PlayGameServices.setAchievementToastSettings(GPGToastPlacement.Bottom, 20);
		}
		
		/// <summary>
		/// Launches the native achievements view
		/// </summary>
		public static void ShowAchievements()
		{
			if (!GameServices.IsLoggedIn()) return;
			PlayGameServices.showAchievements();
		}
	}
	
	/// <summary>
	/// Holds metadata about an achievement for the local view
	/// </summary>
	public sealed class AchievementMetadata
	{
		/// <summary>
		/// A native state equal to this value counts as unlocked.
		/// </summary>
		private const int AchievementStateUnlocked = 0;

		/// <summary>
		/// Construct an achievement wrapper for a natively-stored achievement
		/// </summary>
		public AchievementMetadata(string achievementID, string name, string description, int points, float percentComplete)
		{
			AchievementID = achievementID;
			Name = name;
			Description = description;
			UnachievedDescription = description;
			Points = points;
			// Completed is true only when the percentage reaches 100 or more.
			Completed = percentComplete >= 100f;
			PercentComplete = percentComplete;
		}

		/// <summary>
		/// Construct an achievement wrapper for natively-stored achievement data 
		/// </summary>
		public AchievementMetadata(GPGAchievementMetadata native)
		{
			AchievementID = native.achievementId;
			Name = native.name;
			var desc = native.achievementDescription;
			Description = desc;
			UnachievedDescription = desc;
			// The int cast drops any remainder, so an xpValue of 1050 gives 10 points.
			Points = (int)(native.xpValue / 100);
			Completed = native.state == AchievementStateUnlocked;
			// A zero step count would divide by zero, so non-incremental achievements get 0 or 100
			// from their state. Three of four steps gives 75.
			if (native.numberOfSteps > 0)
			{
				PercentComplete = 100f * native.completedSteps / native.numberOfSteps;
			}
			else
			{
				PercentComplete = Completed ? 100f : 0f;
			}
		}

		/// <summary>
		/// A unique identifier for this achievement
		/// </summary>
		public string AchievementID { get; private set; }

		/// <summary>
		/// Title of the achievement (e.g. "Win 10 battles", "Play a game", "See this damn scary"
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// A description of the achievement (e.g. "162 people have completed this awesome thing")
		/// </summary>
		public string Description { get; private set; }

		/// <summary>
		/// A differently-worded text presentation of the achievement as it has not been completed
		/// (e.g. "Fail at winning 10 battles", "Don't play", "Avoid seeing that scary thing")
		/// </summary>
		public string UnachievedDescription { get; private set; }

		/// <summary>
		/// The number of points (potentially reframed to be "percent complete", or any arbitrary value you wish) this achievement awards
		/// </summary>
		public int Points { get; private set; }

		/// <summary>
		/// True if the achievement has been unlocked for this player; false otherwise
		/// </summary>
		public bool Completed { get; set; }

		/// <summary>
		/// 100% indicates the same thing as Completed == true; progressive achievements can return greater values to represent
		/// incomplete achievements if Max > 1 (e.g. "Win X battles" would show the percentage of wins out of total battles played)
		/// </summary>
		public float PercentComplete { get; set; }
	}
}
