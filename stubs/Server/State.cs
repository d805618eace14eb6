// Stands in for the game's servers: what the server remembers between requests and runs (users, devices, app instances, uploaded game data, per-user inbox messages).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AldedexServer {

public sealed class DeviceRecord {
	public ulong UserID { get; set; }
	public Dictionary<string, ulong> AppInstances { get; set; } = new Dictionary<string, ulong>();
	public string PushToken { get; set; }
}

public sealed class GameDataRecord {
	public string Data { get; set; }
	public DateTime Expires { get; set; }
}

public sealed class ServerState {
	public ulong NextUserID { get; set; } = 100001;
	public ulong NextAppInstanceID { get; set; } = 500001;
	public int NextMessageID { get; set; } = 900001;
	public Dictionary<string, DeviceRecord> Devices { get; set; } = new Dictionary<string, DeviceRecord>();
	public Dictionary<string, GameDataRecord> GameData { get; set; } = new Dictionary<string, GameDataRecord>();
	public Dictionary<string, string> GameDataKeyByUser { get; set; } = new Dictionary<string, string>();
	public Dictionary<string, List<JsonObject>> Messages { get; set; } = new Dictionary<string, List<JsonObject>>();

	private string path;

	public static ServerState Load(string folder) {
		Directory.CreateDirectory(folder);
		string file = Path.Combine(folder, "state.json");
		ServerState state = File.Exists(file) ? JsonSerializer.Deserialize<ServerState>(File.ReadAllText(file)) : new ServerState();
		state.path = file;
		return state;
	}

	public void Save() {
		string temp = path + ".tmp";
		File.WriteAllText(temp, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
		File.Move(temp, path, true);
	}

	public DeviceRecord DeviceOf(ulong userID) {
		foreach (DeviceRecord device in Devices.Values) {
			if (device.UserID == userID) {
				return device;
			}
		}
		return null;
	}
}

}
