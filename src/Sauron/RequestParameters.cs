/*
 * Builds the key/value parameters sent to the server and keeps a server-assigned user ID and app
 * config ID across launches. The static constructor creates the single instance, which loads the
 * saved IDs from a checksummed file and subscribes to session-control responses. ServerResponse
 * stores new IDs and rewrites the file when a response carries all of them. GetParametersForServer
 * merges device IDs, save-game identity, the user's categories, app and device details and custom
 * parameters into a caller's dictionary. WriteParametersToStream serializes that result as UTF
 * key/value pairs.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Rebar;
using Rebar.Util;

namespace Rebar.Sauron {
	
public class RequestParameters {
	private const string savedInfoFile = "RequestParameters.csd";
	private const int dataVersion1 = 1;
	
	public ulong UserID { get; private set; }
	public long AppConfigID { get; private set; }
	public string UserCategory { get; set; }
	public UserSizeCategory IAPCategory { get; set; }
	public UserSizeCategory OfferwallCategory { get; set; }
	public UserSizeCategory AdCategory { get; set; }
	public UserSizeCategory SocialCategory { get; set; }
	
	public string CheaterType { get; set; }
	public int? PrimaryCurrencyLevel { get; set; }
	public int? SecondaryCurrencyLevel { get; set; }
	
	private Dictionary<string, string> customParams;
	
	private RequestParameters() {
		Instance = this;
		LoadInfoFromFile();
		// ServerResponse runs on every "SessionControlResponseNotification", so UserID and
		// AppConfigID can change after startup.
		NotificationCenter.DefaultCenter.AddObserver(new NotificationCenter.NotificationHandler(ServerResponse), "SessionControlResponseNotification", null, false);
	}
	
	public static RequestParameters Instance { get; private set; }
	
	/// <summary>
	/// Runs once, on first use of the type; the constructor assigns Instance itself, so the new
	/// object is not discarded.
	/// </summary>
	static RequestParameters() {
		new RequestParameters();
	}

	/// <summary>
	/// With no custom parameters yet, the caller's dictionary object is kept by reference, not
	/// copied, so later changes to it by the caller show up here. Otherwise each entry is merged in
	/// with Put. A null argument is ignored.
	/// </summary>
	public void SetParameters(Dictionary<string, string> parameters) {
		if (customParams == null) {
			customParams = parameters;
		} else if (parameters != null) {
			foreach(string key in parameters.Keys) {
				customParams.Put(key, parameters[key]);
			}
		}
	}
	
	public void SetParameter(string key, string value) {
		if (customParams == null) {
			customParams = new Dictionary<string, string>();
		}
		customParams.Put(key, value);
	}

	/// <summary>
	/// Returns early and adds nothing if AppName is null. Custom parameters are added last, after
	/// every built-in key.
	/// </summary>
	public void GetParametersForServer(bool requestAppConfig, Dictionary<string, string> parameters, AppInstanceManager manager, bool addPushParameters) {
		if (manager.AppVariation.AppName == null) {
			Log.TagW("RequestParameters", "AppVariation not initialized before trying to add parameters. Not adding any parameters for server.");
			return;
		}
		
		if (TestDevice.IsTestDevice()) {
			parameters.Put("testDevice", "true");;
		}
		
		foreach(KeyValuePair<string, string> entry in DeviceUID.GetAllDeviceIDs()) {
			if (!string.IsNullOrEmpty(entry.Value)) {
				parameters.Put(entry.Key, entry.Value);
			}
		}

		Saving.AbstractSaveManager saveManager = Saving.AbstractSaveManager.AbstractInstance;
		if (saveManager != null) {
			Saving.ISaveGameBase saveGame = saveManager.CurrentSaveGameBase;
			if (saveGame != null) {
				if (!String.IsNullOrEmpty(saveGame.Identity.ID)) {
					// Sent as "provider:id", and only when the save game has a non-empty identity
					// ID.
					parameters.Put("loginID", saveGame.Identity.Provider + ":" + saveGame.Identity.ID);
				}
			}
			Saving.CognitoUnitySaveBacking cognitoSavingBacking = saveManager.Backing as Saving.CognitoUnitySaveBacking;
			if (cognitoSavingBacking != null && cognitoSavingBacking.CanSync) {
				parameters.Put("cognitoID", cognitoSavingBacking.CognitoIdentityID);
			}
		}
		
		if (UserID != 0) {
			parameters.Put("userID", UserID.ToString());
		}
		
		if (!String.IsNullOrEmpty(UserCategory)) {
			parameters["userCategory"] = UserCategory;
		}
		
		// Each category is sent as its lowercased enum member name and is left out when it is
		// None.
		if (IAPCategory != UserSizeCategory.None) {
			parameters["iapCategory"] = IAPCategory.ToString().ToLower();
		}
		if (OfferwallCategory != UserSizeCategory.None) {
			parameters["offerwallCategory"] = OfferwallCategory.ToString().ToLower();
		}
		if (AdCategory != UserSizeCategory.None) {
			parameters["adCategory"] = AdCategory.ToString().ToLower();
		}
		if (SocialCategory != UserSizeCategory.None) {
			parameters["socialCategory"] = SocialCategory.ToString().ToLower();
		}
		if (!String.IsNullOrEmpty(CheaterType)) {
			parameters["cheaterType"] = CheaterType;
		}
		if (PrimaryCurrencyLevel != null) {
			parameters["primaryCurrencyLevel"] = PrimaryCurrencyLevel.Value.ToString();
		}
		if (SecondaryCurrencyLevel != null) {
			parameters["secondaryCurrencyLevel"] = SecondaryCurrencyLevel.Value.ToString();
		}

		DeviceUID deviceUID = DeviceUID.GetCachedDeviceUID();
		// With no cached UID or an opted-out device, the literal "optout" is sent in place of the
		// ID.
		if (deviceUID != null && !deviceUID.OptedOut) {
			parameters.Put("optout", "false");
			parameters.Put("deviceUID", deviceUID.ID);
		} else {
			parameters.Put("optout", "true");
			parameters.Put("deviceUID", "optout");
		}
		
		// An app instance ID of zero is treated as unknown and not sent.
		if(manager.GetCurrentAppInstanceID() != 0) {
			parameters.Put("appInstanceID", manager.GetCurrentAppInstanceID().ToString());
		}
		parameters.Put("build", manager.AppVariation.Build);
		parameters.Put("store", manager.AppVariation.Store.GetStoreName());

		
		
		// Overwrites the version, device type, OS and screen and device size keys from the current
		// AppInstance.
		SetParameters(parameters, manager.GetCurrentAppInstance());
		
		if (addPushParameters) {
			PushManager.AddSNSTokenParameters(parameters);
		}

		parameters.Put("appID", manager.AppVariation.AppName);
		if (AppConfigID != 0) {
			parameters.Put("appConfigID", AppConfigID.ToString());
		}
		if (requestAppConfig) {
			parameters.Put("needAppConfig", "true");
		}

		if (manager.TestConfigMode) {
			parameters.Put("test_config_mode", "true");
		}
		
		if (customParams != null) {
			foreach(string key in customParams.Keys) {
				parameters.Put(key, customParams[key]);
			}
		}
	}

	/// <summary>
	/// Each pair is written as two UTF strings, and an empty string after the last pair marks the
	/// end of the list.
	/// </summary>
	public void WriteParametersToStream(ExtendedDataOutputStream output, bool requestAppConfig, bool addPushParameters) {

		Dictionary<string, string> parameters = new Dictionary<string, string>();
		GetParametersForServer(requestAppConfig, parameters, Sauron.Instance.GetAppInstanceManager(), addPushParameters);
		
		foreach(string key in parameters.Keys) {
			string value = parameters[key];
			output.WriteUTF(key);
			output.WriteUTF(value);
		}
	
		output.WriteUTF(String.Empty);
	}
	
	/// <summary>
	/// A response is ignored unless its user ID, app instance ID and app config ID are all nonzero;
	/// for example, userID 5 with appInstanceID 0 changes nothing. The app instance ID is checked
	/// but not stored.
	/// </summary>
	public void ServerResponse(Rebar.Util.Notification note) {
		IDictionary<string, object> userInfo = note.UserInfo;
		
		ulong userID = userInfo.Get<ulong, string, object>("UserIDKey", 0);
		ulong appInstanceID = userInfo.Get<ulong, string, object>("AppInstanceIDKey", 0);
		AppConfig appConfig = userInfo.Get<AppConfig, string, object>("AppConfigKey", null);

		long appConfigID = appConfig != null ? appConfig.appConfigID : 0;
		if (userID == 0 || appInstanceID == 0 || appConfigID == 0) {
			return;
		}
		
		UserID = userID;
		AppConfigID = appConfigID;
		SaveInfoToFile();
	}
	
	/// <summary>
	/// File layout: version int, user ID as unsigned long, config ID as unsigned int, then the
	/// Check value as a long. Write errors are logged and do not throw.
	/// </summary>
	private void SaveInfoToFile() {
		MemoryStream ms = new MemoryStream(24);
		ExtendedDataOutputStream stream = new ExtendedDataOutputStream(ms);
		stream.WriteInt(dataVersion1);
		try {
			stream.WriteUnsignedLong(UserID);
			stream.WriteUnsignedInt(AppConfigID);
			stream.WriteLong(Check(UserID, AppConfigID));

			stream.Flush();
			
			SaveUtil.WriteAllBytes(Path.Combine(SaveUtil.PersistentDataPath(), savedInfoFile), ms.ToArray());
		} catch (Exception ex) {
			Sauron.Instance.LogError("Error while saving AppInstanceManager: " + ex);
		}
	}

	/// <summary>
	/// A missing file leaves both IDs at zero. A wrong version is logged and leaves them unchanged.
	/// A checksum mismatch resets both to zero. A read error deletes the file, ignoring any failure
	/// to delete it, and resets both IDs.
	/// </summary>
	private void LoadInfoFromFile() {
		string path = Path.Combine(SaveUtil.PersistentDataPath(), savedInfoFile);

		if (!File.Exists(path)) {
			return;
		}

		byte[] bytes = File.ReadAllBytes(path);

		if (bytes == null)
			return;

		try {
			ExtendedDataInputStream stream = new ExtendedDataInputStream(new MemoryStream(bytes));
				
			int version = stream.ReadInt();
			if (version == dataVersion1) {
				ulong newUserID = stream.ReadUnsignedLong();
				// Stored as an unsigned int, so it is read back with the same width it was written
				// with.
				long newAppConfigID = stream.ReadUnsignedInt();
				
				if (stream.ReadLong() != Check(newUserID, newAppConfigID)) {
					UserID = 0;
					AppConfigID = 0;
					Sauron.Instance.LogError("checksum failed for RequestParameters");
					return;
				}

				UserID = newUserID > 0 ? newUserID : 0;
				// A negative config ID becomes 0.
				AppConfigID = newAppConfigID > 0 ? newAppConfigID : 0;
				return;
			} else {
				Sauron.Instance.LogError("Invalid RequestParameters data version: " + version);
			}
		} catch (Exception ex) {
			Log.TagE("RequestParameters", "Unable to read info from file", ex);
			try {
				File.Delete(path);
			} catch (Exception) {
			}

			UserID = 0;
			AppConfigID = 0;
		}
	}
	
	/// <summary>
	/// Zero inputs contribute 0; for example, userID 100 and appConfigID 25 give 100/23 = 4 plus
	/// 25%11 = 3, so 7.
	/// </summary>
	private long Check(ulong userID, long appConfigID) {
		return (userID == 0 ? 0 : (long)(userID / 23)) + (appConfigID == 0 ? 0 : appConfigID % 11);
	}
	
	public void SetParameters(Dictionary<string,string> parameters, AppInstance appInstance) {
		parameters["version"] = appInstance.VersionName;
		parameters["deviceType"] = appInstance.DeviceType;
		parameters["osVersion"] = appInstance.OsVersionName;
		parameters["screenWidth"] = appInstance.ScreenWidth.ToString();
		parameters["screenHeight"] = appInstance.ScreenHeight.ToString();
		parameters["deviceWidth"] = appInstance.DeviceWidth.ToString();
		parameters["deviceHeight"] = appInstance.DeviceHeight.ToString();
	}
}


}
