/*
 * Resolves saved unclaimed awards into AwardData and applies them to the save. Claim removes the
 * entry first and pays only if the removal succeeded, so a given entry pays out at most once.
 * GetAward looks up the award by type, adds the sponsorship bonus for tournament prizes, and
 * doubles currency on double-payout days.
 */
using System.Collections.Generic;
using System.Linq;

using Rebar.Util;

using UnityEngine;
using Rebar.Saving;
using Rebar.Config;

public class UnclaimedAwardsManager 
{
    private SaveGame SaveGame;

    public UnclaimedAwardsManager(SaveGame saveGame)
    {
        SaveGame = saveGame;
    }

    public AwardData Claim(UnclaimedAwardData award, AldedexTournament relevantTournament = null)
    {
        if (SaveGame.GameData.UnclaimedAwards.Remove(award))
        {
            // The entry has already been removed at this point, so an award that resolves to null
            // is dropped without payment.
            AwardData awards = GetAward(award, relevantTournament);

            if (awards != null)
            {
				// The second argument is a label built from the award type.
				awards.ApplyAwards(SaveGame, "claim" + award.AwardType);
            }

            return awards;
        }
        return null;
    }
    
    public AwardData GetAward(UnclaimedAwardData award, AldedexTournament relevantTournament = null)
    {
        AwardData result = null;

        switch (award.AwardType)
        {
            case UnclaimedAwardData.UnclaimedAwardType.Challenge:
                {
                    result = TackleBox.Instance.Challenges.Get(award.ID).Awards;
                    break;
                }
            case UnclaimedAwardData.UnclaimedAwardType.Achievement:
                {
                    result = TackleBox.Instance.AllActions.GetAwardForAchievement(award.ID);
                    break;
                }
            case UnclaimedAwardData.UnclaimedAwardType.Tournament:
                {
                    // A tournament award resolves only when the caller passes the tournament whose
                    // ID string equals the saved award ID.
                    if (relevantTournament == null || award.ID != relevantTournament.TournamentID.ToString())
                    {
                        return null;
                    }

                    TeamPlayPrizeGroup prize = relevantTournament.CurrentPlayerPrize();
                    if (prize != null)
                    {
                        var prizeData = AwardDataParser.Instance.ConstructFromDictionary(prize.Prizes.ToDictionary());
                        UpdateTournamentAward(prizeData, relevantTournament);
                        result = prizeData;
                    }
                    break;
                }
        }
        if (result != null && SaveGame.Schedule.PayoutsDoubledToday())
        {
            // The award is rebuilt from its dictionary form before any currency is added to it.
            result = AwardDataParser.Instance.ConstructFromDictionary(result.ToDictionary());
            if (result.GetBasicCurrency() != null)
            {
                // Adding the current amount to itself doubles it, for example 230 basic becomes
                // 460.
                result.AddBasicCurrency((int)result.GetBasicCurrency().Amount);
            }
            if (result.GetPremiumCurrency() != null)
            {
                result.AddPremiumCurrency((int)result.GetPremiumCurrency().Amount);
            }
        }

        return result;
    }

    private void UpdateTournamentAward(AwardData award, AldedexTournament tournament)
    {
        var tournamentPoints = award.GetTournamentPoints();
        if (tournamentPoints != null)
        {
            // Tags the tournament points with the tournament's lake.
            tournamentPoints.SetLake(tournament.Lake);
        }

        var sponsorships = AldedexInventoryItems.GetSponsorships(SaveGame.Inventory);
        if (sponsorships > 0)
        {
			const float BonusPerSponsorship = 5; //as per the design
			// Each sponsorship adds 5 percent. With 3 sponsorships the multiplier is 0.15, so 200
			// basic gains RoundToInt(30) = 30, giving 230 before any daily doubling.
			var bonusMultiplier = BonusPerSponsorship / 100 * sponsorships;  

            var basic = award.GetBasicCurrency();
            if (basic != null)
            {
                award.AddBasicCurrency(Mathf.RoundToInt((int)basic.Amount * bonusMultiplier));
            }
            var premium = award.GetPremiumCurrency();
            if (premium != null)
            {
                award.AddPremiumCurrency(Mathf.RoundToInt((int)premium.Amount * bonusMultiplier));
            }
        }
    }
}
