/*
 * Trims the typed code, ignores an empty one and passes it to the owner's promo codes. Initialize
 * must set the owner first. The dialog closes through Yes only when DisplayErrorMessage reports no
 * error shown.
 */
using UnityEngine;
using Rebar.Saving;

using UI = UnityEngine.UI;

public class RedeemCodeDialog : Dialog
{
    public UI.InputField Code;

    private SceneController Owner;

    public void Initialize(SceneController owner)
    {
        Owner = owner;
    }

    public void Redeem()
    {
        var code = Code.text.Trim();
        if (string.IsNullOrEmpty(code))
        {
            return;
        }
        var promoCodes = Owner.SaveGame.PromoCodes;
        promoCodes.HandleCode(code, result =>
        {
            if (!promoCodes.DisplayErrorMessage(result))
            {
                Yes();
            }
        });
    }
}
