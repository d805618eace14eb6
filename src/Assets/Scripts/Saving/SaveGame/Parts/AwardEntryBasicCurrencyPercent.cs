/*
 * Turns a stored percent into a concrete basic-currency amount at the moment it is used, from the
 * save's maximum and current balance. Apply, GetEntryForTransaction and IsValid all go through
 * GetAmount, so they agree.
 */
using Rebar.Saving;
using Rebar.Util;

/// <summary>
/// AwardEntry used to award basic currency by percent (percent from 100, so 75 is 75% not 7500%)
/// </summary>
public class AwardEntryBasicCurrencyPercent : AwardEntryCurrency
{

	public AwardEntryBasicCurrencyPercent(int percentFrom100) : base(CurrencyType.Basic, percentFrom100) {}

	public override void Apply(ISaveGameBase saveGame, string source)
	{
		saveGame.Currency.Basic.AwardInGame(GetAmount(saveGame), source);
	}

	public override AwardEntry Combine(AwardEntry other)
	{
		AwardEntryBasicCurrencyPercent currencyPercentOther = other as AwardEntryBasicCurrencyPercent;
		if (currencyPercentOther == null)
		{
			return null;
		}

		// Combining adds the percentages, e.g. 30 + 50 = 80; a sum of 100 or more is treated by
		// GetAmount as a top-up to the maximum.
		return new AwardEntryBasicCurrencyPercent((int)Amount + (int)currencyPercentOther.Amount);
	}

	public override AwardEntry GetEntryForTransaction(ISaveGameBase saveGame)
	{
		return new AwardEntryCurrency(CurrencyType.Basic, GetAmount(saveGame)).GetEntryForTransaction(saveGame);
	}

	public int GetAmount(ISaveGameBase saveGame)
	{
		int balanceMax = saveGame.Currency.Basic.MaxBalance;
		int balance = saveGame.Currency.Basic.Balance;
		int amountLeftUntilMax = balanceMax - balance;

		// At 100 or more the entry fills to the maximum: max 1000 and balance 700 give 300.
		if ((int)Amount >= 100)
		{
			return amountLeftUntilMax;
		}

		double percent = Mathd.Clamp01((int)Amount/100.0);
		// The percent is taken of the maximum, not of the balance: max 1000 at 25 gives 250.
		int amountFromPercent = Mathd.RoundToInt(balanceMax*percent);

		// If we're already over the max percentage, award nothing (given balance).
		if (amountFromPercent > amountLeftUntilMax)
		{
			// When the share is larger than the remaining room, nothing is paid rather than a
			// partial amount: max 1000, balance 900, 25 gives 250 > 100, so 0.
			amountFromPercent = 0;
		}

		return amountFromPercent < 0 ? 0 : amountFromPercent;
	}

	public override bool IsValid(ISaveGameBase saveGame)
	{
		// The entry is valid only when it would actually pay something.
		return GetAmount(saveGame) > 0;
	}
}
