/*
 * Fluent helpers that add and look up entries on AwardData. Each Add method appends an entry only
 * when the amount is positive and returns the same AwardData, so calls can be chained. For
 * example, AddRaputation(0) or AddRaputation(-5) leaves the data unchanged. Each Get method
 * returns the first matching entry, or null when none exists.
 */
using System;
using System.Linq;
using Rebar.Saving;

public static class AwardDataExtensions
{
	public static AwardData AddRaputation(this AwardData self, int amount)
	{
		if (amount > 0)
		{
			self.Add(new AwardEntryRaputation(amount));
		}
		return self;
	}

	public static AwardData AddTournamentPoints(this AwardData self, int amount)
	{
		if (amount > 0)
		{
			self.Add(new AwardEntryTournamentPoints(amount));
		}
		return self;
	}

	public static AwardData AddBasicCurrency(this AwardData self, int amount)
	{
		if (amount > 0)
		{
			self.Add(new AwardEntryCurrency(CurrencyType.Basic, amount));
		}
		return self;
	}

	public static AwardData AddPremiumCurrency(this AwardData self, int amount)
	{
		if (amount > 0)
		{
			self.Add(new AwardEntryCurrency(CurrencyType.Premium, amount));
		}
		return self;
	}

	public static AwardData AddBasicCurrencyPercent(this AwardData self, int percentFrom100)
	{
		if (percentFrom100 > 0)
		{
			self.Add(new AwardEntryBasicCurrencyPercent(percentFrom100));
		}
		return self;
	}

	public static AwardData AddDurability(this AwardData self, string id, int amount)
	{
		if (amount > 0)
		{
			self.Add(new AwardEntryDurability(id, amount));
		}
		return self;
	}

	public static AwardEntryRaputation GetRaputation(this AwardData self)
	{
		return self.OfType<AwardEntryRaputation>().FirstOrDefault();
	}

	public static AwardEntryCurrency GetBasicCurrency(this AwardData self)
	{
		// AwardEntryBasicCurrencyPercent derives from AwardEntryCurrency with the Basic type, so
		// this search can also return a percent entry.
		return self.OfType<AwardEntryCurrency>().FirstOrDefault(e => e.Type == CurrencyType.Basic);
	}

	public static AwardEntryCurrency GetPremiumCurrency(this AwardData self)
	{
		return self.OfType<AwardEntryCurrency>().FirstOrDefault(e => e.Type == CurrencyType.Premium);
	}

	public static AwardEntryTournamentPoints GetTournamentPoints(this AwardData self)
	{
		return self.OfType<AwardEntryTournamentPoints>().FirstOrDefault();
	}
}
