/*
 * Store entry whose purchase opens the offer wall instead of granting goods.
 */
using Rebar;
using Rebar.Config;
using Rebar.Saving;

public class StoreItemOfferWall : StoreItem
{
	public StoreItemOfferWall(ConfigurationFile config, System.Collections.Generic.Dictionary<string, object> dict, int sortOrder)
		: base(config, dict, sortOrder)
	{
	}

	/// <summary>
	/// Grants nothing; the Purchase override below never calls it.
	/// </summary>
	protected override void AwardGoods(ISaveGameBase game, int quantity, TransactionData transaction)
	{
	}

	/// <summary>
	/// Ignores source and quantity, shows the offer wall and returns a fresh PurchaseResult.
	/// </summary>
	public override PurchaseResult Purchase(ISaveGameBase game, string source, int quantity)
	{
		TapjoyPlugin.ShowOffers();
		return new PurchaseResult();
	}
}
