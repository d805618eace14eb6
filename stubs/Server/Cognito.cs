// Stands in for AWS Cognito (identities and Cognito Sync): the identity linked to each provider login, and each identity's datasets (records with sync counts), kept in cognito.json in the server's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Http;

namespace AldedexServer {

public sealed class CognitoRecord {
	public string Value { get; set; }
	public long SyncCount { get; set; }
}

public sealed class CognitoDataset {
	public long SyncCount { get; set; }
	public Dictionary<string, CognitoRecord> Records { get; set; } = new Dictionary<string, CognitoRecord>();
}

public sealed class CognitoState {
	public Dictionary<string, string> IdentityByLogin { get; set; } = new Dictionary<string, string>();
	public Dictionary<string, CognitoDataset> Datasets { get; set; } = new Dictionary<string, CognitoDataset>();
}

public sealed class CognitoService {
	private sealed class IdentityRequest {
		public string IdentityId { get; set; }
		public Dictionary<string, string> Logins { get; set; } = new Dictionary<string, string>();
	}

	private readonly object stateLock = new object();
	private readonly string path;
	private readonly CognitoState state;

	public CognitoService(string folder) {
		path = Path.Combine(folder, "cognito.json");
		state = File.Exists(path) ? JsonSerializer.Deserialize<CognitoState>(File.ReadAllText(path)) : new CognitoState();
	}

	// POST identity {IdentityId, Logins} -> {IdentityId, HoldsData}: the identity that a login is linked to; a new login is linked to the caller's identity.
	// GET, POST {Records} or DELETE datasets/<identity>/<dataset>: the dataset; a POST is refused (409) when a record's SyncCount is not the server's.
	public string Answer(string method, string route, byte[] body, out int status, out string summary) {
		status = StatusCodes.Status200OK;
		lock (stateLock) {
			if (method == "POST" && route == "identity") {
				IdentityRequest request = JsonSerializer.Deserialize<IdentityRequest>(body);
				string identity = request.Logins.Select(login => state.IdentityByLogin.GetValueOrDefault(login.Key + " " + login.Value)).FirstOrDefault(linked => linked != null) ?? request.IdentityId;
				foreach (KeyValuePair<string, string> login in request.Logins) {
					state.IdentityByLogin[login.Key + " " + login.Value] = identity;
				}
				bool holdsData = state.Datasets.Any(d => d.Key.StartsWith(identity + "/") && d.Value.Records.Count > 0);
				Save();
				summary = "identity " + identity + (holdsData ? " (holds data)" : "");
				return JsonSerializer.Serialize(new { IdentityId = identity, HoldsData = holdsData });
			}
			if (!route.StartsWith("datasets/")) {
				status = StatusCodes.Status404NotFound;
				summary = "nothing here";
				return "{}";
			}
			string key = route.Substring("datasets/".Length);
			CognitoDataset dataset = state.Datasets.GetValueOrDefault(key) ?? new CognitoDataset();
			if (method == "DELETE") {
				state.Datasets.Remove(key);
				Save();
				summary = "deleted " + key;
				return "{}";
			}
			if (method == "POST") {
				CognitoDataset changes = JsonSerializer.Deserialize<CognitoDataset>(body);
				if (changes.Records.Any(r => r.Value.SyncCount != (dataset.Records.GetValueOrDefault(r.Key)?.SyncCount ?? 0))) {
					status = StatusCodes.Status409Conflict;
					summary = key + " has changed since sync count " + dataset.SyncCount;
					return "{}";
				}
				dataset.SyncCount++;
				foreach (KeyValuePair<string, CognitoRecord> record in changes.Records) {
					dataset.Records[record.Key] = new CognitoRecord { Value = record.Value.Value, SyncCount = dataset.SyncCount };
				}
				state.Datasets[key] = dataset;
				Save();
			}
			summary = key + " at sync count " + dataset.SyncCount;
			return JsonSerializer.Serialize(dataset);
		}
	}

	private void Save() {
		string temp = path + ".tmp";
		File.WriteAllText(temp, JsonSerializer.Serialize(state, new JsonSerializerOptions { WriteIndented = true }));
		File.Move(temp, path, true);
	}
}

}
