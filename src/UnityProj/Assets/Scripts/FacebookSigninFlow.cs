/*
 * Drives sign-in with the Facebook identity provider, beginning with a prompt chosen by
 * FacebookSigninFlowType. StartFlow shows the first prompt, and SignInDialogCallback sends Yes
 * into StartFlowAfterUserChoosesToSignIn. It sends No either to the tutorial or to a confirmation
 * dialog handled by ConfirmCallback. DoLoginWithProgressDialog shows a wait dialog, logs in, seeds
 * a temporary player name and character from the profile, then links the account to the save
 * manager. The fields waitMessage and startDialog carry the open wait dialog and the OnStart
 * dialog between these callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using Rebar;
using Rebar.Identity;
using Rebar.Saving;
using Rebar.Ui;
using Rebar.Util;

public class FacebookSigninFlow
{
    private SaveGame saveGame;
    private PrefabDialogMessage waitMessage;
    private StartDialog startDialog;

    private MessageQueue Queue;
    private FacebookSigninFlowType flowType;

    public FacebookSigninFlow(SaveGame saveGame, FacebookSigninFlowType type, MessageQueue queue)
    {
        this.saveGame = saveGame;
        this.Queue = queue;

        // A null queue falls back to the game message queue.
        if (this.Queue == null)
        {
            this.Queue = MessageQueue.GameMessages;
        }
        this.flowType = type;
    }
    public void StartFlow()
    {
        if(flowType == FacebookSigninFlowType.OnStart)
        {
            // Until a dialog root exists and the queue is empty, a zero-delay invisible message is
            // queued, and its completion calls StartFlow again, so the start dialog waits behind
            // earlier messages.
            if (MessageQueue.DialogRoot == null || Queue.HasQueuedMessages)
            {
                Queue.QueueMessage(new InvisibleActionMessage(0f), (result) => StartFlow());
                return;
            }
            else
            {
                PrefabLoader.Load("StartDialog", (loadedObject) =>
                {
                    var dialogObject = (GameObject)GameObject.Instantiate(loadedObject);
                    startDialog = dialogObject.GetComponent<StartDialog>();
                    // The start dialog's result is wrapped in a MessageResult so it can share
                    // SignInDialogCallback with the queued dialogs. The dialog is kept in
                    // startDialog so later callbacks can dismiss it.
                    startDialog.Initialize(saveGame, (ignore, result) => SignInDialogCallback(new MessageQueue.MessageResult(null, result, null)));
                    startDialog.transform.SetParent(MessageQueue.DialogRoot.transform, false);
                    startDialog.transform.SetSiblingIndex(2);
                    UserFunnel.CreateCharacter();
                }, false);
            }
        }
        else if(flowType == FacebookSigninFlowType.Abbreviated)
        {
            this.StartFlowAfterUserChoosesToSignIn();
        }
        else if(flowType == FacebookSigninFlowType.BeforeTutorial)
        {
            Queue.QueueMessage(new PrefabDialogMessage("TutorialOrLogin"), SignInDialogCallback);
        }
        else
        {
            Queue.QueueMessage(new PrefabDialogMessage("SignInDialog"), SignInDialogCallback);
        }
    }
    /// <summary>
    /// True for the types that show the Facebook dialog again after a login that fails, is
    /// cancelled or is blocked by the clock check. Any other type, including OnStart and
    /// Abbreviated, does not.
    /// </summary>
    private bool ShouldRestartFlow()
    {
        return flowType == FacebookSigninFlowType.Full ||
            flowType == FacebookSigninFlowType.NoCancelConfirmation ||
            flowType == FacebookSigninFlowType.BeforeTutorial;
    }
    public void StartFlowAfterUserChoosesToSignIn()
    {
        // An authenticated session is logged out before logging in again. A state that is neither
        // authenticated nor not authenticated only produces an error alert.
        var state = IdentityProviderFacebook.Instance.AuthenticationState;
        if(state == IdentityProvider.State.NotAuthenticated)
        {
            DoLoginWithProgressDialog(() =>
            {
                if (ShouldRestartFlow())
                    FacebookSigninDialogManager.DisplayFacebookDialog(saveGame, flowType, Queue);
            });
        }
        else if(state == IdentityProvider.State.Authenticated)
        {
            IdentityProviderFacebook.Instance.Logout((provider, error) =>
            {
                // Logout must leave the provider not authenticated; otherwise the flow stops with
                // an alert and never logs in.
                if(IdentityProviderFacebook.Instance.AuthenticationState != IdentityProvider.State.NotAuthenticated)
                {
                    Queue.QueueAlert("Unexpected error. Try again later.", "Error", null, "OK");
                    return;
                }

                DoLoginWithProgressDialog(() =>
                {
                    if (ShouldRestartFlow())
                        FacebookSigninDialogManager.DisplayFacebookDialog(saveGame, flowType, Queue);
                });
            });
        }
        else
        {
            Queue.QueueAlert("Unexpected error. Try again later.", "Error", null, "OK");
        }
    }

    /// <summary>
    /// Results other than Yes and No, such as Cancel or Escape, do nothing. On No, BeforeTutorial
    /// goes to the tutorial after 0.5 seconds, NoCancelConfirmation stops silently, and other types
    /// ask for confirmation.
    /// </summary>
    private void SignInDialogCallback(MessageQueue.MessageResult result)
    {
        if(result.Result == DialogResult.Yes)
        {
            StartFlowAfterUserChoosesToSignIn();
        }
        else if(result.Result == DialogResult.No)
        {
            if(flowType == FacebookSigninFlowType.BeforeTutorial)
            {
                ThreadingUtil.Instance.RunLater(saveGame.Prefs.GotoTutorial, 0.5f);
            }
            else if(flowType != FacebookSigninFlowType.NoCancelConfirmation)
            {
                // The loaded prefab gets both its critical and its normal message before it is
                // shown.
                Queue.QueueMessage(new PrefabDialogMessage("ConfirmDialog", (loadedObject) =>
                {
                    var script = loadedObject.GetComponent<ConfirmDialog>();
                    script.CriticalMessage = "YOU WON'T HAVE ACCESS TO TOURNAMENTS AND CLOUD-SAVE.";
                    script.Message = "Are you sure you want to continue without logging in?";
                }), ConfirmCallback);
            }
        }
    }

    /// <summary>
    /// Here No declines playing without login, so Full restarts the whole flow. Yes accepts it,
    /// which closes the start dialog, if there is one, and marks the user funnel finished; other
    /// combinations do nothing.
    /// </summary>
    private void ConfirmCallback(MessageQueue.MessageResult result)
    {
        if(flowType == FacebookSigninFlowType.Full && result.Result == DialogResult.No)
        {
            StartFlow();
        }
        else if(startDialog != null && result.Result == DialogResult.Yes)
        {
            startDialog.Dismiss();
            UserFunnel.TutorialFinished(false);
            this.saveGame.GameData.Player.UserFunnelFinished = true;
        }
    }

    private void DoLoginWithProgressDialog(Action reshowLastDialog)
    {
        // A clock known to be wrong blocks sign-in. The alert goes to the system queue and the
        // previous dialog is reshown without trying to log in.
        if(Rebar.Saving.CognitoUnitySaveBacking.IsSystemClockDefinitelySetIncorrectly)
        {
            MessageQueue.SystemMessages.QueueAlert("The date/time is set incorrectly. You must fix this in the system settings in order to sign in.", string.Empty, null, "OK");
            if(reshowLastDialog != null)
            {
                reshowLastDialog();
            }
            return;
        }

        if(this.flowType != FacebookSigninFlowType.BeforeTutorial)
        {
            // Data is saved before login in every flow type except BeforeTutorial.
            AldedexSaveManager.Instance.SaveData(false, false, false);
        }

        // Kept in waitMessage so HideProgressDialog can remove it however the login ends; with its
        // cancel button hidden, only that removal closes it.
        waitMessage = new PrefabDialogMessage("WaitDialog", (loadedObject) =>
        {
            var script = loadedObject.GetComponent<WaitDialog>();
            script.CancelButtonVisible = false;
        });
        Queue.QueueMessage(waitMessage);
        IdentityProviderFacebook.Instance.Login((provider, error) =>
        {
            if (!IdentityProviderFacebook.Instance.Authenticated)
            {
                HideProgressDialog();
                // A user cancellation shows no alert and just reshows the previous dialog. Any
                // other error uses its own message, and a failure with no error object gets a
                // generic one.
                string errorMessage = null;
                if (error != null)
                {
                    if (error.Value != IdentityProviderError.UserCanceled)
                    {
                        errorMessage = error.Value.GetErrorMessage();
                    }
                    else
                    {
                        errorMessage = null;
                    }
                }
                else
                {
                    errorMessage = "Unexpected error. Try again later.";
                }

                if (errorMessage != null)
                {
                    Queue.QueueAlert(errorMessage, "Error", (result) => reshowLastDialog(), "OK");
                }
                else
                {
                    reshowLastDialog();
                }
            }
            else
            {
                // ********************* NAME ***************************************
                // Basic name (username/first name)
                if(string.IsNullOrEmpty(saveGame.GameData.Player.PlayerName) && string.IsNullOrEmpty(saveGame.GameData.Player.TemporaryPlayerName))
                {
                    // A name is set only when neither a permanent nor a temporary name exists. A
                    // full name over the limit is replaced by the short name, which is then cut if
                    // still too long; with a limit of 12, a short name of 15 characters keeps its
                    // first 12.
                    var bestFacebookDisplayName = IdentityProviderFacebook.Instance.HumanReadableIdentity;
                    // truncate the name if it's too long.
                    if (bestFacebookDisplayName.Length > StartDialog.NameLengthLimit)
                    {
                        // try the facebook short name.
                        bestFacebookDisplayName = IdentityProviderFacebook.Instance.ShortHumanReadableIdentity;

                        if(bestFacebookDisplayName.Length > StartDialog.NameLengthLimit)
                        {
                            // cut it off more.
                            bestFacebookDisplayName = bestFacebookDisplayName.Substring(0, StartDialog.NameLengthLimit);
                        }
                    }
                    this.saveGame.GameData.Player.TemporaryPlayerName = bestFacebookDisplayName;

                    if (Overlay.ActiveOverlay != null)
                    {
                        Overlay.ActiveOverlay.HUD.PlayerName.text = bestFacebookDisplayName;
                    }
                }

                // ******************** GENDER, CHARACTER ******************************
                if (saveGame.GameData.Player.Character == PlayerData.PlayerCharacterType.Invalid
                    && saveGame.GameData.Player.TemporaryCharacter == PlayerData.PlayerCharacterType.Invalid)
                {
                    // Filled only when neither a permanent nor a temporary character is set; it
                    // falls to HumanMale unless the profile is explicitly female.
                    if (IdentityProviderFacebook.Instance.ExplicitlyMale)
                    {
                        saveGame.GameData.Player.TemporaryCharacter = PlayerData.PlayerCharacterType.HumanMale;
                    }
                    else if (IdentityProviderFacebook.Instance.ExplicitlyFemale)
                    {
                        saveGame.GameData.Player.TemporaryCharacter = PlayerData.PlayerCharacterType.HumanFemale;
                    }
                    else
                    {
                        saveGame.GameData.Player.TemporaryCharacter = PlayerData.PlayerCharacterType.HumanMale;
                    }
                }
                // Analytics gender is reported only when the profile states one, with no default.
                if (IdentityProviderFacebook.Instance.ExplicitlyMale)
                {
                    Analytics.SetUserGender(Gender.Male);
                }
                else if (IdentityProviderFacebook.Instance.ExplicitlyFemale)
                {
                    Analytics.SetUserGender(Gender.Female);
                }

                AldedexSaveManager.Instance.LinkAccount(IdentityProviderFacebook.Instance, (result) =>
                {
                    // The wait dialog is removed as soon as linking returns, whatever the result.
                    HideProgressDialog();
                    if(flowType == FacebookSigninFlowType.BeforeTutorial || flowType == FacebookSigninFlowType.OnStart)
                    {
                        // This is read before the flag is set below. So TutorialFinished(true)
                        // fires only for a user who had not finished the funnel, and ExitFunnel
                        // only for one who had.
                        bool funnelFinished = AldedexSaveManager.Instance.CurrentSaveGame.GameData.Player.UserFunnelFinished;

                        if (startDialog != null)
                        {
                            if (!funnelFinished)
                            {
                                UserFunnel.TutorialFinished(true);
                            }
                            startDialog.Dismiss();
                            this.saveGame.GameData.Player.UserFunnelFinished = true;
                        }

                        if(funnelFinished)
                        {
                            UserFunnel.ExitFunnel();
                        }
                    }

                    Debug.Log("Link Account Result: " + result);
                    // Temporary name and character are applied after linking, whether or not sync
                    // succeeded.
                    this.saveGame.GameData.Player.ApplyTemporaryData();

                    // Sign-in itself succeeded, so a sync error or failure only adds an alert on
                    // the system queue and the flow continues.
                    if (result == Rebar.Saving.AbstractSaveManager.SyncResult.Error || result == Rebar.Saving.AbstractSaveManager.SyncResult.Failed)
                    {
                        MessageQueue.SystemMessages.QueueAlert("Sign in was successful, but there was an error communicating with the sync server. Check your internet connection and try synchronizing again by restarting the application.", "Error", null, "OK");
                    }

                    if (flowType == FacebookSigninFlowType.BeforeTutorial)
                    {
                        // BeforeTutorial moves on to the first scene after a 0.5-second invisible
                        // message on the game queue.
                        MessageQueue.GameMessages.QueueMessage(new InvisibleActionMessage(0.5f), (ignoredResult) =>
                        {
                            AldedexSaveManager.Instance.CurrentSaveGame.Prefs.GotoFirstScene();
                        });
                    }
                });
            }
        });
    }
    
    private void HideProgressDialog()
    {
        // Both the login failure path and the link callback call this, and clearing waitMessage
        // makes a second call do nothing.
        if (waitMessage != null)
        {
            Queue.Remove(waitMessage, DialogResult.Dismissed, null);
            waitMessage = null;
        }
    }
}
