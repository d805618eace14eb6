/*
 * Turns each promo code outcome into the alert text and title that
 * PromoCodeRedeemer.DisplayErrorMessage queues for every result except Success.
 */
namespace Rebar.Saving
{
    public static class PromoCodeResultExtensions
    {
        /// <summary>
        /// Returns the alert body. A value outside the declared members, such as a cast integer,
        /// falls through the switch to the generic unknown-error text.
        /// </summary>
        public static string GetErrorMessage(this PromoCodeResult result) {
            switch (result) {
            case PromoCodeResult.AlreadyRedeemedLocally:
                return "You already redeemed this code.";
            
            case PromoCodeResult.AlreadyRedeemedRemote:
                return "This code has already been redeemed.";
            
            case PromoCodeResult.Unavailable:
                return "The code could not be redeemed. Check your internet connection and try again.";
            
            case PromoCodeResult.InvalidCode:
                return "The code is invalid.";
            
            case PromoCodeResult.Inactive:
                return "This code is currently inactive, but will activate soon.";
            
            case PromoCodeResult.Expired:
                return "This code has passed its expiration date.";
            
            // Success still gets a body, even though DisplayErrorMessage returns before queuing an
            // alert for it.
            case PromoCodeResult.Success:
                return "Success";
            }

            return "An unknown error occurred trying to redeem the code.";
        }

        public static string GetErrorTitle(this PromoCodeResult result) {
            switch (result) {
            // Both redeemed outcomes share one title. Only their bodies tell them apart.
            case PromoCodeResult.AlreadyRedeemedLocally:
            case PromoCodeResult.AlreadyRedeemedRemote:
                return "Code Used";

            case PromoCodeResult.Unavailable:
                return "Connection Error";

            case PromoCodeResult.InvalidCode:
                return "Invalid Code";

            case PromoCodeResult.Inactive:
                return "Inactive Code";

            case PromoCodeResult.Expired:
                return "Expired Code";

            // Success gets an empty title rather than a heading.
            case PromoCodeResult.Success:
                return string.Empty;
            }

            return "Error";
        }
    }
}
