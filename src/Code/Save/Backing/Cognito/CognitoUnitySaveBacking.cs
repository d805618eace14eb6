/*
 * Stores the whole save as one string record in one Cognito Sync dataset, where both the dataset
 * and the record are named Main. The constructor builds credentials and a sync manager in USEast1
 * and opens the dataset. If that open yields null, most public members return early with a fixed
 * default. Identity providers add logins to the shared credentials, and CanSync needs those
 * logins. Sync conflicts and dataset merges both go through the inherited ConflictHandler. The
 * SDK's success and failure callbacks are forwarded to OnSyncSucceeded and OnSyncFailed on the
 * Unity main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Config;
using Rebar.Util;
using Rebar.Identity;
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.CognitoSync.SyncManager;

namespace Rebar.Saving {
	public class CognitoUnitySaveBacking : SaveBacking {
		private const string MainDatasetName = "Main";
		private const string MainRecordName = "Main";
		/// <summary>
		/// This is the most time SynchronizeAndWait blocks; the timeout log divides it by 1000 and
		/// prints 12 seconds.
		/// </summary>
		private const int SyncOnExitTimeoutMillis = 12 * 1000;

		private Dataset dataset;
		private CognitoAWSCredentials credentials;
		private CognitoSyncManager syncManager;
		private bool CognitoSupported;

		/// <summary>
		/// The pool ID goes straight into the credentials. If OpenOrCreateDataset returns null, no
		/// handlers are attached and CognitoSupported stays false.
		/// </summary>
		public CognitoUnitySaveBacking(string poolID) {
			credentials = new CognitoAWSCredentials(poolID, RegionEndpoint.USEast1);
			syncManager = new CognitoSyncManager(credentials, new Amazon.CognitoSync.AmazonCognitoSyncConfig { RegionEndpoint = RegionEndpoint.USEast1});
			dataset = syncManager.OpenOrCreateDataset(MainDatasetName);
			CognitoSupported = (dataset != null);
			if (dataset == null) {
				CognitoSupported = false;
				return;
			}
			// The conflict and merge handlers are single-slot assignments. Success and failure use
			// += so that SynchronizeAndWait can add and remove its own handlers next to these.
			dataset.OnSyncConflict = HandleConflict;
			dataset.OnDatasetMerged = HandleDatasetMerged;
			dataset.OnSyncSuccess += CognitoSyncSucceeded;
			dataset.OnSyncFailure += CognitoSyncFailed;
		}

		public override bool Supported { get { return CognitoSupported; }}

		public override bool SupportsSyncing {
			get {
				return true;
			}
		}

		public override void RemoveIdentityProvider(IdentityProvider provider) {
			if (!CognitoSupported) {
				return;
			}
			// Removes the login keyed by ProviderKey; no token is needed to do so.
			credentials.RemoveLogin(provider.ProviderKey);
		}

		public override void AddIdentityProvider(IdentityProvider provider) {
			if (!CognitoSupported) {
				return;
			}
			string token = provider.Token;
			// A provider with no token is ignored, so it never counts toward LoginsCount or toward
			// CanSync.
			if (!String.IsNullOrEmpty(token)) {
				credentials.AddLogin(provider.ProviderKey, token);
				// Get the Cognito IdentityId if this is the first time through.
				// It may be null.
				if (credentials.LoginsCount == 1)
				{
					// The identity ID is fetched only when this is the first login on the
					// credentials. The result is just logged here, while CanSync later needs a
					// cached identity ID.
					credentials.GetIdentityIdAsync(
						(result) => {
							SaveBacking.DebugLog("GetIdentityIdAsync finished: " + result);
					});
				}
			}
		}

		public override int ProviderCount {
			get {
				if (!CognitoSupported) {
					return 0;
				}
				return credentials.LoginsCount;
			}
		}

		public override void WipeData() {
			if (!CognitoSupported) {
				return;
			}
			// Clears the sync manager's local data first, then clears the credentials.
			syncManager.WipeData(true);
			credentials.Clear();
		}

		public override string GetData() {
			if (!CognitoSupported) {
				// Returns an empty string rather than null when Cognito isn't available.
				return string.Empty;
			}
			var data = dataset.Get(MainRecordName);
			return data;
		}

		public override void PutData(string toWrite) {
			if (!CognitoSupported) {
				return;
			}
			// Writes only to the local copy; the value goes up on the next Synchronize, and until
			// then HasUnsynchronizedData can report it.
			dataset.Put(MainRecordName, toWrite);
		}

		/// <summary>
		/// Syncing needs all three: an open dataset, at least one login, and a non-empty cached
		/// identity ID. Only the last failing check logs a reason.
		/// </summary>
		public override bool CanSync {
			get {
				if (!CognitoSupported) {
					return false;
				}
				if (credentials.LoginsCount == 0) {
					return false;
				}
				if (String.IsNullOrEmpty(credentials.GetCachedIdentityId())) {
					SaveBacking.DebugLog("Cannot synchronize: no credentials");
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Opens a second handle to Main, deletes it, and synchronises so the deletion reaches the
		/// server. The using block disposes only that handle; the dataset field is left as it is.
		/// </summary>
		public void DeleteMainDataset()
		{
			if (!CognitoSupported) {
				return;
			}
			using (var copy = syncManager.OpenOrCreateDataset(MainDatasetName)){
				if(copy != null){
					copy.Delete();
					copy.Synchronize();
					SaveBacking.DebugLog("Main dataset deleted");
				} else {
					SaveBacking.DebugLog("Unable to open dataset Main");
				}
			}
		}

		public override void Synchronize(bool wait) {
			if (!CognitoSupported) {
				return;
			}
			// With wait true, the calling thread blocks for up to 12 seconds. With wait false, the
			// call returns at once and the outcome arrives through the sync events.
			if (wait) {
				SynchronizeAndWait();
			} else {
				dataset.Synchronize();
			}
		}

		/// <summary>
		/// Returning false cancels the sync, and returning true after Resolve lets it go on. Only
		/// the first conflict is handled, and only when it is for the Main record in the Main
		/// dataset.
		/// </summary>
		private bool HandleConflict(Dataset dataset, List<SyncConflict> conflicts) {
			if (conflicts.Count == 0) {
				UnityEngine.Debug.LogError("Got a conflict without any conflicts. Canceling sync.");
				return false;
			}
			if (conflicts.Count > 1) {
				UnityEngine.Debug.LogWarning("Expected at most 1 conflict, but got " + conflicts.Count +
				                             ". Only handling the first one...");
			}

			var conflict = conflicts [0];
			var metadata = dataset.Metadata;
			var datasetName = MainDatasetName;
			// When metadata is missing, the name falls back to Main, so the name check below can
			// still pass.
			if (metadata == null) {
				SaveBacking.DebugLog("Conflicting dataset has no metadata.");
			} else {
				datasetName = metadata.DatasetName;
			}
			var recordName = conflict.Key;
			long localSyncCount = conflict.LocalRecord.SyncCount;
			long remoteSyncCount = conflict.RemoteRecord.SyncCount;
			SaveBacking.DebugLog("HandleConflict: Dataset name = " + datasetName + "; record key = " + recordName + "; local record sync count = " + localSyncCount + "; remote record sync count = " + remoteSyncCount);
			if (recordName != MainRecordName || datasetName != MainDatasetName) {
				UnityEngine.Debug.LogWarning("Conflict in unexpected data: dataset name: " + datasetName + "; recordName: " + recordName);
				return false;
			} else {

				// The third argument tags the remote side with its sync count; for example, a
				// remote SyncCount of 7 gives "sync:7".
				var resolution = ConflictHandler(conflict.LocalRecord.Value, conflict.RemoteRecord.Value, "sync:" + remoteSyncCount);
				if (resolution.Type == ConflictResolutionType.Cancel) {
					return false;
				}

				List<Record> resolvedRecords = new List<Record>();
				if (resolution.Type == ConflictResolutionType.Local) {
					// The save backing was modified in such a way as to pick the local record
					resolvedRecords.Add(conflict.ResolveWithLocalRecord());
				} else if (resolution.Type == ConflictResolutionType.Remote) {
					// The save backing was modified in such a way as to pick the remote record
					resolvedRecords.Add(conflict.ResolveWithRemoteRecord());
				} else {
					// NewData, or any type other than Cancel, Local and Remote, stores
					// resolution.NewData as the record's value.
					resolvedRecords.Add(conflict.ResolveWithValue(resolution.NewData));
				}
				dataset.Resolve(resolvedRecords);
				return true;
			}
		}

		/// <summary>
		/// Compares each merged-in source's Main value against the current destination value
		/// through ConflictHandler, then deletes that source. A Cancel for any source returns false
		/// at once, so that source and every later one stay undeleted.
		/// </summary>
		private bool HandleDatasetMerged(Dataset destinationDataset, List<string> sourceDatasetNames) {
			string destinationValue = destinationDataset.Get(MainRecordName);
			foreach (var sourceDatasetName in sourceDatasetNames) {
				using (var sourceDataset = syncManager.OpenOrCreateDataset(sourceDatasetName)) {
					string sourceValue = sourceDataset.Get(MainRecordName);
					var resolution = ConflictHandler(destinationValue, sourceValue, "record:" + sourceDatasetName);
					switch (resolution.Type) {
					case ConflictResolutionType.Cancel:
						return false;
					case ConflictResolutionType.Local:
						break;
					case ConflictResolutionType.Remote:
						destinationValue = sourceValue;
						destinationDataset.Put(MainRecordName, sourceValue);
						break;
					case ConflictResolutionType.NewData:
						destinationDataset.Put(MainRecordName, resolution.NewData);
						break;
					}
					// Reached for Local, Remote and NewData. The deletion is synchronised so that
					// it also reaches the server.
					sourceDataset.Delete();
					sourceDataset.Synchronize();
				}
			}
			return true;
		}

		private void CognitoSyncSucceeded(object sender, SyncSuccessEvent e) {
			SaveBacking.DebugLog("Cognito Sync succeeded");
			// Queued onto the Unity main thread so that OnSyncSucceeded listeners run there and
			// not on the SDK's calling thread.
			ThreadingUtil.Instance.RunOnUnityMainThread(() => {
					OnSyncSucceeded (new SyncSucceededEventArgs ());
			}, false);
		}

		private void CognitoSyncFailed(object sender, SyncFailureEvent e) {
			SaveBacking.DebugLog("Cognito Sync Failed: " + e.Exception);
			ThreadingUtil.Instance.RunOnUnityMainThread(() => {
					OnSyncFailed (new SyncFailedEventArgs());
			}, false);
		}

		/// <summary>
		/// Returns true when Cognito isn't available. Otherwise it returns true only when the Main
		/// record exists and has local changes not yet synced.
		/// </summary>
		public override bool HasUnsynchronizedData {
			get {
				if (!CognitoSupported) {
					return true;
				}

				var record = dataset.GetRecord(MainRecordName);
				return (record != null) && record.IsModified;
			}
		}

		private void SynchronizeAndWait() {
			if (!CognitoSupported) {
				return;
			}
			// Blocks until one of two temporary handlers fires or the timeout passes. Either
			// handler calls unsubscribe, which marks the sync finished, releases the wait and
			// detaches both handlers.
			var waitLock = new System.Threading.ManualResetEvent(false);
			// Both are declared as null first so the unsubscribe lambda can capture them before
			// they are assigned.
			EventHandler<SyncSuccessEvent> afterSync = null;
			EventHandler<SyncFailureEvent> afterFail = null;
			var finished = false;
			Action unsubscribe = () => {
				finished = true;
				waitLock.Set();
				dataset.OnSyncSuccess -= afterSync;
				dataset.OnSyncFailure -= afterFail;
			};

			afterSync = (object sender, SyncSuccessEvent e) => {
				unsubscribe();
			};
			afterFail = (object sender, SyncFailureEvent e) => {
				unsubscribe();
			};
			dataset.OnSyncSuccess += afterSync;
			dataset.OnSyncFailure += afterFail;
			dataset.Synchronize();
			// On timeout the handlers stay attached, and they detach themselves when that sync
			// ends.
			waitLock.WaitOne(SyncOnExitTimeoutMillis);
			if (!finished) {
				UnityEngine.Debug.LogError("Didn't finish syncing within " + (SyncOnExitTimeoutMillis / 1000) + " seconds; allowing app to terminate anyway.");
			}
		}

		/// <summary>
		/// Runs the blocking GetIdentityId on a new thread so the caller doesn't wait.
		/// CognitoIdentityID reads only the cached value, which may still be empty until that
		/// thread finishes.
		/// </summary>
		public void CacheCognitoIdentityID() {
			var thread = new System.Threading.Thread (() => {
				credentials.GetIdentityId ();
			});
			thread.Start ();
		}

		public string CognitoIdentityID {
			get {
				return credentials.GetCachedIdentityId();
			}
		}


		/// <summary>
		/// Check to see if the device time is more than 5 minutes different from our server time.
		/// </summary>
		/// <value><c>true</c> if the system clock definitely setting incorrectly; otherwise, <c>false</c>.</value>
		public static bool IsSystemClockDefinitelySetIncorrectly {
			// Returns false whenever there is no server time to compare with. For example, a
			// device at 12:07 and a server at 12:00 differ by 7 minutes, 7 > 5, so it returns true
			// and logs both times and the time source.
			get {
				if (!TimeUtil.HasServerTime) {
					return false;
				}
				var serverTime = TimeUtil.CurrentDate;
				var deviceTime = DateTime.UtcNow;
				var result = Math.Abs ((deviceTime - serverTime).TotalMinutes) > 5;
				if (result) {
					UnityEngine.Debug.Log("actualCurrentDate = " + serverTime);
					UnityEngine.Debug.Log("deviceDate = " + deviceTime);
					UnityEngine.Debug.Log("Time Source = " + TimeManager.Instance.AnySourceForTimestampType(Timestamp.TimestampType.ServerTime));
				}
				return result;
			}
		}
	}
}
