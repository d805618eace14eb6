using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using AldedexServer;
using com.valdarel.unityjavabridge;
using Rebar.Saving;
using Rebar.Sauron;
using Rebar.Util;
using UnityEngine;
using Xunit;

// The Sauron client's jobs, through the game's classes, against the server stand-in.
[Collection("Engine")]
public class SauronClientTests : IDisposable
{
	readonly ServerStandIn server = ServerStandIn.Shared;
	readonly List<object> observers = new List<object>();

	public SauronClientTests()
	{
		SauronShutdown.End();
		GameStart.NewProcess(Path.Combine(Path.GetTempPath(), "aldedex-sauron-test-" + Guid.NewGuid().ToString("N")));
	}

	public void Dispose()
	{
		foreach (object observer in observers) {
			NotificationCenter.DefaultCenter.RemoveObserver(observer);
		}
		SauronShutdown.End();
		Engine.ServerUrl = null;
	}

	void Observe(string notificationName, NotificationCenter.NotificationHandler handler)
	{
		observers.Add(NotificationCenter.DefaultCenter.AddObserver(handler, notificationName));
	}

	// SauronBehaviour as GameSplashScene sets it, initialized without the rest of the start.
	public static void StartSauron()
	{
		GameSplashScene.AddSauron(new GameObject("Sauron")).SendMessage("DoInitialization");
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
	public void SessionSyncSavesIdsAndConfigThatSurviveARestartWithTheServerDown()
	{
		StartSauron();
		Dictionary<string, object> response = NextSessionResponse();
		Assert.False(response.ContainsKey(Sauron.ErrorKey), response.Get<string, string, object>(Sauron.ErrorKey, null));
		ulong userID = (ulong)response[Sauron.UserIDKey];
		ulong appInstanceID = (ulong)response[Sauron.AppInstanceIDKey];
		Assert.NotEqual(0UL, userID);
		Assert.NotEqual(0UL, appInstanceID);
		Assert.True(TimeManager.Instance.HasServerTime());

		Engine.ServerUrl = ServerStandIn.UnreachableUrl();
		SauronShutdown.End();
		StartSauron();
		Assert.Equal(userID, RequestParameters.Instance.UserID);
		Assert.Equal(appInstanceID, Sauron.Instance.GetAppInstanceManager().GetCurrentAppInstanceID());
		Assert.Equal("true", Sauron.Instance.GetAppDictionary()["ratingsPromptEnabled"]);
		Assert.StartsWith(SauronClient.ErrorNoConnection, NextSessionResponse().Get<string, string, object>(Sauron.ErrorKey, null));
		Engine.Step(10);
		Assert.Equal(userID, RequestParameters.Instance.UserID);
	}

	[Fact]
	public void AnAppInstanceSavedByAnEarlierRunOfTheGameIsKept()
	{
		PlayerPrefs.SetString(ClientLifecycleHandler.TestingOverrideOSPreference, "true");
		PlayerPrefs.SetString(ClientLifecycleHandler.TestingOverrideOSValue, "4.4.2");
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "appInstanceManager.csd"), Convert.FromBase64String("AAAAAQEAAQAAAlBDBAQCAAUAAtAFAALQAAAAAAAHoSH/////xSDfRg=="));
		Engine.ServerUrl = ServerStandIn.UnreachableUrl();
		StartSauron();
		Assert.Equal(500001UL, Sauron.Instance.GetAppInstanceManager().GetCurrentAppInstanceID());
	}

	[Fact]
	public void ANewConfigFromTheServerIsPostedAndAnswersGetAppDictionary()
	{
		bool loaded = false;
		Observe(Sauron.ConfigurationLoadedNotification, note => loaded = true);
		StartSauron();
		Assert.Equal("false", Sauron.Instance.GetAppDictionary()["ratingsPromptEnabled"]);
		NextSessionResponse();
		Assert.True(loaded);
		Assert.Equal("true", Sauron.Instance.GetAppDictionary()["ratingsPromptEnabled"]);
		Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "SauronConfig.bytes")));
	}

	// Starts as this version of the game and answers the native dialog that its config brings, as Unity's log reports it.
	static string NativeDialogAtVersion(string version)
	{
		PlayerPrefs.SetString(ClientLifecycleHandler.TestingOverrideVersionPreference, "true");
		PlayerPrefs.SetString(ClientLifecycleHandler.TestingOverrideVersionValue, version);
		string shown = null;
		Application.LogCallback log = (condition, stackTrace, type) => { if (condition.StartsWith("native dialog")) shown = condition; };
		Application.logMessageReceived += log;
		try {
			StartSauron();
			Assert.True(Engine.StepUntil(() => shown != null, 3000));
		}
		finally {
			Application.logMessageReceived -= log;
		}
		return shown;
	}

	[Fact]
	public void ACriticalExpiredConfigPostsVersionExpiredShowsItsDialogOpensTheStoreAndQuits()
	{
		bool? critical = null;
		Observe(VersionManager.VersionExpiredNotification, note => critical = (bool)note.UserInfo[VersionManager.CriticalExpirationKey]);
		Assert.Equal("native dialog \"Update Required\": There is an important update available for this application. You need to update now.", NativeDialogAtVersion("0.9"));
		Assert.True(Engine.StepUntil(() => Engine.QuitRequested, 3000));
		Assert.True(critical);
		Assert.NotEmpty(Engine.OpenedUrls);
	}

	[Fact]
	public void AnOptionalExpiredConfigShowsItsDialogOpensTheStoreAndTheGameGoesOn()
	{
		Assert.Equal("native dialog \"Update Available\": There is an update available for this application.", NativeDialogAtVersion("1.0.0"));
		Assert.True(Engine.StepUntil(() => Engine.OpenedUrls.Count > 0, 60));
		Engine.Step(10);
		Assert.False(Engine.QuitRequested);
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
		InboxMessage welcome = InboxManager.Instance.GetAvailableMessages().Single(m => m.Title == "Welcome to Aldedex");
		int unread = InboxManager.Instance.CountUnreadMessages();
		Assert.True(unread >= 1);
		welcome.IsRead = true;
		Assert.Equal(unread - 1, InboxManager.Instance.CountUnreadMessages());
		string action = null;
		EventHandler<AdvertisingEvents.AdvertisingAppEventArgs> onAction = (sender, args) => {
			action = args.ActionType;
			args.Handled = true;
		};
		AdvertisingEvents.Instance.AppAction += onAction;
		Assert.True(AdvertisingEvents.Instance.ActivateAdvertisingAction(welcome, welcome.AppAction));
		AdvertisingEvents.Instance.AppAction -= onAction;
		Assert.Equal("ViewShop", action);
		welcome.Delete();
		Assert.DoesNotContain(welcome, InboxManager.Instance.GetAvailableMessages());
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
		StartSauron();
		Assert.True(PushManager.Instance.ArePushesEnabled());
		Assert.Equal("success", SendUntilPushResult());
		Engine.Step();
		string token = PlayerPrefs.GetString("LastReportedToken", "");
		Assert.Contains(SystemInfo.deviceUniqueIdentifier, token);
		string state = Path.Combine(server.DataFolder, "state.json");
		Assert.Contains(token, File.ReadAllText(state));

		PushManager.Instance.SetPushesEnabled(false);
		Engine.Step();
		Sauron.Instance.SendSessionRequestNow();
		Assert.Equal("success", SendUntilPushResult());
		Assert.DoesNotContain(token, File.ReadAllText(state));
	}

	// A relaunch after this much play: TimeUtil holds the play time of the earlier sessions, as it reads it at launch.
	static void RelaunchAfterPlaying(TimeSpan play)
	{
		typeof(TimeUtil).GetField("totalPastSessionTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, (long)play.TotalMilliseconds);
		Activator.CreateInstance(typeof(RatingsPromptManager), true);
	}

	static void PlayTwoMinutes()
	{
		float frame = Engine.FrameDeltaTime;
		Engine.FrameDeltaTime = 1f;
		Engine.Step(121);
		Engine.FrameDeltaTime = frame;
	}

	static int PromptsShownAfterAsking()
	{
		RatingsPromptManager.Instance.ShowRatingsPromptMessage();
		Engine.Step(3);
		return RatingsPrompt.Shown;
	}

	[Fact]
	public void TheRatingsPromptShowsAfterTheConfiguredPlayTimeAndNeverAgainAfterNever()
	{
		RatingsPrompt.Shown = 0;
		RatingsPrompt.Thoughts = "Hate it";
		StartSauron();
		NextSessionResponse();
		PlayTwoMinutes();
		RelaunchAfterPlaying(TimeSpan.FromMinutes(10));
		Assert.Equal(0, PromptsShownAfterAsking());
		RelaunchAfterPlaying(TimeSpan.FromMinutes(21));
		Assert.Equal(1, PromptsShownAfterAsking());

		RelaunchAfterPlaying(TimeSpan.FromHours(2));
		Assert.Equal(1, PromptsShownAfterAsking());
	}

	[Fact]
	public void AfterLaterTheRatingsPromptWaitsFifteenMinutesOfPlayAcrossARestart()
	{
		RatingsPrompt.Shown = 0;
		RatingsPrompt.Thoughts = "Like it";
		RatingsPrompt.Rate = "Later";
		StartSauron();
		NextSessionResponse();
		PlayTwoMinutes();
		TimeSpan played = TimeSpan.FromDays(30);
		RelaunchAfterPlaying(played);
		Assert.Equal(1, PromptsShownAfterAsking());
		RelaunchAfterPlaying(played + TimeSpan.FromMinutes(10));
		Assert.Equal(1, PromptsShownAfterAsking());
		RelaunchAfterPlaying(played + TimeSpan.FromMinutes(16));
		Assert.Equal(2, PromptsShownAfterAsking());
	}

	[Fact]
	public void ALakeIsDownloadedCachedAndReadyAndAFailedTokenReachesItsListeners()
	{
		AwardDataParser.Instance = new AldedexAwardDataParser();
		RemoteBundleManager.Instance.DefaultBucket = "aldedex";
		LakeDownloadManager.Initialize();
		Lake[] lakes = TackleBox.Instance.Lakes.Where(l => l.SortOrder != 0 && l.ID != "lakeTutorial").Take(2).ToArray();
		Lake lake = lakes[0];
		string scene = lake.GetLocations()[0].LocationScene;
		server.AddBundle("aldedex", "lakes/v5/" + lake.ID.ToLower(), Encoding.UTF8.GetBytes("{\"scenes\": [\"Assets/Scenes/" + scene + ".unity\"]}"));
		Assert.False(LakeDownloadManager.IsLakeReady(lake));

		NotificationCenter.DefaultCenter.PostNotification(LakeStatusManager.LakeUnlockedNotification, this, new Dictionary<string, object> { { LakeStatusManager.LakeKey, lake } });
		Assert.True(Engine.StepUntil(() => LakeDownloadManager.IsLakeReady(lake), 3000));
		Assert.True(RemoteBundleManager.Instance.IsCached(new RemoteContentIdentifier(null, "lakes/v5/" + lake.ID.ToLower(), "lakes/" + lake.ID.ToLower())));

		LakeDownloadManager.LakeDownloadDelegate missing = LakeDownloadManager.EnsureLakeReady(lakes[1], LakeDownloadAllowance.Always);
		string heard = null;
		missing.OnContentNotRetrieved += (sender, args) => heard = args.Downloader.Error;
		Assert.True(Engine.StepUntil(() => heard != null, 3000));
		Assert.Equal(LakeDownloadStatus.Failed, missing.Status);
		Assert.Contains(lakes[1].ID.ToLower(), heard);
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
		string recoveryURL = InboxManager.Instance.GetAvailableMessages().Last(m => m.AppAction != null && m.AppAction.StartsWith("OpenURL:")).AppAction;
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
