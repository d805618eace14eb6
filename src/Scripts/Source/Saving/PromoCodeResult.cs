/*
 * Outcomes of redeeming a promo code; Success means the award was applied.
 */
namespace Rebar.Saving
{
    public enum PromoCodeResult
    {
        Success,
        AlreadyRedeemedLocally,
        AlreadyRedeemedRemote,
        Unavailable,
        InvalidCode,
        Inactive,
        Expired,
    }
}
