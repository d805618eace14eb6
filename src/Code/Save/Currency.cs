/*
 * Tracks one currency type within a save game and reports its changes to analytics. The balance is
 * worked out on every read from the transaction totals, the save's currency data and the public
 * Offset. When the type's configuration enables offers, merged offer currency is added too.
 * In-game gains and all spends build up per source until they reach a configured limit. Whatever
 * is still pending is sent when the game pauses or when this currency resigns as current. Every
 * change also copies the balance into RequestParameters as the primary or secondary currency
 * level.
 */
using System;
using Rebar.Config;
using System.Collections.Generic;
using Rebar.Util;
using Rebar.Sauron;
using Rebar.Saving;
using Rebar.Analytics;

namespace Rebar.Saving {
	/*
	 * Currency accessor object. 
	 */
	public class Currency {
	
		private ISaveGameBase SaveGame;
		private MergedTransactionDataBase Transactions;
		private CurrencyData currency;
		private CurrencyType Type;

		public enum CurrencySourceType {
			Purchased = 0,
			Withdrawn = 1,
			EarnedFromTapjoy = 2,
			EarnedFromPromoCode = 3,
			EarnedInGame = 4,
		}

		/// <summary>
		/// A plain adjustment added to every Balance read, so Spend, AwardInGame and MaxedOut all
		/// see it.
		/// </summary>
		public int Offset;

		/// <summary>
		/// Per-source running totals not yet sent to analytics. An entry is removed when its total
		/// reaches the limit, or when everything is flushed.
		/// </summary>
		private Dictionary<string, int> pendingCurrencyGainedAmounts = new Dictionary<string, int>();
		private Dictionary<string, int> pendingCurrencySpentAmounts = new Dictionary<string, int>();

		public Currency(CurrencyType type, ISaveGameBase saveGame) {
			Type = type;
			SaveGame = saveGame;
			currency = saveGame.GameDataBase.Currency;
			Transactions = saveGame.TransactionsBase;
		}

		public void CurrencyGained(string source, CurrencySourceType sourceType, int amount) {
			// A null or empty source skips analytics altogether but still refreshes the currency
			// level.
			if (!String.IsNullOrEmpty (source)) {
				if (sourceType == CurrencySourceType.EarnedInGame) {
					// Example: with a limit of 50 for "quest", gains of 20 and 20 stay pending at
					// 40. A third gain of 20 makes 60, sends one event for 60 and removes the
					// entry. A source with no limit gets 0, so each of its gains is sent at once.
					int newAmount = pendingCurrencyGainedAmounts.Get (source, 0) + amount;
					pendingCurrencyGainedAmounts [source] = newAmount;
					var config = Type.GetConfiguration ();
					int threshold = config.EventCoalescingLimit.Get (source, 0);
					if (newAmount >= threshold) {
						RebarAnalyticsEvents.CurrencyGained (Type, source, sourceType, newAmount);
						pendingCurrencyGainedAmounts.Remove (source);
					}
				} else {
					// Other source types skip batching and report just this amount.
					RebarAnalyticsEvents.CurrencyGained (Type, source, sourceType, amount);
				}
			}
			UpdateSauronCurrencyLevel ();
		}

		public void CurrencySpent(string source, int amount) {
			if (!String.IsNullOrEmpty (source)) {
				// Spends are batched for every source, using the same per-source limits as gains.
				int newAmount = pendingCurrencySpentAmounts.Get (source, 0) + amount;
				pendingCurrencySpentAmounts [source] = newAmount;
				var config = Type.GetConfiguration ();
				int threshold = config.EventCoalescingLimit.Get (source, 0);
				if (newAmount >= threshold) {
					RebarAnalyticsEvents.CurrencySpent (Type, source, newAmount);
					pendingCurrencySpentAmounts.Remove (source);
				}
			}
			UpdateSauronCurrencyLevel();
		}

		public void UpdateSauronCurrencyLevel(){
			var currencyConfiguration = Type.GetConfiguration ();
			// Nothing is set while PushManager has no instance. A currency flagged as primary is
			// written as primary even if it is also flagged secondary.
			if (Rebar.Sauron.PushManager.Instance != null) {
				if (currencyConfiguration.IsPrimarySauronCurrency || currencyConfiguration.IsSecondarySauronCurrency) {
					if (currencyConfiguration.IsPrimarySauronCurrency) {
						RequestParameters.Instance.PrimaryCurrencyLevel = this.Balance;
					} else {
						RequestParameters.Instance.SecondaryCurrencyLevel = this.Balance;
					}
				}
			}
		}

		public void BecomeCurrentGame() {
			this.UpdateSauronCurrencyLevel ();
			// Hooks the pause event so that pending totals are flushed whenever the game pauses.
			Aragog.Instance.OnPause += this.OnPause;
		}

		public void ResignCurrentGame() {
			Aragog.Instance.OnPause -= this.OnPause;
			this.SendPendingCurrencyChangeEventsNow ();
		}

		private void OnPause() {
			this.SendPendingCurrencyChangeEventsNow ();
		}

		private void SendPendingCurrencyChangeEventsNow() {
			this.SendPendingCurrencyChangeEvents(
				this.pendingCurrencyGainedAmounts,
				(source, amount) => {
					RebarAnalyticsEvents.CurrencyGained (this.Type, source, Currency.CurrencySourceType.EarnedInGame, amount);
				});
			this.SendPendingCurrencyChangeEvents(
				this.pendingCurrencySpentAmounts,
				(source, amount) => {
					RebarAnalyticsEvents.CurrencySpent (this.Type, source, amount);
				});
		}

		private void SendPendingCurrencyChangeEvents(Dictionary<string, int> pendingCurrencyChanges, Action<string, int> sendEventCall) {
			if (pendingCurrencyChanges != null) {
				foreach (var pair in pendingCurrencyChanges) {
					sendEventCall (pair.Key, pair.Value);
				}
				// Cleared only after the loop, because a Dictionary can't be changed during
				// foreach. The totals sent here may be below their limits.
				pendingCurrencyChanges.Clear ();
			}
		}

		public void UpdateTotalAwardedFromOffers(int newTotalAmountAwardedForOffers) {
			if (Type.GetConfiguration().Tapjoy) {
				// The returned value is how much the new offer total exceeds the stored one. Only
				// a positive increase is reported and refreshes the level.
				int deltaEarnedSinceLastLaunch = Transactions.SetTapjoyTotal(newTotalAmountAwardedForOffers);
				if (deltaEarnedSinceLastLaunch > 0) {
					RebarAnalyticsEvents.CurrencyFromAds (Type, deltaEarnedSinceLastLaunch);
					UpdateSauronCurrencyLevel();
				}
			} else {
				// A currency without the offer flag rejects offer totals with an exception instead
				// of ignoring them.
				throw new InvalidOperationException (Type + " cannot be obtained by completing offers.");
			}
		}

		/// In-game reward. Do not use this to deal with IAP. Subject to give limit.
		/// Returns amount awarded. 
		public int AwardInGame(int amount, string source) {
			// The cap blocks only when the balance is already at or over max, so one award can
			// overshoot it. For example, balance 90 with max 100 and an award of 30 gives 120 and
			// returns 30. An amount of zero or less returns 0.
			if (amount > 0) {
				int currentBalance = Balance;
				int max = MaxBalance;
				if (currentBalance >= max) {
					return 0;
				} else {
					currency.Earn (Type, amount);
					CurrencyGained (source, CurrencySourceType.EarnedInGame, amount);
					return amount;
				}
			}
			return 0;
		}

		public bool MaxedOut {
			get {
				return Balance >= MaxBalance;
			}
		}

		public bool Spend(int amount, string source) {
			// Negative amounts and amounts above Balance are rejected; spending exactly the whole
			// balance is allowed.
			if (amount <= Balance && amount >= 0) {
				DoSpend (source, amount);
				return true; 
			} else {
				return false;
			}
		}

		public int Balance {
			get {
				int balance = Transactions.GetCurrency(Type) + currency.GetBalance(Type) + Offset;
				if (Type.GetConfiguration().Tapjoy) {
					balance += Transactions.GetTapjoyMergedCurrency();
				}
				return balance;
			}
		}

		public int MaxBalance {
			get {
				// The max is config key Currency.<Type>.Max, evaluated with the save game's
				// context variables, so it can depend on save state. It defaults to
				// Int32.MaxValue, which means no cap.
				var context = new EvaluatorVariables ();
				SaveGame.AddToContext (context);
				string key = "Currency." + Type + ".Max";
				return ConfigurationFile.Instance.GetIntValue (key, context, Int32.MaxValue);
			}
		}

		public int BalanceDistanceToMax {
			get {
				// With no cap, Int32.MaxValue is returned directly. Otherwise the result is
				// negative when Balance is already over max.
				if (MaxBalance == Int32.MaxValue) {
					return Int32.MaxValue;
				} else {
					return MaxBalance - Balance;
				}
			}
		}

		public CurrencyType CurrencyType {
			get {
				return Type;
			}
		}

		/// <summary>
		/// Deducts from the save's currency data first, then runs the spend batching and the level
		/// refresh through CurrencySpent.
		/// </summary>
		protected void DoSpend(string source, int amount) {
			currency.Spend (Type, amount);
			CurrencySpent (source, amount);
		}
	}
}
