/*
 * Queues a game alert, with an empty title, saying a currency has hit its limit, naming the
 * currency by its configured format symbol.
 */
using Rebar;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

public static class StandardDialog
{
	public static void ShowCurrencyMaxedOut(CurrencyType currency, string reason = null)
	{
		string formatSymbol = currency.GetConfiguration().FormatSymbol;
		MessageQueue.GameMessages.QueueAlert("You've reached your current " + formatSymbol + " limit! Spend some " + formatSymbol + " or level up to increase your limit.", string.Empty);
	}
}
