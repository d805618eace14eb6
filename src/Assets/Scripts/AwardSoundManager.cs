/*
 * Plays at most one reward-claim sound for an award, and counts trust-fund entries as currency of
 * their type.
 */
using System.Linq;

using Rebar.Saving;

public static class AwardSoundManager
{
	public static void PlaySoundForClaimingAward(AwardData award)
	{
		if (award == null)
		{
			return;
		}
		
		var basic = award.GetBasicCurrency();
		var premium = award.GetPremiumCurrency();
		var hasTrustFundBasic = award.OfType<AwardEntryTrustFund>().Any(t => t.Currency == CurrencyType.Basic);
		var hasTrustFundPremium = award.OfType<AwardEntryTrustFund>().Any(t => t.Currency == CurrencyType.Premium);
		var anyBasic = basic != null || hasTrustFundBasic;
		var anyPremium = premium != null || hasTrustFundPremium;
		// Premium wins: an award with basic currency and a premium trust fund plays the premium
		// sound, and an award with neither plays nothing.
		if (anyPremium)
		{
			SoundManager.PlaySound(SoundEffect.RewardsClaimPremiumCurrency);
		}
		else if (anyBasic)
		{
			SoundManager.PlaySound(SoundEffect.RewardsClaimBasicCurrency);
		}
	}
}
