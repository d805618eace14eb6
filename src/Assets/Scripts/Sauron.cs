/*
 * Creates and holds the client singleton. The constructor wires up the instance manager, request
 * parameters, network client and timer, initializes the dependent managers, and starts the timer.
 * App configuration arrives through SessionControlResponseNotification. It is parsed into a
 * dictionary, announced with ConfigurationLoadedNotification, and cached to disk so a later launch
 * of the same build can read it before the server responds. configLock guards the live dictionary.
 * A second constructor seeds the config from raw bytes, leaves encryptionKey unset and does not
 * start the timer.
 */
using System.IO;
using System.Collections.Generic;
using System;

using UnityEngine;

using MiscUtil.Conversion;

using Rebar.Util;


namespace Rebar.Sauron
{
	public class Sauron
	{
		private AppInstanceManager appInstanceManager;

		private SauronClient client;
		private SauronTimer timer;
		private LifecycleHandler lifecycleHandler;
		private string encryptionKey;

		/// <summary>
		/// The static default is Verbose, so every message is logged until this field is changed.
		/// </summary>
		public static Sauron.LogLevel DebugMessageLevel;
		
		/// <summary>
		/// Order matters: a message is logged when DebugMessageLevel is at or below the message's
		/// level. Warning keeps warnings and errors, and Silent drops everything.
		/// </summary>
		public enum LogLevel
		{
			Verbose,
			Warning,
			Error,
			Silent,
		}

		public const string SessionControlResponseNotification = "SessionControlResponseNotification";
		public const string ErrorKey = "ErrorKey";
		public const string UserIDKey = "UserIDKey";
		public const string AppInstanceIDKey = "AppInstanceIDKey";
		public const string AppConfigKey = "AppConfigKey";
		public const string SNSResultKey = "SNSResultKey";
		public const string TimestampSource = "analytics";

		private const string CachedConfigVersionKey = "CachedConfigVersion";
		public const string ConfigurationLoadedNotification = "ConfigurationLoadedNotification";

		/// <summary>
		/// Guards sauronConfig, which NewAppConfig replaces while GetConfig may be reading it.
		/// </summary>
		private readonly object configLock = new object();
		/// <summary>
		/// sauronConfig holds the config received this session. cachedConfig is loaded from disk
		/// and is used only while sauronConfig is null.
		/// </summary>
		private Dictionary<string, object> sauronConfig;
		private Dictionary<string, object> cachedConfig;
		
		/// <summary>
		/// WriteSauronHeader writes these two values as the first two header bytes.
		/// </summary>
		private const int DataVersion = 4;
		private const int MinorVersion = 3;

		public static Sauron Instance { get; private set; }
		public string AppleID { get; private set; }

		private Sauron(string encryptionKey, TextAsset defaultAppConfigFile, string appleID, string googlePushRegistrationID,
		           string appID, string buildType, AppStore store, short appVariationID, Dictionary<string, string> customParameters, LifecycleHandler lifecycleHandler)
		{
			// Instance is set first, so code reached from the rest of the constructor already sees
			// this object.
			Instance = this;
			appInstanceManager = new AppInstanceManager(appID, buildType, store, appVariationID, lifecycleHandler);
			RequestParameters.Instance.SetParameters(customParameters);
			client = new SauronClient();
			timer = new SauronTimer(client);
			this.lifecycleHandler = lifecycleHandler;
			VersionManager.Initialize();
			// This runs before the managers below, so GetConfig can already return the cached or
			// default config while they initialize.
			InitializeSauron(encryptionKey, defaultAppConfigFile, appleID);
			AdManager.Initialize();
			PushManager.Initialize(googlePushRegistrationID);
			SocialManager.Initialize();
			RatingsPromptManager.Initialize ();
			InboxManager.Instance.CheckForMailNow ();
			lifecycleHandler.Init();

			timer.Start();
			// PlayerPrefs.GetInt returns 0 for a missing key, so the timer override applies only
			// when a positive value has been stored.
			if (PlayerPrefs.GetInt("testingSetTimerSeconds") > 0)
			{
				TestingSetTimerSeconds(PlayerPrefs.GetInt("testingSetTimerSeconds"));
			}
		}

		// For unit testing! Can also be used if Sauron is going to be initialized manually as a static library.
		private Sauron(string appID, string buildType, LifecycleHandler lifecycleHandler, byte[] appConfigFile)
		{
			Instance = this;
			appInstanceManager = new AppInstanceManager(appID, buildType, AppStore.Generic, 124, lifecycleHandler);
			client = new SauronClient();
			timer = new SauronTimer(client);
			this.lifecycleHandler = lifecycleHandler;
			VersionManager.Initialize();
			if (appConfigFile != null) {
				// Set appConfigID to -1, to make sure it will be replaced without fail.
				PlayerPrefs.SetInt(CachedConfigVersionKey, -1);
				// With the stored version at -1, GetConfig(false) finds no usable cache unless the
				// build number is also -1, so SetDefaultFile goes on to cache these bytes.
				SetDefaultFile(appConfigFile);
			}
			AdManager.Initialize();
			PushManager.Initialize(null);
			SocialManager.Initialize();
			RatingsPromptManager.Initialize ();
			lifecycleHandler.Init();

			if (PlayerPrefs.GetInt("testingSetTimerSeconds") > 0)
			{
				TestingSetTimerSeconds(PlayerPrefs.GetInt("testingSetTimerSeconds"));
			}
		}

		public static void Initialize(string encryptionKey, TextAsset defaultAppConfigFile, string appleID, string googlePushRegistrationID, string appID, string buildType, AppStore store,
            short appVariationID)
		{
			// Once an instance exists, later calls are ignored, even if their arguments differ.
			if (Instance != null)
				return;
            new Sauron(encryptionKey, defaultAppConfigFile, appleID, googlePushRegistrationID, appID, buildType, store, appVariationID, null, new ClientLifecycleHandler());
		}

		public void Pause()
		{
			timer.Stop();
		}
		
		public void Resume()
		{
			timer.Start();
		}
		
		/// <summary>
		/// The timer is restarted only if it is already running; a paused client stays paused.
		/// </summary>
		public void SendSessionRequestNow()
		{
			if (timer.IsRunning())
			{
				timer.Start();
			}
		}
		
		public void Shutdown()
		{
			timer.Stop();
		}

			/// <summary>
			/// Acts only when no config is available. The bytes are read as one skipped byte, then
			/// a four-byte length whose byte order is reversed before BitConverter.ToInt32, then
			/// that many bytes of config data, which are cached unchanged. Any read failure is
			/// logged and nothing is cached.
			/// </summary>
			private void SetDefaultFile(byte[] defaultAppConfigFile) {
				if (GetConfig(false) == null)
				{
					try
					{
						using (BinaryReader dataInputStream = new BinaryReader(new MemoryStream(defaultAppConfigFile)))
						{
							dataInputStream.ReadByte();
							int appConfigFileLength = BitConverter.ToInt32(EndianUtil.Reverse(dataInputStream.ReadBytes(4)), 0);
							byte[] appConfigData = dataInputStream.ReadBytes(appConfigFileLength);
							
							CacheConfigData(appConfigData);
						}
					}
					catch (Exception e)
					{
						this.LogError("Unable to copy default files: " + e);
					}
				}
			}

				private void InitializeSauron(string encryptionKey, TextAsset defaultAppConfigFile, string appleID)
		{
			this.encryptionKey = encryptionKey;
			AppleID = appleID;
			if (defaultAppConfigFile != null) {
				SetDefaultFile( defaultAppConfigFile.bytes );
			}
			NotificationCenter.DefaultCenter.AddObserver(AppConfigRefreshed, SessionControlResponseNotification, null);
		}

		private void AppConfigRefreshed(Notification note) {
			object configObject;
			if (note.UserInfo.TryGetValue(AppConfigKey, out configObject))
			{
				NewAppConfig((AppConfig)configObject);
			}
		}

		/// <summary>
		/// Missing data or an ID of -1 is rejected before parsing. A parse failure, or a root that
		/// is not a dictionary, keeps the previous config.
		/// </summary>
		private void NewAppConfig(AppConfig newConfig)
		{
			if (newConfig.appConfigData == null)
			{
				LogWarning("No config data supplied for app config " + newConfig.appConfigID);
				return;
			}
			else if (newConfig.appConfigID == -1)
			{
				LogWarning("No app config ID supplied for app config");
				return;
			}
			
			Dictionary<string, object> result = null;
			try
			{
				PropertyList propertyList = new PropertyList( newConfig.appConfigData, encryptionKey );
				result = propertyList.RootObject as Dictionary<string, object>;
			}
			catch (Exception e)
			{
				LogError("Error loading new config: " + e);
			}
			
			if (result == null)
				return;
			
			lock (configLock)
			{
				// The new config is swapped in under configLock, listeners are notified, and then
				// the same bytes that were parsed are cached.
				sauronConfig = result;
			}
			NotificationCenter.DefaultCenter.PostNotification(ConfigurationLoadedNotification, this);
			
			CacheConfigData(newConfig.appConfigData);
		}
		
		/// <summary>
		/// The stored build number records which build the cache file belongs to. PlayerPrefs is a
		/// main-thread Unity API, so on any other thread that write is posted to the main thread
		/// with no delay; the file itself is written immediately.
		/// </summary>
		private void CacheConfigData(byte[] data)
		{
			if (ThreadingUtil.Instance.IsMainThread)
			{
				PlayerPrefs.SetInt(CachedConfigVersionKey, AppVersion.BuildNumber);
			}
			else
			{
				ThreadingUtil.Instance.RunOnUnityMainThread( () =>
                    PlayerPrefs.SetInt(CachedConfigVersionKey, AppVersion.BuildNumber), 0f);
			}
			
			SaveUtil.WriteAllBytes(GetCacheConfigFilePath(), data);
		}
		
		/// <summary>
		/// When mustUseNonCached is true, the live config is returned even if it is null. Otherwise
		/// the live config wins; failing that, the disk cache is loaded, but only if its stored
		/// build number matches the current one. A failed load is logged and returns null, and it
		/// is retried on the next call because cachedConfig stays null.
		/// </summary>
		public Dictionary<string, object> GetConfig(bool mustUseNonCached)
		{
			lock (configLock)
			{
				if (mustUseNonCached || sauronConfig != null)
					return sauronConfig;
			}
			
			if (cachedConfig == null && PlayerPrefs.GetInt( CachedConfigVersionKey ) == AppVersion.BuildNumber)
			{
				try
				{
					PropertyList propertyList = new PropertyList( GetCacheConfigFilePath(), encryptionKey );
					cachedConfig = propertyList.RootObject as Dictionary<string, object>;
				}
				catch (Exception e)
				{
					LogVerbose("File: " + GetCacheConfigFilePath() + " Exception while trying to load cached config: " + e);
				}
			}
			
			return cachedConfig;
		}
		
		public Dictionary<string, object> GetConfig()
		{
			return GetConfig(false);
		}

		public Dictionary<string, object> GetAppDictionary()
		{
			return GetConfig( false ).Get<Dictionary<string, object>, string, object>( "app", null );
		}
		
		/// <summary>
		/// CacheConfigData and GetConfig both use this one file under the persistent data path.
		/// </summary>
		private string GetCacheConfigFilePath()
		{
			return Path.Combine(SaveUtil.PersistentDataPath(), "SauronConfig.bytes");
		}

		public void LogWarning(string message)
		{
			if ( DebugMessageLevel <= LogLevel.Warning )
				Debug.LogWarning( message );
		}

		public void LogError(string message)
		{
			if ( DebugMessageLevel <= LogLevel.Error )
				Debug.LogError( message );
		}

		public void LogVerbose(string message)
		{
			if ( DebugMessageLevel <= LogLevel.Verbose )
				Debug.Log(message);
		}

		/// <summary>
		/// Writes four bytes: DataVersion, MinorVersion, then the app variation ID in big-endian
		/// order, so ID 300 gives 04 03 01 2C. Instance must already be set.
		/// </summary>
		public static void WriteSauronHeader(Stream outputStream)
		{
			outputStream.WriteByte(DataVersion);
			outputStream.WriteByte(MinorVersion);
			short appVariationID = Sauron.Instance.appInstanceManager.AppVariation.AppVariationID;
			BigEndianBitConverter bitConvertor = new BigEndianBitConverter();
			outputStream.Write(bitConvertor.GetBytes(appVariationID), 0, 2);
		}

		public AppInstanceManager GetAppInstanceManager() {
			return this.appInstanceManager;
		}
		
		#region Testing
		public static void SetupUnitTestingSauron(string appID, string buildType, LifecycleHandler lifecycleHandler, byte[] appConfigFile)
		{
			new Sauron(appID, buildType, lifecycleHandler, appConfigFile);
		}

		/// <summary>
		/// Clearing Instance lets the next setup call, or Initialize, build a fresh object.
		/// </summary>
		public static void TearDownUnitTestingSauron () {
			Instance = null;
		}
		
		public void TestingPauseTimer()
		{
			timer.PauseForTesting();
		}
		
		public void TestingResumeTimer()
		{
			timer.ResumeForTesting();
		}
		
		public void TestingSetTimerSeconds(int seconds)
		{
			timer.TestingSetNormalDelayAsSeconds(seconds);
		}
		
		public static void UnitTestFakeServerSendWithTimestamp(ExtendedDataInputStream fakeServerResponse, long fakeResponseTime)
		{
			Instance.client.UnitTestFakeServerSendWithTimestamp(fakeServerResponse, fakeResponseTime);
		}
		#endregion
	}
}
