// Stand-in for the AWS Cognito Unity SDK (credentials and sync): the identity id is kept in the data folder, one per install until a login is added, then the one that the server stand-in links to that login; datasets keep their records in the data folder and synchronize them with the server stand-in's /cognito endpoints (ALDEDEX_SERVER).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Amazon.CognitoSync.SyncManager;
using Newtonsoft.Json;
using UnityEngine;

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
		private class LinkedIdentity {
			public string IdentityId;
			public bool HoldsData;
		}

		private readonly Dictionary<string, string> logins = new Dictionary<string, string>();
		private string identityId;

		/// <summary>
		/// This stub ignores the identity pool id and region and only reloads an id saved in the
		/// data folder. The AWS SDK uses them to reach the Cognito Identity service.
		/// </summary>
		public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region) {
			if (File.Exists(IdentityFile)) {
				identityId = File.ReadAllText(IdentityFile);
			}
		}

		internal static string Folder { get { return Path.Combine(Application.persistentDataPath, "Cognito"); } }

		private static string IdentityFile { get { return Path.Combine(Folder, "identity"); } }

		public int LoginsCount { get { return logins.Count; } }

		public void AddLogin(string providerName, string token) {
			logins[providerName] = token;
		}

		public void RemoveLogin(string providerName) {
			logins.Remove(providerName);
		}

		public void Clear() {
			logins.Clear();
			identityId = null;
			File.Delete(IdentityFile);
		}

		/// <summary>
		/// When no id is cached, this stub creates and saves a random one. The AWS SDK returns no
		/// id until one has been fetched from the service.
		/// </summary>
		public string GetCachedIdentityId() {
			if (identityId == null) {
				SetIdentityId(Guid.NewGuid().ToString());
			}
			return identityId;
		}

		public string GetIdentityId() {
			string cached = GetCachedIdentityId();
			if (logins.Count == 0) {
				return cached;
			}
			LinkedIdentity linked = CognitoStore.Call<LinkedIdentity>(HttpMethod.Post, "identity", new { IdentityId = cached, Logins = logins });
			if (linked.IdentityId != cached) {
				CognitoStore.ChangeIdentity(cached, linked.IdentityId, linked.HoldsData);
				SetIdentityId(linked.IdentityId);
			}
			return identityId;
		}

		/// <summary>
		/// Here the work runs to completion and the callback fires before this returns, with a
		/// result that holds only an exception. The AWS SDK makes the request in the background and
		/// delivers the identity id in its result.
		/// </summary>
		public void GetIdentityIdAsync(AmazonCognitoIdentityCallback<string> callback) {
			var result = new AmazonCognitoIdentityResult<string>();
			try {
				GetIdentityId();
			} catch (Exception e) {
				result.Exception = e;
			}
			if (callback != null) {
				callback(result);
			}
		}

		private void SetIdentityId(string id) {
			Directory.CreateDirectory(Folder);
			File.WriteAllText(IdentityFile, id);
			identityId = id;
		}
	}
}

namespace Amazon.CognitoSync {
	public class AmazonCognitoSyncConfig {
		public RegionEndpoint RegionEndpoint { get; set; }
	}
}

namespace Amazon.CognitoSync.SyncManager {
	using Amazon.CognitoIdentity;

	internal static class CognitoStore {
		private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

		// The server stand-in's answer, or null when it refuses a change because a record's sync count is behind.
		internal static T Call<T>(HttpMethod method, string path, object body) where T : class {
			var request = new HttpRequestMessage(method, Engine.ServerUrl.TrimEnd('/') + "/cognito/" + path);
			if (body != null) {
				request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
			}
			using (HttpResponseMessage response = http.Send(request)) {
				if (response.StatusCode == HttpStatusCode.Conflict) {
					return null;
				}
				response.EnsureSuccessStatusCode();
				using (var reader = new StreamReader(response.Content.ReadAsStream())) {
					return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
				}
			}
		}

		// The install's datasets follow it to the login's identity; when that identity already holds data, they are kept beside its own as merged datasets named "<dataset>.<old identity>".
		internal static void ChangeIdentity(string oldId, string newId, bool holdsData) {
			string from = Path.Combine(CognitoAWSCredentials.Folder, oldId);
			string to = Path.Combine(CognitoAWSCredentials.Folder, newId);
			if (!Directory.Exists(from)) {
				return;
			}
			if (!holdsData && !Directory.Exists(to)) {
				Directory.Move(from, to);
				return;
			}
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from)) {
				File.Move(file, Path.Combine(to, Path.GetFileNameWithoutExtension(file) + "." + oldId + ".json"));
			}
			Directory.Delete(from);
		}
	}

	internal class DatasetState {
		public long SyncCount;
		public bool Deleted;
		public Dictionary<string, Record> Records = new Dictionary<string, Record>();
	}

	public class CognitoSyncManager {
		private readonly CognitoAWSCredentials credentials;

		/// <summary>
		/// This stub ignores the sync config.
		/// </summary>
		public CognitoSyncManager(CognitoAWSCredentials credentials, AmazonCognitoSyncConfig config) {
			this.credentials = credentials;
		}

		public Dataset OpenOrCreateDataset(string datasetName) {
			return new Dataset(credentials, datasetName);
		}

		public void WipeData(bool wipeCredentialsAndID) {
			if (Directory.Exists(CognitoAWSCredentials.Folder)) {
				foreach (string identity in Directory.GetDirectories(CognitoAWSCredentials.Folder)) {
					Directory.Delete(identity, true);
				}
			}
			if (wipeCredentialsAndID) {
				credentials.Clear();
			}
		}
	}

	public class Dataset : IDisposable {
		private const int PushAttempts = 3;

		public delegate bool SyncConflictDelegate(Dataset dataset, List<SyncConflict> conflicts);
		public delegate bool DatasetMergedDelegate(Dataset dataset, List<string> datasetNames);

		public SyncConflictDelegate OnSyncConflict;
		public DatasetMergedDelegate OnDatasetMerged;
		public event EventHandler<SyncSuccessEvent> OnSyncSuccess;
		public event EventHandler<SyncFailureEvent> OnSyncFailure;

		private readonly CognitoAWSCredentials credentials;
		private readonly string name;

		internal Dataset(CognitoAWSCredentials credentials, string name) {
			this.credentials = credentials;
			this.name = name;
		}

		/// <summary>
		/// Only the dataset name is filled in here. The SDK's metadata also reports values such as
		/// the record count and last modified date.
		/// </summary>
		public DatasetMetadata Metadata { get { return new DatasetMetadata { DatasetName = name }; } }

		private string FilePath { get { return Path.Combine(CognitoAWSCredentials.Folder, credentials.GetCachedIdentityId(), name + ".json"); } }

		public string Get(string key) {
			Record record = GetRecord(key);
			return record == null ? null : record.Value;
		}

		public Record GetRecord(string key) {
			Record record;
			Load().Records.TryGetValue(key, out record);
			return record;
		}

		public void Put(string key, string value) {
			DatasetState state = Load();
			Record old;
			state.Records.TryGetValue(key, out old);
			state.Records[key] = new Record { Key = key, Value = value, SyncCount = old == null ? 0 : old.SyncCount, IsModified = true };
			Store(state);
		}

		public void Delete() {
			Store(new DatasetState { Deleted = true });
		}

		public void Resolve(List<Record> remoteRecords) {
			DatasetState state = Load();
			foreach (Record record in remoteRecords) {
				state.Records[record.Key] = record;
			}
			Store(state);
		}

		public void Synchronize() {
			Exception failure = null;
			try {
				int attempts = 0;
				while (!SynchronizeOnce()) {
					if (++attempts == PushAttempts) {
						throw new InvalidOperationException("The dataset " + name + " kept changing on the server");
					}
				}
			} catch (Exception e) {
				failure = e;
			}
			if (failure == null && OnSyncSuccess != null) {
				OnSyncSuccess(this, new SyncSuccessEvent());
			} else if (failure != null && OnSyncFailure != null) {
				OnSyncFailure(this, new SyncFailureEvent { Exception = failure });
			}
		}

		// Remote changes come down, conflicts and merged datasets go to the handlers, then local changes go up; false when the server had moved on meanwhile.
		private bool SynchronizeOnce() {
			string path = "datasets/" + credentials.GetIdentityId() + "/" + name;
			DatasetState local = Load();
			if (local.Deleted) {
				CognitoStore.Call<DatasetState>(HttpMethod.Delete, path, null);
				File.Delete(FilePath);
				return true;
			}
			DatasetState remote = CognitoStore.Call<DatasetState>(HttpMethod.Get, path, null);
			var conflicts = new List<SyncConflict>();
			var updates = new List<Record>();
			foreach (KeyValuePair<string, Record> entry in remote.Records.Where(r => r.Value.SyncCount > local.SyncCount)) {
				Record mine;
				entry.Value.Key = entry.Key;
				if (local.Records.TryGetValue(entry.Key, out mine) && mine.IsModified && mine.Value != entry.Value.Value) {
					conflicts.Add(new SyncConflict { Key = entry.Key, LocalRecord = mine, RemoteRecord = entry.Value });
				} else {
					updates.Add(entry.Value);
				}
			}
			if (conflicts.Count > 0 && (OnSyncConflict == null || !OnSyncConflict(this, conflicts))) {
				throw new OperationCanceledException("Sync canceled on conflict for dataset " + name);
			}
			local = Load();
			foreach (Record record in updates) {
				local.Records[record.Key] = record;
			}
			local.SyncCount = remote.SyncCount;
			Store(local);

			string folder = Path.GetDirectoryName(FilePath);
			List<string> merged = Directory.Exists(folder) ? Directory.GetFiles(folder, name + ".*.json").Select(Path.GetFileNameWithoutExtension).ToList() : new List<string>();
			if (merged.Count > 0 && OnDatasetMerged != null && !OnDatasetMerged(this, merged)) {
				throw new OperationCanceledException("Sync canceled on merge for dataset " + name);
			}

			local = Load();
			Dictionary<string, Record> changes = local.Records.Where(r => r.Value.IsModified).ToDictionary(r => r.Key, r => r.Value);
			if (changes.Count == 0) {
				return true;
			}
			DatasetState pushed = CognitoStore.Call<DatasetState>(HttpMethod.Post, path, new DatasetState { Records = changes });
			if (pushed == null) {
				return false;
			}
			foreach (string key in changes.Keys) {
				local.Records[key] = new Record { Key = key, Value = pushed.Records[key].Value, SyncCount = pushed.Records[key].SyncCount };
			}
			local.SyncCount = pushed.SyncCount;
			Store(local);
			return true;
		}

		private DatasetState Load() {
			return File.Exists(FilePath) ? JsonConvert.DeserializeObject<DatasetState>(File.ReadAllText(FilePath)) : new DatasetState();
		}

		private void Store(DatasetState state) {
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(state));
		}

		public void Dispose() {
		}
	}

	public class DatasetMetadata {
		public string DatasetName { get; internal set; }
	}

	public class Record {
		[JsonProperty]
		public string Key { get; internal set; }
		[JsonProperty]
		public string Value { get; internal set; }
		[JsonProperty]
		public long SyncCount { get; internal set; }
		[JsonProperty]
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
