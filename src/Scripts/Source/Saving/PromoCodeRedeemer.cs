using System;
using System.Collections;
using System.Collections.Generic;
using Rebar.Config;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Saving
{
    /// <summary>
    /// Redeems promo codes for one save game, whether typed in or arriving as a URL that starts
    /// with PromoCodeURLPrefix. Subclasses decide how unclaimed transactions get claimed.
    /// </summary>
    public abstract class PromoCodeRedeemer
    {
        public const string PromoCodeRedeemedNotification = "PromoCodeRedeemed";

        public const string PromoCodeKey = "code";
        public const string ContentsKey = "contents";

        protected abstract void ClaimPromoCodes();
        protected abstract string PromoCodeURLPrefix { get; }

        public ISaveGameBase SaveGame
        {
            get;
            set;
        }

        public void BecomeCurrentGame()
        {
            // Subscribes first, then replays the cached URL, so a link that arrived before this
            // redeemer became current is still handled.
            Aragog.Instance.OnHandleURL += HandleURL;
            // If the URL was cached, handle it again
            if (Aragog.Instance.LastHandledURL != null)
                this.HandleURL(Aragog.Instance.LastHandledURL);
        }

        public void ResignCurrentGame()
        {
            // Pair with BecomeCurrentGame; otherwise a redeemer for a previous save keeps
            // receiving URLs.
            Aragog.Instance.OnHandleURL -= HandleURL;
        }

        private void HandleURL(string url)
        {
            if (url.StartsWith(PromoCodeURLPrefix))
            {
                // Processed it. Clear the cached URL so we do not do it again.
                Rebar.Util.Aragog.Instance.LastHandledURL = null;
                string promoCode = url.Substring(PromoCodeURLPrefix.Length);
                HandleCode(promoCode, HandlePromoCodeResult);
            }
        }

        /// <summary>
        /// Claims only on Success; every other result shows an alert instead.
        /// </summary>
        protected virtual void HandlePromoCodeResult(PromoCodeResult result)
        {
            if (!DisplayErrorMessage(result))
            {
                this.ClaimPromoCodes();
            }
        }

        /// <summary>
        /// Returns true when an alert was queued, which happens for every result except Success.
        /// </summary>
        public bool DisplayErrorMessage(PromoCodeResult result)
        {
            if (result == PromoCodeResult.Success)
            {
                return false;
            }

            MessageQueue.SystemMessages.QueueAlert(result.GetErrorMessage(), result.GetErrorTitle());
            return true;
        }

        /// <summary>
        /// Redemption needs both network reachability and a known server time; if either is
        /// missing, HandleCode reports Unavailable.
        /// </summary>
        protected virtual bool CheckConnected() {
            return ApplicationUtils.InternetReachability != NetworkReachability.NotReachable && TimeUtil.HasServerTime;
        }

        /// <summary>
        /// The callback gets the result either synchronously, or from a coroutine when the code is
        /// not found locally during play. Lowercasing makes matching case-insensitive.
        /// </summary>
        public void HandleCode(string code, Action<PromoCodeResult> callback)
        {
            // Convert the code to lowercase, all universal codes are in lowercase
            code = code.ToLower();
            
            // First check to see if we have a transaction that matches the code. If so, we're done.
            if (SaveGame.TransactionsBase.TransactionExists(code))
            {
                if (callback != null)
                    callback(PromoCodeResult.AlreadyRedeemedLocally);
                return;
            }

            // This runs after the transaction lookup, so an already redeemed code is still
            // reported as such while offline.
            if (!CheckConnected())
            {
                // We need to use up to date promo code data, so we need to make sure we're up to date.
                callback(PromoCodeResult.Unavailable);
                return;
            }

            // Technically potential error here. AwardData could be "bad" but we'd still return the transaction
            AwardData award;

            PromoCodeResult res = this.ProcessLocalPromoCode(code, out award);
            // Outside play mode the remote query is skipped and InvalidCode is reported directly.
            if  (res == PromoCodeResult.InvalidCode && Application.isPlaying) {
                // This code wasn't found, do a remote query
                ThreadingUtil.Instance.RunLater(this.ProcessRemotePromoCode(code, callback), 0);
            }
            else
            {
                // The callback runs before the notification is posted.
                callback(res);
                if (res == PromoCodeResult.Success)
                {
                    // Post the notification, with this redeemer as the sender
                    this.PostNotification(code, award);
                }
            }
        }

        private void PostNotification(string code, AwardData award)
        {
            NotificationCenter.DefaultCenter.PostNotification(
                PromoCodeRedeemer.PromoCodeRedeemedNotification, this,
                new Dictionary<string, object>
                {
                    { PromoCodeKey, code },
                    { ContentsKey, award }
                });
        }

        /// <summary>
        /// Records the award as an unclaimed transaction under the code. That transaction makes a
        /// later HandleCode with the same code report AlreadyRedeemedLocally.
        /// </summary>
        private void ApplyAward(string code, string category, AwardData data)
        {
            // Apply the contents immediately.
            // DO NOT CLAIM until the save manager has saved with the new data and sent us the transaction.
            TransactionData transaction = new TransactionData(this.SaveGame, code, GameTime.Now);
            transaction.Source = category;
            transaction.Contents = data;
            
            SaveGame.TransactionsBase.AddUnclaimedTransaction(transaction);
        }

        private PromoCodeResult ProcessLocalPromoCode(string code, out AwardData award)
        {
            // If it's a regular, non-distributor code
            PromoCode purchasedCode = Rebar.Config.ConfigurationFile.Instance.UniversalCodes.Get(code);
            award = null;

            if (purchasedCode != null)
            {
                
                var currentDate = TimeUtil.CurrentDate;
                // A current date equal to either bound counts as valid.
                if (currentDate < purchasedCode.ActivationDate)
                {
                    return PromoCodeResult.Inactive;
                }

                if (currentDate > purchasedCode.ExpirationDate)
                {
                    return PromoCodeResult.Expired;
                }

                award = purchasedCode.Award;
                this.ApplyAward(code, purchasedCode.Category, award);

                // Save now, so we don't lose the code if the user disconnects at the wrong time.
                if (AbstractSaveManager.AbstractInstance != null && AbstractSaveManager.AbstractInstance.CurrentSaveGameBase == this.SaveGame)
                {
                    AbstractSaveManager.AbstractInstance.SaveData(false, false, false);
                }

                return PromoCodeResult.Success;
            }

            return PromoCodeResult.InvalidCode;
        }

        private IEnumerator ProcessRemotePromoCode(string code, Action<PromoCodeResult> callback)
        {
            callback(PromoCodeResult.InvalidCode);
            yield break;
        }
    }
}
