// Stands in for the game's servers: Sauron's session control, app config, inbox, house ads, game-data transfer and content tokens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AldedexServer {

public sealed class SauronService {
	private const byte CodeError = 1;
	private const byte CodeUserID = 2;
	private const byte CodeAppInstanceID = 3;
	private const byte CodeAppConfig = 4;
	private const byte CodeCurrentTime = 5;
	private const byte CodeSNSResult = 7;
	private const byte CodeGameData = 2;

	private readonly object stateLock = new object();
	private readonly ServerState state;
	private readonly JsonObject serverFile;
	private readonly Configurations configurations;
	private readonly Settings settings;

	public SauronService(ServerState state, JsonObject serverFile, Configurations configurations, Settings settings) {
		this.state = state;
		this.serverFile = serverFile;
		this.configurations = configurations;
		this.settings = settings;
	}

	private sealed class Caller {
		public DeviceRecord Device;
		public ulong AppInstanceID;
	}

	// POST /sessionControl: gzip{ i64 clientMillis, params, u8 0 } -> gzip of records.
	public byte[] SessionControl(byte[] request, out string summary) {
		ResponseRecords records = new ResponseRecords();
		try {
			SauronFrame frame = SauronFrame.Parse(request);
			frame.Body.ReadLong();
			Dictionary<string, string> parameters = frame.ReadParameters();
			string appID = parameters.GetValueOrDefault("appID");
			if (string.IsNullOrEmpty(appID)) {
				records.Add(CodeError, w => w.WriteUTF("No appID in request"));
				summary = "no appID";
			} else {
				string snsResult = null;
				Caller caller;
				lock (stateLock) {
					caller = Identify(parameters, appID);
					snsResult = UpdatePushToken(caller.Device, parameters);
					state.Save();
				}
				records.Add(CodeUserID, w => w.WriteUnsignedLong(caller.Device.UserID));
				records.Add(CodeAppInstanceID, w => w.WriteUnsignedLong(caller.AppInstanceID));
				long configID = 0;
				if (parameters.GetValueOrDefault("needAppConfig") == "true") {
					byte[] plist = BinaryPlist.Write(AppConfig(parameters.GetValueOrDefault("version")));
					configID = (Crc32.Compute(plist) & 0x7FFFFFFF) | 1;
					byte[] encrypted = Encrypt(Gzip.CompressToBlockMultiple(plist, 16), settings.EncryptionKey);
					records.Add(CodeAppConfig, w => {
						w.WriteUnsignedInt(configID);
						w.Write(encrypted);
					});
				}
				records.Add(CodeCurrentTime, w => w.WriteLong(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
				if (snsResult != null) {
					records.Add(CodeSNSResult, w => w.WriteUTF(snsResult));
				}
				summary = "user " + caller.Device.UserID + ", app instance " + caller.AppInstanceID + (configID != 0 ? ", config " + configID : "") + (snsResult != null ? ", push " + snsResult : "");
			}
		} catch (Exception ex) when (ex is IOException || ex is InvalidDataException) {
			records.Add(CodeError, w => w.WriteUTF("Bad request: " + ex.Message));
			summary = "bad request: " + ex.Message;
		}
		return Gzip.Compress(records.Finish());
	}

	private Caller Identify(Dictionary<string, string> parameters, string appID) {
		string deviceUID = parameters.GetValueOrDefault("deviceUID");
		string deviceKey = null;
		if (!string.IsNullOrEmpty(deviceUID) && deviceUID != "optout") {
			deviceKey = "device:" + deviceUID;
		} else if (!string.IsNullOrEmpty(parameters.GetValueOrDefault("systemID"))) {
			deviceKey = "system:" + parameters["systemID"];
		}
		DeviceRecord device = null;
		ulong userID;
		if (ulong.TryParse(parameters.GetValueOrDefault("userID"), out userID)) {
			device = state.DeviceOf(userID);
		}
		if (device == null && deviceKey != null) {
			state.Devices.TryGetValue(deviceKey, out device);
		}
		if (device == null) {
			device = new DeviceRecord { UserID = state.NextUserID++ };
			state.Devices[deviceKey ?? "user:" + device.UserID] = device;
		}
		ulong appInstanceID;
		if (!device.AppInstances.TryGetValue(appID, out appInstanceID)) {
			appInstanceID = state.NextAppInstanceID++;
			device.AppInstances[appID] = appInstanceID;
		}
		return new Caller { Device = device, AppInstanceID = appInstanceID };
	}

	private static string UpdatePushToken(DeviceRecord device, Dictionary<string, string> parameters) {
		string token;
		if (parameters.TryGetValue("registerSNSWithToken", out token)) {
			if (string.IsNullOrEmpty(token)) {
				return "Empty push token";
			}
			device.PushToken = token;
			return "success";
		}
		if (parameters.GetValueOrDefault("unregisterSNS") == "true") {
			device.PushToken = null;
			return "success";
		}
		return null;
	}

	// The app config: the shipped one, its configuration revision from the configuration files, and `expired` when the setting or the server file's expiredVersions asks for it.
	private List<KeyValuePair<string, object>> AppConfig(string version) {
		List<KeyValuePair<string, object>> root = (List<KeyValuePair<string, object>>)ToPlist(serverFile["appConfig"]);
		List<KeyValuePair<string, object>> app = Child(root, "app");
		int revision = configurations.LatestRevision("tacklebox");
		if (revision > 0) {
			Set(app, "configuration", new List<KeyValuePair<string, object>> {
				new KeyValuePair<string, object>("revision", (long)revision),
				new KeyValuePair<string, object>("url", "https://config.example/configuration/" + Configurations.FileName("tacklebox", revision)),
			});
		}
		string expiry = settings.Expired ?? (string)serverFile["expiredVersions"]?[version ?? ""];
		if (expiry != null) {
			List<KeyValuePair<string, object>> expired = Child(root, "expired");
			Set(expired, "critical", expiry == "critical");
		}
		return root;
	}

	private static List<KeyValuePair<string, object>> Child(List<KeyValuePair<string, object>> dict, string key) {
		foreach (KeyValuePair<string, object> pair in dict) {
			if (pair.Key == key && pair.Value is List<KeyValuePair<string, object>> child) {
				return child;
			}
		}
		List<KeyValuePair<string, object>> created = new List<KeyValuePair<string, object>>();
		Set(dict, key, created);
		return created;
	}

	private static void Set(List<KeyValuePair<string, object>> dict, string key, object value) {
		dict.RemoveAll(pair => pair.Key == key);
		dict.Add(new KeyValuePair<string, object>(key, value));
	}

	private static object ToPlist(JsonNode node) {
		switch (node) {
		case JsonObject obj:
			List<KeyValuePair<string, object>> dict = new List<KeyValuePair<string, object>>();
			foreach (KeyValuePair<string, JsonNode> pair in obj) {
				if (pair.Value != null) {
					dict.Add(new KeyValuePair<string, object>(pair.Key, ToPlist(pair.Value)));
				}
			}
			return dict;
		case JsonArray array:
			List<object> list = new List<object>();
			foreach (JsonNode item in array) {
				if (item != null) {
					list.Add(ToPlist(item));
				}
			}
			return list;
		default:
			JsonElement value = node.GetValue<JsonElement>();
			switch (value.ValueKind) {
			case JsonValueKind.String:
				return value.GetString();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			case JsonValueKind.Number:
				return value.TryGetInt64(out long integer) ? (object)integer : value.GetDouble();
			default:
				throw new InvalidDataException("No plist form for JSON " + value.ValueKind);
			}
		}
	}

	// The cipher EncryptionUtil.DecryptThenDecompressData undoes: AES-ECB, key MD5(UTF-8 key), no padding.
	private static byte[] Encrypt(byte[] data, string key) {
		using (Aes aes = Aes.Create()) {
			aes.Key = MD5.HashData(Encoding.UTF8.GetBytes(key));
			return aes.EncryptEcb(data, PaddingMode.None);
		}
	}

	// POST /inbox: the shipped messages and this user's own, as {"messages": [...]}.
	public string Inbox(byte[] request, out string summary) {
		Dictionary<string, string> parameters;
		if (!TryReadListRequest(request, out parameters, out string error)) {
			summary = error;
			return ErrorJson(error);
		}
		JsonArray messages = new JsonArray();
		foreach (JsonNode message in serverFile["inbox"]?.AsArray() ?? new JsonArray()) {
			messages.Add(WithDate(message.DeepClone().AsObject()));
		}
		lock (stateLock) {
			DeviceRecord device = KnownDevice(parameters);
			List<JsonObject> own;
			if (device != null && state.Messages.TryGetValue(device.UserID.ToString(), out own)) {
				foreach (JsonObject message in own) {
					messages.Add(message.DeepClone());
				}
			}
		}
		summary = messages.Count + " messages";
		return new JsonObject { ["messages"] = messages }.ToJsonString();
	}

	private static JsonObject WithDate(JsonObject message) {
		if (!message.ContainsKey("messageDate")) {
			message["messageDate"] = DateTime.UtcNow.ToString("yyyy-MM-dd");
		}
		return message;
	}

	// POST /ad: the house ads of the requested ad point, as {"ads": [...]}.
	public string Ads(byte[] request, out string summary) {
		Dictionary<string, string> parameters;
		if (!TryReadListRequest(request, out parameters, out string error)) {
			summary = error;
			return ErrorJson(error);
		}
		string adPoint = parameters.GetValueOrDefault("adPoint");
		if (string.IsNullOrEmpty(adPoint)) {
			summary = "no adPoint";
			return ErrorJson("No adPoint in request");
		}
		JsonArray ads = new JsonArray();
		foreach (JsonNode ad in serverFile["ads"]?.AsArray() ?? new JsonArray()) {
			JsonArray points = ad["adPoints"]?.AsArray();
			bool matches = points == null;
			if (points != null) {
				foreach (JsonNode point in points) {
					matches |= (string)point == adPoint;
				}
			}
			if (matches) {
				JsonObject copy = ad.DeepClone().AsObject();
				copy.Remove("adPoints");
				ads.Add(copy);
			}
		}
		summary = ads.Count + " ads for " + adPoint;
		return new JsonObject { ["ads"] = ads }.ToJsonString();
	}

	private static bool TryReadListRequest(byte[] request, out Dictionary<string, string> parameters, out string error) {
		try {
			parameters = SauronFrame.Parse(request).ReadParameters();
			error = null;
			return true;
		} catch (Exception ex) when (ex is IOException || ex is InvalidDataException) {
			parameters = null;
			error = "Bad request: " + ex.Message;
			return false;
		}
	}

	private DeviceRecord KnownDevice(Dictionary<string, string> parameters) {
		ulong userID;
		if (ulong.TryParse(parameters.GetValueOrDefault("userID"), out userID)) {
			return state.DeviceOf(userID);
		}
		return null;
	}

	// POST /uploadGameData: gzip{ [flag pairs] params, i32 length, data } -> {"result":"ok","gameDataKey":...} or {"error":...}.
	public string UploadGameData(byte[] request, out string summary) {
		Dictionary<string, string> parameters;
		byte[] data;
		try {
			SauronFrame frame = SauronFrame.Parse(request);
			parameters = frame.ReadParameters();
			int length = frame.Body.ReadInt();
			if (length < 0) {
				throw new InvalidDataException("Negative data length");
			}
			data = frame.Body.ReadFully(length);
		} catch (Exception ex) when (ex is IOException || ex is InvalidDataException) {
			summary = "bad request: " + ex.Message;
			return ErrorJson("Bad request: " + ex.Message);
		}
		lock (stateLock) {
			DeviceRecord device = KnownDevice(parameters);
			if (device == null) {
				summary = "unknown user";
				return ErrorJson("Unknown user; a session must come first");
			}
			string userKey = device.UserID.ToString();
			string key;
			if (parameters.GetValueOrDefault("dontReplaceData") == "true" || !state.GameDataKeyByUser.TryGetValue(userKey, out key)) {
				key = NewKey();
			}
			TimeSpan lifetime = parameters.GetValueOrDefault("shortExpirationDate") == "true" ? TimeSpan.FromDays(1) : TimeSpan.FromDays(30);
			state.GameData[key] = new GameDataRecord { Data = Convert.ToBase64String(data), Expires = DateTime.UtcNow + lifetime };
			state.GameDataKeyByUser[userKey] = key;
			string recoveryURL = string.Format((string)serverFile["recoveryURLFormat"] ?? "{0}", key);
			if (parameters.GetValueOrDefault("sendRecoveryLink") == "true") {
				AddMessage(userKey, "Your game data", "Open this message on the device where you want your game back.", "OpenURL:" + recoveryURL, "Recover");
			}
			state.Save();
			summary = data.Length + " bytes under " + key;
			return new JsonObject { ["result"] = "ok", ["gameDataKey"] = key, ["recoveryURL"] = recoveryURL }.ToJsonString();
		}
	}

	private void AddMessage(string userKey, string title, string text, string appAction, string buttonTitle) {
		if (!state.Messages.ContainsKey(userKey)) {
			state.Messages[userKey] = new List<JsonObject>();
		}
		state.Messages[userKey].Add(new JsonObject {
			["messageID"] = state.NextMessageID++,
			["messageDate"] = DateTime.UtcNow.ToString("yyyy-MM-dd"),
			["title"] = title,
			["messageText"] = text,
			["appAction"] = appAction,
			["buttonTitle"] = buttonTitle,
		});
	}

	private static string NewKey() {
		return Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
	}

	// POST /downloadGameData: gzip{ "gameDataKey"=key, params } -> records (plain): 2 the data, or 1 an error.
	public byte[] DownloadGameData(byte[] request, out string summary) {
		ResponseRecords records = new ResponseRecords();
		try {
			Dictionary<string, string> parameters = SauronFrame.Parse(request).ReadParameters();
			string key = parameters.GetValueOrDefault("gameDataKey");
			GameDataRecord record = null;
			lock (stateLock) {
				if (!string.IsNullOrEmpty(key)) {
					state.GameData.TryGetValue(key, out record);
				}
			}
			if (record == null) {
				records.Add(CodeError, w => w.WriteUTF("No game data for key " + key));
				summary = "no data for " + key;
			} else if (record.Expires < DateTime.UtcNow) {
				records.Add(CodeError, w => w.WriteUTF("Game data for key " + key + " expired"));
				summary = "expired " + key;
			} else {
				byte[] data = Convert.FromBase64String(record.Data);
				records.Add(CodeGameData, w => w.Write(data));
				summary = data.Length + " bytes for " + key;
			}
		} catch (Exception ex) when (ex is IOException || ex is InvalidDataException) {
			records.Add(CodeError, w => w.WriteUTF("Bad request: " + ex.Message));
			summary = "bad request: " + ex.Message;
		}
		return records.Finish();
	}

	public static string ErrorJson(string error) {
		return new JsonObject { ["error"] = error }.ToJsonString();
	}
}

}
