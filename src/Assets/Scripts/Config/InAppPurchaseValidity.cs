/*
 * Marks an in-app purchase as validated or not validated.
 */
namespace Rebar.Config
{
	public enum InAppPurchaseValidity
	{
		Valid,
		Unvalidated,
	}
}
