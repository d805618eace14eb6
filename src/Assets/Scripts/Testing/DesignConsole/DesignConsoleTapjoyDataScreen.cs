/*
 * Edits a Tapjoy currency balance for testing. The slider changes a pending value, one button
 * writes it to the save manager's cached balance, and another moves the live Tapjoy points to
 * match it. Each button group shows only while its target differs from the pending value.
 */
using Rebar.Util.DesignConsole;

/// <summary>
/// A screen that allows you to edit tapjoy data.
/// </summary>
public class DesignConsoleTapjoyDataScreen : DesignConsoleScreen
{
	/// <summary>
	/// Pending balance, starting from the cached one; a value below zero reads as not loaded.
	/// </summary>
	private int fakeTapjoyCurrency;

	public DesignConsoleTapjoyDataScreen()
		: base("Tapjoy")
	{
		fakeTapjoyCurrency = AldedexSaveManager.Instance.TapjoyCurrency;
		AddControl(new DesignConsoleSliderControl("Cached Tapjoy balance", -1f, 1000f, AldedexSaveManager.Instance.TapjoyCurrency, delegate(float f)
		{
			fakeTapjoyCurrency = (int)f;
		}, FormatTapjoyBalance
		));

		AddGroup(delegate
		{
			return AldedexSaveManager.Instance.TapjoyCurrency != fakeTapjoyCurrency;
		},
		new DesignConsoleButtonControl(
			"Set Cached balance",
			delegate ()
			{
				AldedexSaveManager.Instance.UpdateTapjoyCurrency(fakeTapjoyCurrency);
			}
		)
		);

		AddGroup(delegate
		{
			return (fakeTapjoyCurrency >= 0 && fakeTapjoyCurrency != TapjoyPlugin.QueryTapPoints());
		},
		new DesignConsoleButtonControl(
			"Reset tapjoy value to cached value",
			ResetTapjoyBalance
		)
		);
	}

	private string FormatTapjoyBalance(float f)
	{
		int value = (int)f;
		if (value < 0)
		{
			return "Not Loaded";
		}
		return value.ToString();
	}

	private void ResetTapjoyBalance()
	{
		if (fakeTapjoyCurrency >= 0)
		{
			int currentBalance = TapjoyPlugin.QueryTapPoints();
			// Moves the live balance by the difference. For example, 40 live and 100 pending
			// awards 60, while 150 live spends 50.
			if (currentBalance < fakeTapjoyCurrency)
			{
				TapjoyPlugin.AwardTapPoints(fakeTapjoyCurrency - currentBalance);
			}

			if (currentBalance > fakeTapjoyCurrency)
			{
				TapjoyPlugin.SpendTapPoints(currentBalance - fakeTapjoyCurrency);
			}
		}
	}

}
