/*
 * Runs a two-step dialog sequence after a Facebook sign-in problem. The first step is a
 * sign-back-in prompt. Answering Yes hands off to FacebookSigninFlow at the point where the user
 * has chosen to sign in. Any other answer opens a confirmation whose wording depends on
 * switchAccount. Confirming a switch signs out and resets the game.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rebar;
using Rebar.Saving;
using Rebar.Ui;
using Rebar.Util;

public class FacebookSigninErrorFlow
{
    private SaveGame saveGame;
    private bool switchAccount;
    private MessageQueue Queue;
    private FacebookSigninFlowType flowType;

    public FacebookSigninErrorFlow(SaveGame saveGame, FacebookSigninFlowType flowType, bool switchAccount, MessageQueue queue)
    {
        this.saveGame = saveGame;
        this.flowType = flowType;
        this.switchAccount = switchAccount;
        this.Queue = queue;

        // Falling back to the shared GameMessages queue gives every later QueueMessage call a
        // target.
        if (this.Queue == null)
        {
            this.Queue = MessageQueue.GameMessages;
        }
    }

    public void StartFlow()
    {
        Queue.QueueMessage(new PrefabDialogMessage("SignBackInDialog", (loadedObject) =>
        {
            var script = loadedObject.GetComponent<SignInErrorDialog>();
            script.ProfileName = saveGame.Identity.IdentityName ?? "Unknown Profile";
            script.LastSynced = AldedexSaveManager.Instance.LastSync;
            // This label matches the confirmation wording that SignBackInCallback picks for the
            // same switchAccount value.
            script.DontLoginOptionTitle = switchAccount ? "Switch Account" : "Continue without saving";
        }), SignBackInCallback);
    }

    private void SignBackInCallback(MessageQueue.MessageResult result)
    {
        // Any result other than Yes leads to the confirmation dialog.
        if (result.Result == DialogResult.Yes)
        {
            FacebookSigninFlow flow = new FacebookSigninFlow(this.saveGame, this.flowType, this.Queue);
            flow.StartFlowAfterUserChoosesToSignIn();
        }
        else
        {
            Queue.QueueMessage(new PrefabDialogMessage("ConfirmDialog", (loadedObject) =>
            {
                var script = loadedObject.GetComponent<ConfirmDialog>();
                if (switchAccount)
                {
                    script.CriticalMessage = "Your unsaved progress will be lost.";
                    script.Message = "Are you sure you want to switch accounts?";
                }
                else
                {
                    script.CriticalMessage = "Your data won't be backed up.";
                    script.Message = "Are you sure you want to continue without saving?";
                }
            }), ConfirmCallback);
        }
    }

    private void ConfirmCallback(MessageQueue.MessageResult result)
    {
        if (result.Result == DialogResult.Yes)
        {
            if (switchAccount)
            {
                AldedexSaveManager.Instance.SignOutAndResetGame();
            }
        }
        else
        {
            // Declining the confirmation reopens the sign-back-in prompt only when not switching;
            // a declined switch, or a confirmed continue, ends with nothing queued.
            if(!switchAccount)
            {
                this.StartFlow();
            }
        }
    }
}
