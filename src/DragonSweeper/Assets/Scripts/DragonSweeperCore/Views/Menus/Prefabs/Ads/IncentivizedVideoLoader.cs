/*
 * Requests a rewarded video from AdManager and reports its outcome once per attempt, showing a
 * cancellable wait dialog until the result arrives. Each constructor stores the ad point and a
 * callback, then calls LoadVideo. The bool and parameterless forms route results through
 * DefaultCallbackHandler, which turns a completed view into true, offers a retry dialog when no
 * content is available, and reports false otherwise. callbackDelivered guards against delivering
 * more than one result per attempt.
 */
using System;
using Rebar;
using Rebar.Sauron;
using Rebar.Saving;
using UnityEngine;

public class IncentivizedVideoLoader
{
    /// <summary>
    /// True for both Completed and NotCompleted, so a video that was shown but not finished still
    /// counts.
    /// </summary>
    public bool ShowedVideo { get { return Result == IncentivizedAdResult.Completed || Result == IncentivizedAdResult.NotCompleted; } }

    public IncentivizedAdResult Result { get; private set; }

    private string adPointName;
    private Action<IncentivizedAdResult> callback;
    private Action<bool> resultCallback;
    private bool callbackDelivered;
    private PrefabDialogMessage waitMessage;

    public IncentivizedVideoLoader(string adPointName, Action<IncentivizedAdResult> callback)
    {
        this.adPointName = adPointName;
        this.callback = callback;

        LoadVideo();
    }

    public IncentivizedVideoLoader(string adPointName, Action successCallback)
    {
        this.adPointName = adPointName;
        this.callback = DefaultCallbackHandler;
        this.resultCallback = success =>
        {
            if (success)
            {
                successCallback();
            }
        };

        LoadVideo();
    }

    public IncentivizedVideoLoader(string adPointName, Action<bool> resultCallback)
    {
        this.adPointName = adPointName;
        this.callback = DefaultCallbackHandler;
        this.resultCallback = resultCallback;

        LoadVideo();
    }

    public void LoadVideo()
    {
        AdManager.Instance.LoadAndShowIncentivizedInterstitial(
            CurrencyType.Premium,
            adPointName,
            HandleIncentivizedInterstitialResult);

        // The result can arrive synchronously inside the request call, and in that case no wait
        // dialog is queued.
        if (!callbackDelivered)
        {
            waitMessage = new PrefabDialogMessage("WaitDialog", loadedObject =>
            {
                WaitDialog waitDialogLoadedObject = loadedObject.GetComponent<WaitDialog>();
                waitDialogLoadedObject.CancelButtonVisible = true;
                waitDialogLoadedObject.TitleText = "Loading Video";
                waitDialogLoadedObject.Message = "Please wait...";
            });
            
            // The dialog's completion handler cancels the pending ad request for this ad point.
            MessageQueue.SystemMessages.QueueMessage(waitMessage, (result) =>
            {
                AdManager.Instance.CancelLoadAndShowIncentivizedInterstitial(adPointName);
            });
        }
    }

    void HandleIncentivizedInterstitialResult(string type, IncentivizedAdResult result)
    {
        DeliverCallback(result);
    }

    private void DebugLog(string message)
    {
    }

    void DeliverCallback(IncentivizedAdResult typeOfResult)
    {
        if (!callbackDelivered)
        {
            Result = typeOfResult;

            DebugLog("Delivering callback");
            // Set before the callback runs, so any further result reported for this attempt is
            // skipped.
            callbackDelivered = true;
            if (callback != null)
            {
                callback(typeOfResult);
            }
            if (waitMessage != null)
            {
                MessageQueue.SystemMessages.Remove(waitMessage, DialogResult.Dismissed);
            }
        }
        else
        {
            DebugLog("Skipping callback delivery (callback already delivered.)");
        }
    }

    private void DefaultCallbackHandler(IncentivizedAdResult result)
    {
        if (result == IncentivizedAdResult.Completed)
        {
            // resultCallback is set only by the second and third constructors, and only those
            // install this handler.
            resultCallback(true);
        }
        else if (result == IncentivizedAdResult.ContentUnavailable)
        {
            MessageQueue.GameMessages.InsertMessage(0, new DialogMessage(
                "Sorry, no videos could be found to play. Check your internet connection and try again.",
                "Content Unavailable",
                "Retry",
                "Cancel"),
                dialogResult =>
            {
                if ((DialogResult)(dialogResult.Result) == DialogResult.Yes)
                {
                    // Clearing the flag lets the new attempt deliver its own result; Result keeps
                    // the earlier ContentUnavailable until then.
                    callbackDelivered = false;
                    LoadVideo();
                }
                else
                {
                    resultCallback(false);
                }
            });
        }
        else
        {
            resultCallback(false);
        }
    }
}
