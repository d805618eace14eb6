namespace Rebar
{
	public enum InAppPurchaseValidity
	{
		Valid,
		Unvalidated,
	}
}
