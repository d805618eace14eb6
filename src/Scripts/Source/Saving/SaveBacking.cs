using UnityEngine;
using System;
using Rebar.Util;
using Rebar.Saving;
using Rebar.Identity;

namespace Rebar.Saving
{
    public abstract class SaveBacking
    {

        /// <summary>
        /// Invoked during Synchronize when a sync has successfully synchronized data. The args are not used.
        /// </summary>
        public event EventHandler<SyncSucceededEventArgs> SyncSucceeded;
        /// <summary>
        /// Invoked during Synchronize when a sync has failed, either due to a comunication error with Cognito or because the user declined a Conflict resolution. The args are not used.
        /// </summary>
        public event EventHandler<SyncFailedEventArgs> SyncFailed;
    
        /// <summary>
        /// The handler for conflict resolution, or null.
        /// 
        /// Whenever Synchronize is invoked, if this is not null, it will be informed of any Identities that conflice with the current one before the sync is allowed to proceed.
        /// 
        /// Will invoke either SwtichAndCombine, SwitchAndDiscard, or Cancel.
        /// </summary>
        public ConflictHandler ConflictHandler { get; set; }

        protected void OnSyncSucceeded(SyncSucceededEventArgs args)
        {
            if (SyncSucceeded != null)
                SyncSucceeded(this, args);
        }

        protected void OnSyncFailed(SyncFailedEventArgs args)
        {
            if (SyncFailed != null)
                SyncFailed(this, args);
        }

        public abstract void RemoveIdentityProvider(IdentityProvider provider);

        /// <summary>
        /// Called on startup to register this object for synchronization, and then any time an identity provider completes authentication.
        /// </summary>
        /// <param name="provider">The registering identity provider.</param>
        public abstract void AddIdentityProvider(IdentityProvider provider);

        public abstract int ProviderCount { get; }

        /// <summary>
        /// Wipes local data without changing anything on the server. Will resync with server on next call to GetData.
        /// </summary>
        public abstract void WipeData();
        
        /// <summary>
        /// Get the current local data, including the latest data identifier if we support it.
        /// </summary>
        /// <returns>The complete data string.</returns>
        public abstract string GetData();

        /// <summary>
        /// Put data, including a dataIdentifier. If we are unable to guarantee
        /// that the identifiers match, we will simply go ahead and put the new
        /// version. However, we will start syncing, and, since the last known
        /// identifier will not match the current identifier, we will end up
        /// pulling the data again and passing it up to the identifier handler.
        /// This object should be prepared for that.
        /// </summary>
        /// <param name="toWrite">The complete data string to store.</param>
        public abstract void PutData(string toWrite);

        /// <summary>
        /// Call to invoke Synchronize if we use it, or something comparable if we do not.
        /// </summary>
        public abstract bool CanSync { get; }
        public abstract void Synchronize(bool wait);

        public abstract bool HasUnsynchronizedData { get; }

        public static void DebugLog(string message)
        {
        }

        public abstract bool Supported { get; }
        public abstract bool SupportsSyncing { get; }
    }

    public class SyncSucceededEventArgs : EventArgs
    {
    }

    public class SyncFailedEventArgs : EventArgs
    {

    }
}
