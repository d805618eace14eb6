/*
 * Handles recovery links. A URL that starts with the configured prefix carries a token, which is
 * sent to GameDataTransfer. The downloaded bytes are decoded as UTF-8 and passed to the save
 * manager's LoadRecoveryData. If a registered identity provider is still restoring a session or
 * signing in, handling waits until that provider posts a login-state change and is then retried
 * from the cached URL. Each failure ends in a single alert.
 */
using Rebar.Identity;

namespace Rebar.Saving {
    using System;
    using Rebar.Sauron;
    using Rebar.Util;
    using System.Collections.Generic;
    using System.Text;

    public class RecoveryManager : UnityEngine.MonoBehaviour {
        public string RecoveryURLFormat = "valdarel://recovery?";
        public string HowToLogInMessage = string.Empty;

        /// <summary>
        /// These copy the inspector fields into statics so the static URL handler and its callbacks
        /// can read them. Each DoInitialization overwrites them, so the last instance initialized
        /// wins.
        /// </summary>
        private static string SavedURLFormat = null;
        private static string SavedMessage = null;

        /// <summary>
        /// The statics are set before subscribing because the replay of a cached URL reads
        /// SavedURLFormat straight away.
        /// </summary>
        void DoInitialization() {
            SavedURLFormat = this.RecoveryURLFormat;
            SavedMessage = this.HowToLogInMessage;

            Aragog.Instance.OnHandleURL += HandleURL;
            // If the URL was cached, handle it again
            if (Aragog.Instance.LastHandledURL != null)
                HandleURL(Aragog.Instance.LastHandledURL);
        }

        /// <summary>
        /// Shared by all instances and filled only through AddIdentityProvider. Nothing checks for
        /// duplicates, so adding the same provider twice lists it twice.
        /// </summary>
        static private List<IdentityProvider> ActiveIdentityProviders = new List<IdentityProvider>();

        /// <summary>
        /// Runs on a busy provider's login-state change. It stops observing that provider, then
        /// reprocesses the cached URL, which may be deferred again if another provider is still
        /// busy.
        /// </summary>
        static void RetryHandlingURL(Notification note) {
            NotificationCenter.DefaultCenter.RemoveObserver(typeof(RecoveryManager), "IdentityProviderLoginStateChangedNotification", note.Sender);
            RecoveryManager.HandleURL(Aragog.Instance.LastHandledURL);
        }

        static void HandleURL(string url) {
            if (url.StartsWith(SavedURLFormat)) {
                string tokenString = url.Substring(SavedURLFormat.Length);
                if (tokenString.Length > 0) {
                    // Checks providers in list order. The first one that is restoring or signing
                    // in stops the scan and defers handling. Providers checked before it have any
                    // earlier observation removed.
                    foreach (IdentityProvider provider in ActiveIdentityProviders) {
                        IdentityProvider.State state = provider.AuthenticationState;
                        if (state == IdentityProvider.State.RestoringSession || state == IdentityProvider.State.SigningIn) {
                            // Try to restore. Observe for an update, processing the session key in that case
                            NotificationCenter.DefaultCenter.AddObserver(RecoveryManager.RetryHandlingURL, "IdentityProviderLoginStateChangedNotification", provider);
                            return;
                        }
                        else {
                            NotificationCenter.DefaultCenter.RemoveObserver(typeof(RecoveryManager), "IdentityProviderLoginStateChangedNotification", provider);
                        }
                    }

                    // Progress!
                    DialogMessage blockingMessage = new DialogMessage("Loading...", "Data Recovery", null, null, "Cancel");
                    MessageQueue.SystemMessages.QueueMessage(blockingMessage);
                    GameDataTransfer.Instance.TransferFromServer(tokenString, (data, error) => {
                        MessageQueue.SystemMessages.Remove(blockingMessage);
                        if (data == null) {
                            switch (error.ErrorType) {
                                case GameDataTransfer.Error.Type.NetworkError:
                                    MessageQueue.SystemMessages.QueueAlert("A network error has occurred. Please make sure you are connected to the internet and try opening the recovery link again.", "Network Error");
                                    break;
                                case GameDataTransfer.Error.Type.ServerError:
                                    MessageQueue.SystemMessages.QueueAlert("The game data you are trying to load does not exist or is expired.", "No Data");
                                    break;
                                default:
                                    MessageQueue.SystemMessages.QueueAlert("An unknown error has occurred. Please try again later or contact support for more assistance.", "Unknown Error");
                                    break;
                            }
                            return;
                        }
                        string dataString = null;
                        try {
                            // A decoding failure is caught here, so bad bytes end in an alert and
                            // never reach LoadRecoveryData.
                            dataString = Encoding.UTF8.GetString(data);
                        } catch (Exception) {
                            MessageQueue.SystemMessages.QueueAlert("The data returned by the server could not be decoded. Please try again or contact support for more assistance.", "Decoding Error");
                            return;
                        }
                        // The returned code picks the outcome: incompatible data asks for an
                        // upgrade, forbidden data names the required account, any other code
                        // except None is reported as corrupt, and None ends quietly.
                        Rebar.Saving.Error loadError = Rebar.Saving.AbstractSaveManager.AbstractInstance.LoadRecoveryData(dataString, false);
                        if (loadError.Code == Rebar.Saving.ErrorCode.IncompatibleData) {
                            // Whatever the alert's result, its callback opens the store of the
                            // current app variation.
                            MessageQueue.SystemMessages.QueueAlert("You must upgrade to the latest version of the application before you can load this data", "Upgrade Required.", delegate (MessageQueue.MessageResult result) {
                                Sauron.Instance.GetAppInstanceManager().AppVariation.Store.OpenStore();
                            });
                            return;
                        }
                        if (loadError.Code == Rebar.Saving.ErrorCode.ForbiddenData) {
                            // Uses the literal <invalid account> when UserInfo has no requiredUser
                            // entry, and appends the configured sign-in instructions.
                            MessageQueue.SystemMessages.QueueAlert("This data is associated with the account for " + loadError.UserInfo.Get("requiredUser", "<invalid account>") + ". You must sign into this account before you can load this recovery data. " + RecoveryManager.SavedMessage, "Sign in to restore");
                            return;
                        }
                        if (loadError.Code != Rebar.Saving.ErrorCode.None) {
                            MessageQueue.SystemMessages.QueueAlert("The data returned by the server is corrupt. (" + (int)loadError.Code + ") Please try again or contact support for more assistance.", "Decoding Error");
                            return;
                        }
                        // Note: at this point, we should be simply waiting for AbstractSaveManager to select us as the primary. So, we don't need to actually DO anything; everything else should flow naturally from the Sauron and identity provider saves
                    });
                }
            }
        }

        /// <summary>
        /// Registers a provider for the busy-state check in HandleURL. The list is static, so it is
        /// shared by every RecoveryManager.
        /// </summary>
        static public void AddIdentityProvider(IdentityProvider identityProvider) {
            ActiveIdentityProviders.Add(identityProvider);
        }
    }
}
