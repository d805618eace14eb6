// Stand-in for the AWS Cognito Unity SDK (credentials and sync): Cognito is not available here, so no dataset opens and the save manager uses its local backing.
using System;
using System.Collections.Generic;

namespace Amazon {
	public class RegionEndpoint {
		public static readonly RegionEndpoint USEast1 = new RegionEndpoint();
	}
}

namespace Amazon.CognitoIdentity {
	public class AmazonCognitoIdentityResult<TResponse> {
		public Exception Exception { get; internal set; }
	}

	public class CognitoAWSCredentials {
		private readonly Dictionary<string, string> logins = new Dictionary<string, string>();

		public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region) {
		}

		public int LoginsCount { get { return logins.Count; } }

		public void AddLogin(string providerName, string token) {
			logins[providerName] = token;
		}

		public void RemoveLogin(string providerName) {
			logins.Remove(providerName);
		}

		public void Clear() {
			logins.Clear();
		}

		public string GetCachedIdentityId() {
			return null;
		}

		public string GetIdentityId() {
			return null;
		}

		public void GetIdentityIdAsync(AmazonCognitoIdentityCallback<string> callback) {
			if (callback != null) {
				callback(new AmazonCognitoIdentityResult<string> { Exception = new NotSupportedException("Cognito is not available") });
			}
		}
	}
}

namespace Amazon.CognitoSync {
	public class AmazonCognitoSyncConfig {
		public RegionEndpoint RegionEndpoint { get; set; }
	}
}

namespace Amazon.CognitoSync.SyncManager {
	public class CognitoSyncManager {
		public CognitoSyncManager(Amazon.CognitoIdentity.CognitoAWSCredentials credentials, AmazonCognitoSyncConfig config) {
		}

		public Dataset OpenOrCreateDataset(string datasetName) {
			return null;
		}

		public void WipeData(bool wipeCredentialsAndID) {
		}
	}

	public class Dataset : IDisposable {
		public delegate bool SyncConflictDelegate(Dataset dataset, List<SyncConflict> conflicts);
		public delegate bool DatasetMergedDelegate(Dataset dataset, List<string> datasetNames);

		public SyncConflictDelegate OnSyncConflict;
		public DatasetMergedDelegate OnDatasetMerged;
		public event EventHandler<SyncSuccessEvent> OnSyncSuccess;
		public event EventHandler<SyncFailureEvent> OnSyncFailure;

		internal Dataset() {
		}

		public DatasetMetadata Metadata { get { return null; } }

		public string Get(string key) {
			return null;
		}

		public Record GetRecord(string key) {
			return null;
		}

		public void Put(string key, string value) {
		}

		public void Delete() {
		}

		public void Resolve(List<Record> remoteRecords) {
		}

		public void Synchronize() {
		}

		public void Dispose() {
		}
	}

	public class DatasetMetadata {
		public string DatasetName { get; internal set; }
	}

	public class Record {
		public string Key { get; internal set; }
		public string Value { get; internal set; }
		public long SyncCount { get; internal set; }
		public bool IsModified { get; internal set; }
	}

	public class SyncConflict {
		public string Key { get; internal set; }
		public Record LocalRecord { get; internal set; }
		public Record RemoteRecord { get; internal set; }

		public Record ResolveWithLocalRecord() {
			return ResolveWithValue(LocalRecord.Value);
		}

		public Record ResolveWithRemoteRecord() {
			return ResolveWithValue(RemoteRecord.Value);
		}

		public Record ResolveWithValue(string value) {
			return new Record { Key = Key, Value = value, SyncCount = RemoteRecord.SyncCount, IsModified = true };
		}
	}

	public class SyncSuccessEvent : EventArgs {
	}

	public class SyncFailureEvent : EventArgs {
		public Exception Exception { get; internal set; }
	}
}
