/*
 * Keeps the player's Tapjoy currency balance in sync by reacting to plugin events. Closing a
 * Tapjoy view starts a fresh balance query, a successful query pushes the balance to the save
 * manager, and a failed query schedules a retry. An unchanged balance is re-queried after a delay
 * that triples each time until it passes MaxRequeryDelay, while a failure retries after a delay
 * that doubles. The handlers are attached in Start and detached in OnDestroy, and the two receipts
 * hold the pending delayed calls so they can be cancelled.
 */
using System;
using Rebar.Util;
using UnityEngine;

public class CSTapjoyCallbackHandler : MonoBehaviour
{
    int retryCooldown = 1;
    object retryReceipt;

    int lastTapPoints;
    int requeryDelay = 1;
    int MaxRequeryDelay = 120;
    object requeryReceipt;

	void Start ()
    {
        TapjoyPlugin.viewClosed += TapjoyViewClosed;
        TapjoyPlugin.getTapPointsSucceeded += GetTapPointsSucceeded;
        TapjoyPlugin.getTapPointsFailed += RetryGetTapPoints;
	}

    void OnDestroy()
    {
        TapjoyPlugin.viewClosed -= TapjoyViewClosed;
        TapjoyPlugin.getTapPointsSucceeded -= GetTapPointsSucceeded;
        TapjoyPlugin.getTapPointsFailed -= RetryGetTapPoints;

        StopRetryingGetTapPoints();
    }

    void TapjoyViewClosed(TapjoyViewType type)
    {
        StopRetryingGetTapPoints();
        StopRequeryingTapPoints();
        requeryDelay = 1;
        TapjoyPlugin.GetTapPoints();
    }

    void GetTapPointsSucceeded(int tapPoints)
    {
        retryCooldown = 1;
        if (AldedexSaveManager.Instance != null)
        {
            AldedexSaveManager.Instance.UpdateTapjoyCurrency(tapPoints);
        }
        if (tapPoints != lastTapPoints)
        {
            lastTapPoints = tapPoints;
            requeryReceipt = null;
        }
        else
        {
            // Starting from requeryDelay reset to 1, successive unchanged results schedule queries
            // after 3, 9, 27 and 81; the next value, 243, exceeds 120, so polling stops until a
            // view closes again.
            requeryDelay *= 3;
            if (requeryDelay <= MaxRequeryDelay)
            {
                requeryReceipt = ThreadingUtil.Instance.RunLater(() =>
                {   
                    TapjoyPlugin.GetTapPoints();
                }, requeryDelay);
            }
            else
            {
                requeryReceipt = null;
            }
        }
    }

    void RetryGetTapPoints()
    {
        // Doubling is skipped once the cooldown exceeds Int32.MaxValue / 2, which keeps the
        // multiplication from overflowing.
        if (retryCooldown <= Int32.MaxValue / 2)
        {
            retryCooldown *= 2;
        }
        else if (retryCooldown < 1)
        {
            retryCooldown = 1;
        }
        retryReceipt = ThreadingUtil.Instance.RunLater(() =>
        {
            TapjoyPlugin.GetTapPoints();
        }, retryCooldown);
    }

    void StopRetryingGetTapPoints()
    {
        if (retryReceipt != null)
        {
            ThreadingUtil.Instance.CancelRunLater(retryReceipt);
            retryReceipt = null;
            if (retryCooldown > 1)
            {
                // Halving undoes one doubling, so a cancelled retry does not leave the cooldown
                // raised for the next failure.
                retryCooldown /= 2;
            }
        }
    }

    void StopRequeryingTapPoints()
    {
        if (requeryReceipt != null)
        {
            ThreadingUtil.Instance.CancelRunLater(requeryReceipt);
            requeryReceipt = null;
        }
    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            TapjoyPlugin.AppPause();
        }
        else
        {
            TapjoyPlugin.AppResume();
        }
    }
}
