/*
 * Chooses and starts the Facebook sign-in dialog flow that fits a save game and a flow type.
 * OnStart and BeforeTutorial go straight to the sign-in flow. Every other type branches on the
 * Facebook provider's authentication state. An authenticated session leads to the error flow when
 * the account differs from the save, and to the sign-out flow otherwise. An unauthenticated
 * session leads to the error flow when the save is already linked, and to sign-in otherwise. The
 * in-between states only queue an alert.
 */
using UnityEngine;
using UnityEngine.Analytics;
using Rebar;
using Rebar.Identity;
using Rebar.Saving;
using Rebar.Ui;
using Rebar.Util;

public static class FacebookSigninDialogManager
{
    public static void DisplayFacebookDialog(SaveGame saveGame, FacebookSigninFlowType type, MessageQueue queue)
    {
        if(type == FacebookSigninFlowType.OnStart || type == FacebookSigninFlowType.BeforeTutorial)
        {
            // OnStart is skipped whenever the save already has a non-empty player name;
            // BeforeTutorial never makes this check.
            if(type == FacebookSigninFlowType.OnStart && !string.IsNullOrEmpty(saveGame.GameData.Player.PlayerName))
            {
                return;
            }
            FacebookSigninFlow flow = new FacebookSigninFlow(saveGame, type, queue);
            flow.StartFlow();
        }
        else
        {
            switch(IdentityProviderFacebook.Instance.AuthenticationState)
            {
                case IdentityProvider.State.Authenticated:
                {
                    if(SignedIntoWrongAccount(saveGame))
                    {
                        Debug.Log("Signed into the wrong account.");
                        // Passing true makes the error flow offer "Switch Account" rather than
                        // "Continue without saving".
                        FacebookSigninErrorFlow flow = new FacebookSigninErrorFlow(saveGame, type, true, queue);
                        flow.StartFlow();
                    }
                    else
                    {
                        FacebookSignoutFlow flow = new FacebookSignoutFlow(saveGame, type, queue);
                        flow.StartFlow();
                    }
                    break;
                }
                case IdentityProvider.State.NotAuthenticated:
                {
                    // A non-null ID means the save is tied to an identity while Facebook is signed
                    // out, so the switch-account error flow runs instead of a fresh sign-in.
                    if (saveGame.Identity.ID != null)
                    {
                        Debug.Log("Not signed in, but game data is linked to Facebook");
                        FacebookSigninErrorFlow flow = new FacebookSigninErrorFlow(saveGame, type, true, queue);
                        flow.StartFlow();
                    }
                    else
                    {
                        FacebookSigninFlow flow = new FacebookSigninFlow(saveGame, type, queue);
                        flow.StartFlow();
                    }
                    break;
                }
                // These states start no flow and only show a one-button alert, so the user has to
                // trigger this call again.
                case IdentityProvider.State.PreviouslyAuthenticated:
                {
                    queue.QueueAlert("Unexpected error. Try again later.", "Error", null, "OK");
                    break;
                }
                case IdentityProvider.State.RestoringSession:
                {
                    queue.QueueAlert("Still trying to restore your last session. Try again later.", "Restoring session", null, "OK");
                    break;
                }
                case IdentityProvider.State.SigningIn:
                {
                    queue.QueueAlert("Still signing in. Try again later", "Signing in", null, "OK");
                    break;
                }
                case IdentityProvider.State.SigningOut:
                {
                    queue.QueueAlert("Still signing out. Try again later", "Signing out", null, "OK");
                    break;
                }
            }
        }
    }
    
    private static bool SignedIntoWrongAccount(SaveGame saveGame)
    {
        string facebookIdentity = IdentityProviderFacebook.Instance.Identity;
        string savegameIdentity = saveGame.Identity.ID;
        // This is a plain string comparison, so a null save ID against a non-null Facebook
        // identity counts as the wrong account, and two nulls count as a match.
        return savegameIdentity != facebookIdentity;
    }
}
