/*
 * Root of the saved game state, holding one section each for achievements, lakes, player, catches,
 * challenges, unclaimed awards, team play, schedule and equipment; the constructor fills every
 * section with an empty instance so a new save starts with no null sections.
 */
using System;
using System.Collections.Generic;

using Rebar;
using Rebar.Saving;

using UnityEngine;

[Serializable]
public class GameData : GameDataBase
{
	public GameData()
	{
		this.Achievements = new AchievementsData();
		this.Lakes = new LakeData();
		this.Player = new PlayerData();
		this.Fish = new FishCaughtData();
		this.Challenges = new Dictionary<string, ChallengeData>();
		this.UnclaimedAwards = new List<UnclaimedAwardData>();
		this.TeamPlay = new TeamPlayData();
		this.Schedule = new ScheduleData();
		this.Equipment = new EquipmentData();
	}

	public AchievementsData Achievements;

	public LakeData Lakes;

	public PlayerData Player;

	public FishCaughtData Fish;

	public Dictionary<string, ChallengeData> Challenges;

	public List<UnclaimedAwardData> UnclaimedAwards;

	public TeamPlayData TeamPlay;

	public ScheduleData Schedule;

	public EquipmentData Equipment;
	
    [Optional]
    public bool Beta;

	public override bool Validate()
	{
        // The build's own beta value is fixed at false, so any save marked beta fails here before
        // the base checks run.
        if (this.Beta)
        {
            Debug.Log("Failing validation because Beta=" + this.Beta + " and build has Beta=" + false + ".");
            return false;
        }
        return base.Validate();
    }
}
