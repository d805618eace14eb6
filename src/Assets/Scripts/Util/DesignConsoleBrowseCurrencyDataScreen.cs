/*
 * Shows earned, purchased and spent totals for each currency type and lets the user drag a slider
 * to a target balance per currency. Slider values are held in newBalances, indexed in enum order,
 * and survive between frames. Pressing "Set Balances" turns each target into a Spend or an Earn of
 * the difference on the game data.
 */
using System;
using Rebar.Saving;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
    public class DesignConsoleBrowseCurrencyDataScreen : DesignConsoleScreen
    {
        private ISaveGameBase SaveGame;
        private int[] newBalances;
        private CurrencyType[] currencies = ((CurrencyType[])Enum.GetValues(typeof(CurrencyType)));

        public DesignConsoleBrowseCurrencyDataScreen(ISaveGameBase saveGame) : base("Currency Data")
        {
            this.SaveGame = saveGame;

            // Slots are seeded with current balances, so the sliders start where the save game is.
            this.newBalances = new int[this.currencies.Length];
            for (int i = 0; i < this.newBalances.Length; i++)
            {
                this.newBalances[i] = saveGame.Currency.GetCurrency(this.currencies[i]).Balance;
            }
        }

        public override void OnGUI(DesignConsoleDisplayer displayer)
        {
            var main = this.SaveGame.GameDataBase.Currency;
            foreach (CurrencyType currency in (CurrencyType[])Enum.GetValues(typeof(CurrencyType)))
            {
                DesignConsoleTextControl.DisplayOnce(currency + " Earned", main.GetEarned(currency).ToString());
                DesignConsoleTextControl.DisplayOnce(currency + " Purchased", this.SaveGame.TransactionsBase.GetCurrency(currency).ToString());
                if (currency.GetConfiguration().Tapjoy)
                    DesignConsoleTextControl.DisplayOnce("Tapjoy Premium", this.SaveGame.TransactionsBase.GetTapjoyMergedCurrency().ToString());
                DesignConsoleTextControl.DisplayOnce(currency + " Spent", main.GetSpent(currency).ToString());
            }

            // i walks the enum in the same order as the constructor did, so newBalances[i] stays
            // matched to its currency.
            int i = 0;
            foreach (CurrencyType currency in (CurrencyType[])Enum.GetValues(typeof(CurrencyType)))
            {
                // The slider max is the next power of ten above the live balance, never below
                // 10000; a balance of 4321 gives 10000, and 25000 gives 100000.
                int max = Mathf.Max(this.GetMax(this.SaveGame.Currency.GetCurrency(currency).Balance), 10000);
                this.newBalances[i] = (int)DesignConsoleSliderControl.DisplayOnce(currency + " Balance", 0, max, this.newBalances[i], DesignConsoleSliderControl.IntDisplayer);
                ++i;
            }

            if (DesignConsoleButtonControl.DisplayOnce("Set Balances"))
            {
                i = 0;
                foreach (CurrencyType currency in (CurrencyType[])Enum.GetValues(typeof(CurrencyType)))
                {
                    // Only the difference is applied; a target equal to the balance calls Earn
                    // with 0.
                    if (this.newBalances[i] < this.SaveGame.Currency.GetCurrency(currency).Balance)
                        main.Spend(currency, this.SaveGame.Currency.GetCurrency(currency).Balance - this.newBalances[i]);
                    else 
                        main.Earn(currency, this.newBalances[i] - this.SaveGame.Currency.GetCurrency(currency).Balance);
                    ++i;
                }
            }

            base.OnGUI(displayer);
        }

		/// <summary>
		/// Returns 10 for zero or negative values; otherwise 10 raised to one more than the
		/// digit-count exponent, e.g. 4321 gives floor(3.63)+1 = 4, so 10000.
		/// </summary>
		private int GetMax(int value)
		{
			if (value <= 0)
				return 10;
			return (int)Mathf.Pow(10, Mathf.Floor(Mathf.Log10(value)) + 1);
		}
    }
}
