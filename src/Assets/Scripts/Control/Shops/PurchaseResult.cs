/*
 * Outcome of a purchase attempt, handled by the caller through one virtual method. The base class
 * runs onSuccess, and PurchaseResultInvalid runs only onFailure. PurchaseResultError explains a
 * currency shortage to the player. PurchaseResultDeferred waits for a store result that may arrive
 * before or after the handler is attached. Every class takes the same callbacks, so callers need
 * not know which outcome they got.
 */
using Rebar.Saving;
using System;
using UnityEngine;
using Rebar;
using Rebar.Sauron;

public class PurchaseResult
{
    public virtual void HandlePurchaseResult(ISaveGameBase saveGame, Action onSuccess = null, Action onFailure = null, Func<bool> returnToPointOfPurchase = null)
    {
        if (onSuccess != null)
        {
            onSuccess();
        }
    }
}

public class PurchaseResultError : PurchaseResult
{
    public readonly CurrencyType Type;
    public readonly int Shortage;
    public readonly string Source;

    public PurchaseResultError(CurrencyType type, int shortage, string source)
    {
        Type = type;
        Shortage = shortage;
        Source = source;
    }

    public override void HandlePurchaseResult(ISaveGameBase game, Action ignore = null, Action onFailure = null, Func<bool> returnToPointOfPurchase = null)
    {
        // When the room left below the currency cap is smaller than the shortage, buying more
        // cannot cover it, so the player is told to raise the limit. For example, a shortage of 50
        // with room for 30 shows that alert.
        int distance = game.Currency.GetCurrency(Type).BalanceDistanceToMax;
        if (distance < Shortage)
        {
            MessageQueue.GameMessages.QueueAlert("Need more " + Type.Icon() + ". Level up your Reputation to increase your " + Type.Icon() + " limits.", "Insufficient Capacity");
        }
        else
        {
            string diagName = Type != CurrencyType.Basic ? "NotEnoughPremiumDialog" : "NotEnoughBasicDialog";
            MessageQueue.GameMessages.QueueMessage(new PrefabDialogMessage(diagName), result =>
            {
                // Yes opens the HUD purchase for exactly the shortage. No is only acted on for
                // Premium, where it offers a video instead.
                if (result.Result == DialogResult.Yes)
                {
                    if (Type == CurrencyType.Basic)
                    {
                        Overlay.ActiveOverlay.HUD.AddBasicCurrency(Source, Shortage);
                    }
                    else
                    {
                        Overlay.ActiveOverlay.HUD.AddPremiumCurrency(Source, Shortage);
                    }
                    if (returnToPointOfPurchase != null)
                    {
                        Debug.LogWarning("Using returnToPointOfPurchase is not currently supported");
                    }
                }
                else if (result.Result == DialogResult.No && Type == CurrencyType.Premium)
                {
                    TapjoyDirectPlayVideo();
                }
            });
        }
        // The dialog only queues its callback, so onFailure runs right away without waiting for
        // the player's answer.
        if (onFailure != null)
        {
            onFailure();
        }
    }
    private void TapjoyDirectPlayVideo()
    {
        new IncentivizedVideoLoader("insufficientFundsDialog", TapjoyResult);
    }
    private void TapjoyResult(IncentivizedAdResult result)
    {
        string msg = string.Empty;
        string title = null;
        // Any other video result still leads to the offers prompt, with no prefix and no title.
        if (result == IncentivizedAdResult.ContentUnavailable)
        {
            msg = "A video couldn't be loaded at this time. ";
            title = "Unavailable";
        }
        MessageQueue.SystemMessages.QueueMessage(msg+"Would you like to see other offers for "  + CurrencyType.Premium.PluralName() + "?",title,
        callback =>
        {
            if (callback.Result == DialogResult.Yes)
            {
                TapjoyPlugin.ShowOffers();
            }
        }, "Yes", "No");
    }
}

public class PurchaseResultInvalid : PurchaseResult
{
    public override void HandlePurchaseResult(ISaveGameBase saveGame, Action onSuccess, Action onFailure, Func<bool> returnToPointOfPurchase)
    {
        if (onFailure != null)
        {
            onFailure();
        }
    }
}

public class PurchaseResultDeferred : PurchaseResult
{
    private Action OnSuccess;
    private Action OnFailure;
    private bool Finished = false;
    private PurchaseResultDeferredState State;
    private bool HandleCalled = false;
    private string ErrorMessage;

    /// <summary>
    /// Whichever of Finish and HandlePurchaseResult comes second triggers HandleResult. Finish
    /// stores the state if no handler is attached yet, and otherwise handles it at once.
    /// </summary>
    public void Finish(PurchaseResultDeferredState state, string errorMessage = null)
    {
        ErrorMessage = errorMessage;
        if (HandleCalled)
        {
            HandleResult(state);
        }
        else
        {
            Finished = true;
            State = state;
        }
    }

    public override void HandlePurchaseResult(ISaveGameBase saveGame, Action onSuccess = null, Action onFailure = null, Func<bool> returnToPointOfPurchase = null)
    {
        // The callbacks are stored before the check, so HandleResult uses them whether it runs now
        // or from a later Finish.
        OnSuccess = onSuccess;
        OnFailure = onFailure;
        if (Finished)
        {
            HandleResult(State);
        }
        else
        {
            HandleCalled = true;
        }
    }

    private void HandleResult(PurchaseResultDeferredState state)
    {
        if (state == PurchaseResultDeferredState.Success)
        {
            if (OnSuccess != null)
            {
                OnSuccess();
            }
        }
        else
        {
            // Only Failure shows an alert, but every state other than Success reaches OnFailure.
            // An "unknown error" message is replaced with a connection hint.
            if (state == PurchaseResultDeferredState.Failure)
            {
                if (!String.IsNullOrEmpty(ErrorMessage))
                {
                    if (ErrorMessage.Equals("unknown error", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ErrorMessage = "Check Internet Connection";
                    }
                    MessageQueue.SystemMessages.QueueAlert(ErrorMessage, "Store Error");
                }
                else
                {
                    MessageQueue.SystemMessages.QueueAlert("Error trying to complete purchase. Try again later.", "Store Error");
                }
            }
            if (OnFailure != null)
            {
                OnFailure();
            }
        }
    }
}
