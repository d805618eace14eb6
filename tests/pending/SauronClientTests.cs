using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using AldedexServer;
using Rebar.Sauron;
using Rebar.Util;
using UnityEngine;
using Xunit;

// One test per job of the Sauron client, through the game's classes, against the server stand-in.
[Collection("Engine")]
public class SauronClientTests : IDisposable
{
	readonly ServerStandIn server;
	readonly List<NotificationCenter.NotificationHandler> handlers = new List<NotificationCenter.NotificationHandler>();

	public SauronClientTests()
	{
		server = new ServerStandIn();
		Engine.Reset();
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "aldedex-sauron-test-" + Guid.NewGuid().ToString("N"));
		Engine.ServerUrl = server.Url;
		Sauron.TearDownUnitTestingSauron();
	}

	public void Dispose()
	{
		if (Sauron.Instance != null) {
			Sauron.Instance.Shutdown();
			NotificationCenter.DefaultCenter.RemoveObserver(Sauron.Instance);
			NotificationCenter.DefaultCenter.RemoveObserver(Sauron.Instance.GetAppInstanceManager());
			NotificationCenter.DefaultCenter.RemoveObserver(PushManager.Instance);
			NotificationCenter.DefaultCenter.RemoveObserver(RatingsPromptManager.Instance);
		}
		Sauron.TearDownUnitTestingSauron();
		server.Dispose();
	}

	void Observe(string notificationName, NotificationCenter.NotificationHandler handler)
	{
		handlers.Add(handler);
		NotificationCenter.DefaultCenter.AddObserver(handler, notificationName);
	}

	static SauronBehaviour StartSauron(string pushRegistrationID = null)
	{
		GameObject host = new GameObject("Sauron");
		SauronBehaviour behaviour = host.AddComponent<SauronBehaviour>();
		behaviour.encryptionKey = SharedSettings.EncryptionKey;
		behaviour.defaultAndroidAppConfigFile = Resources.Load<TextAsset>("SauronDefaultConfig");
		behaviour.AppID = "aldedex";
		behaviour.BuildType = "DEV";
		behaviour.EnableAndroidAnalytics = false;
		behaviour.GooglePushRegistrationID = pushRegistrationID;
		host.SendMessage("DoInitialization");
		return behaviour;
	}

	static Dictionary<string, object> NextSessionResponse()
	{
		Dictionary<string, object> response = null;
		NotificationCenter.NotificationHandler handler = note => response = new Dictionary<string, object>(note.UserInfo);
		object observer = NotificationCenter.DefaultCenter.AddObserver(handler, Sauron.SessionControlResponseNotification);
		Assert.True(Engine.StepUntil(() => response != null, 3000), "no session response");
		NotificationCenter.DefaultCenter.RemoveObserver(observer);
		return response;
	}

	[Fact]
	public void SessionSyncSavesIdsThatSurviveARestartAndGoesOnWithoutTheServer()
	{
		StartSauron();
		Assert.Equal("false", Sauron.Instance.GetAppDictionary()["ratingsPromptEnabled"]);
		Dictionary<string, object> response = NextSessionResponse();
		Assert.False(response.ContainsKey(Sauron.ErrorKey), response.Get<string, string, object>(Sauron.ErrorKey, null));
		ulong userID = (ulong)response[Sauron.UserIDKey];
		Assert.NotEqual(0UL, userID);
		Assert.NotEqual(0UL, (ulong)response[Sauron.AppInstanceIDKey]);
		Assert.Equal(userID, RequestParameters.Instance.UserID);
		Assert.True(TimeManager.Instance.HasServerTime());

		Activator.CreateInstance(typeof(RequestParameters), true);
		Assert.Equal(userID, RequestParameters.Instance.UserID);

		server.Dispose();
		Sauron.Instance.SendSessionRequestNow();
		Assert.StartsWith(SauronClient.ErrorNoConnection, NextSessionResponse().Get<string, string, object>(Sauron.ErrorKey, null));
		Engine.Step(10);
		Assert.NotNull(Sauron.Instance.GetAppDictionary());
	}

	[Fact]
	public void ANewConfigFromTheServerIsPostedAndAnswersGetAppDictionary()
	{
		bool loaded = false;
		Observe(Sauron.ConfigurationLoadedNotification, note => loaded = true);
		StartSauron();
		NextSessionResponse();
		Assert.True(loaded);
		Assert.Equal("true", Sauron.Instance.GetAppDictionary()["ratingsPromptEnabled"]);
		Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "SauronConfig.bytes")));
	}

	[Fact]
	public void ACriticalExpiredConfigPostsVersionExpiredOpensTheStoreAndQuits()
	{
		using (ServerStandIn expiring = new ServerStandIn("critical")) {
			Engine.ServerUrl = expiring.Url;
			Dictionary<string, object> expired = null;
			Observe(VersionManager.VersionExpiredNotification, note => expired = new Dictionary<string, object>(note.UserInfo));
			StartSauron();
			Assert.True(Engine.StepUntil(() => expired != null, 3000));
			Assert.True((bool)expired[VersionManager.CriticalExpirationKey]);
			((Action<int>)expired[VersionManager.DialogResultKey])(0);
			Assert.True(Engine.StepUntil(() => Engine.QuitRequested, 10));
			Assert.NotEmpty(Engine.OpenedUrls);
		}
	}

	[Fact]
	public void InboxFetchesKeepsCountsMarksReadDeletesAndRunsActions()
	{
		StartSauron();
		NextSessionResponse();
		bool reloaded = false;
		Observe(InboxManager.InboxMessagesLoadedNotification, note => reloaded = true);
		InboxManager.Instance.CheckForMailNow();
		Assert.True(Engine.StepUntil(() => reloaded, 3000));
		List<InboxMessage> messages = InboxManager.Instance.GetAvailableMessages();
		Assert.Equal("Welcome to Aldedex", Assert.Single(messages).Title);
		Assert.Equal(1, InboxManager.Instance.CountUnreadMessages());
		messages[0].IsRead = true;
		Assert.Equal(0, InboxManager.Instance.CountUnreadMessages());
		string action = null;
		EventHandler<AdvertisingEvents.AdvertisingAppEventArgs> onAction = (sender, args) => {
			action = args.ActionType;
			args.Handled = true;
		};
		AdvertisingEvents.Instance.AppAction += onAction;
		Assert.True(AdvertisingEvents.Instance.ActivateAdvertisingAction(messages[0], messages[0].AppAction));
		AdvertisingEvents.Instance.AppAction -= onAction;
		Assert.Equal("ViewShop", action);
		messages[0].Delete();
		Assert.Empty(InboxManager.Instance.GetAvailableMessages());
		InboxManager.Instance.SaveContentList();
		Assert.Contains("Deleted", File.ReadAllText(Path.Combine(Application.persistentDataPath, "inbox.json")));
	}

	string SendUntilPushResult()
	{
		for (int send = 0; send < 3; send++) {
			string result = NextSessionResponse().Get<string, string, object>(Sauron.SNSResultKey, null);
			if (result != null) {
				return result;
			}
			Sauron.Instance.SendSessionRequestNow();
		}
		return null;
	}

	[Fact]
	public void EnablingPushesRegistersTheTokenWithTheServerAndDisablingUnregistersIt()
	{
		StartSauron("aldedex-sender");
		Assert.True(PushManager.Instance.ArePushesEnabled());
		Assert.Equal("success", SendUntilPushResult());
		string state = Path.Combine(server.DataFolder, "state.json");
		Assert.Contains("gcm:aldedex-sender", File.ReadAllText(state));

		PushManager.Instance.SetPushesEnabled(false);
		Engine.Step();
		Sauron.Instance.SendSessionRequestNow();
		Assert.Equal("success", SendUntilPushResult());
		Assert.DoesNotContain("gcm:", File.ReadAllText(state));
	}

	[Fact]
	public void RemoteBundleIsFetchedCachedAndAFailedTokenReachesTheListeners()
	{
		server.AddBundle("aldedex", "lakes/v5/lake1", Encoding.UTF8.GetBytes("{\"scenes\": [\"Assets/Scenes/Lake1Location1.unity\"]}"));
		RemoteBundleManager.Instance.DefaultBucket = "aldedex";
		RemoteContentIdentifier lake = new RemoteContentIdentifier(null, "lakes/v5/lake1", "lakes/lake1");
		GetContentSimpleDelegate download = new GetContentSimpleDelegate();
		RemoteBundleManager.Instance.GetContentAsync(lake, download);
		Assert.True(Engine.StepUntil(() => download.DownloadedBundle != null || download.Error != null, 3000));
		Assert.Null(download.Error);
		Assert.Equal(new[] { "Assets/Scenes/Lake1Location1.unity" }, download.DownloadedBundle.GetAllScenePaths());
		Assert.True(RemoteBundleManager.Instance.IsCached(lake));

		GetContentSimpleDelegate missing = new GetContentSimpleDelegate();
		RemoteBundleManager.Instance.GetContentAsync(new RemoteContentIdentifier(null, "lakes/v5/nowhere"), missing);
		Assert.True(Engine.StepUntil(() => missing.Error != null, 3000));
		Assert.Contains("nowhere", missing.Error);
	}

	[Fact]
	public void GameDataUploadedUnderAKeyComesBackByThatKeyAndAnUnknownKeyFails()
	{
		StartSauron();
		NextSessionResponse();
		GameDataTransfer.Error uploaded = new GameDataTransfer.Error(GameDataTransfer.Error.Type.NetworkError, "pending");
		GameDataTransfer.Instance.TransferToServer(Encoding.UTF8.GetBytes("my save"), false, false, true, error => uploaded = error);
		Assert.True(Engine.StepUntil(() => uploaded.Detail != "pending", 3000));
		Assert.Equal(GameDataTransfer.Error.Type.NoError, uploaded.ErrorType);

		bool reloaded = false;
		Observe(InboxManager.InboxMessagesLoadedNotification, note => reloaded = true);
		InboxManager.Instance.CheckForMailNow();
		Assert.True(Engine.StepUntil(() => reloaded, 3000));
		string recoveryURL = InboxManager.Instance.GetAvailableMessages().Find(m => m.AppAction != null && m.AppAction.StartsWith("OpenURL:")).AppAction;
		byte[] downloaded = null;
		GameDataTransfer.Instance.TransferFromServer(recoveryURL.Substring(recoveryURL.LastIndexOf('/') + 1), (data, error) => downloaded = data);
		Assert.True(Engine.StepUntil(() => downloaded != null, 3000));
		Assert.Equal("my save", Encoding.UTF8.GetString(downloaded));

		GameDataTransfer.Error failed = new GameDataTransfer.Error(GameDataTransfer.Error.Type.NoError, "pending");
		GameDataTransfer.Instance.TransferFromServer("nokey", (data, error) => failed = error);
		Assert.True(Engine.StepUntil(() => failed.Detail != "pending", 3000));
		Assert.Equal(GameDataTransfer.Error.Type.ServerError, failed.ErrorType);
	}
}
