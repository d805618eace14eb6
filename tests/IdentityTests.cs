using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Facebook.Unity;
using Prime31;
using Rebar;
using Rebar.Identity;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class IdentityTests : IDisposable
{
	public void Dispose()
	{
		GameStart.End();
	}

	static AldedexSaveManager NewManager()
	{
		GameStart.Run();
		return AldedexSaveManager.Instance;
	}

	[Fact]
	public void FacebookSigninLinksTheSaveAndFillsTheProfile_AnotherAccountStartsTheErrorFlow()
	{
		GameStart.Run();
		var game = GameStart.SignInFromTheOffer();
		Assert.Equal("graph.facebook.com", game.Identity.Provider);
		Assert.Equal(IdentityProviderFacebook.Instance.Identity, game.Identity.ID);
		Assert.Equal("Test Angler", game.GameData.Player.PlayerName);
		Assert.Equal(PlayerData.PlayerCharacterType.HumanFemale, game.GameData.Player.Character);
		Assert.Equal("graph.facebook.com:" + game.Identity.ID, game.TeamPlay.PlayerKey);

		game.Identity.ID = "another-account";
		FacebookSigninDialogManager.DisplayFacebookDialog(game, FacebookSigninFlowType.Full, MessageQueue.GameMessages);
		var signBackIn = (SignInErrorDialog)GameStart.ShownDialog("SignBackInDialog");
		Assert.Equal("Switch Account", signBackIn.DontLoginOptionTitle);
	}

	[Fact]
	public void ThePreviousSessionIsRestoredOnTheNextStart_SwitchingAccountResetsTheGameAndClearsTheIdentity()
	{
		GameStart.Run();
		var linked = GameStart.SignInFromTheOffer().Identity.ID;
		GameStart.Restart();
		Assert.True(Engine.StepUntil(() => IdentityProviderFacebook.Instance.Authenticated));
		Engine.Step(2);
		Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Dialog>(), d => !d.Dismissed);
		var game = AldedexSaveManager.Instance.CurrentSaveGame;
		Assert.Equal(linked, game.Identity.ID);
		Assert.Equal("Test Angler", game.GameData.Player.PlayerName);

		game.Identity.ID = "another-account";
		FacebookSigninDialogManager.DisplayFacebookDialog(game, FacebookSigninFlowType.Full, MessageQueue.GameMessages);
		GameStart.ShownDialog("SignBackInDialog").No();
		GameStart.ShownDialog("ConfirmDialog").Yes();
		Assert.True(Engine.StepUntil(() => !IdentityProviderFacebook.Instance.Authenticated));
		Assert.NotSame(game, AldedexSaveManager.Instance.CurrentSaveGame);
		Assert.Null(AldedexSaveManager.Instance.CurrentSaveGame.Identity.ID);
		Assert.Null(AldedexSaveManager.Instance.CurrentSaveGame.GameData.Player.PlayerName);
		Assert.False(FB.IsLoggedIn);
	}

	[Fact]
	public void GooglePlayUnlocksAchievementsPostsLeaderboardRanksAndOffersQuestAwards()
	{
		var game = NewManager().CurrentSaveGame;
		GameServices.Authenticate();
		Assert.True(GameServices.IsLoggedIn());
		PlayGameServices.AddQuest(new GPGQuest { questId = "questFirstCatch", name = "Catch a fish", stateEnum = GPGQuestState.accepted, currentMilestone = new GPGQuestMilestone { eventId = "fishCaught", targetCount = 1, rewardData = "{\"awd\":{\"bas\":5}}" } });
		QuestsManager.RefreshQuests();
		AwardData offered = null;
		int rank = 0;
		NotificationCenter.NotificationHandler questCompleted = note => offered = (AwardData)note.UserInfo[GameQuests.AwardKey];
		NotificationCenter.NotificationHandler highScorePosted = note => rank = (int)note.UserInfo[EvaluatedLeaderboard.RankKey];
		NotificationCenter.DefaultCenter.AddObserver(questCompleted, GameQuests.QuestCompletedNotification);
		NotificationCenter.DefaultCenter.AddObserver(highScorePosted, EvaluatedLeaderboard.HighScorePostedNotification);

		var lake = TackleBox.Instance.Lakes.Get("lakeTutorial");
		var fishing = new SoloGame(game, lake, lake.GetLocations().First(), GameTime.Now);
		fishing.CaughtFish(new FishEntry(TackleBox.Instance.Fish.First(), new FishSize(FishSize.Level.Large, 1f)));
		Assert.True(AchievementsManager.GetMetadata("firstCatch").Completed);
		Assert.True(game.Achievements.IsAchievementUnlocked(TackleBox.Instance.AllActions.Get<EvaluatedAchievement>("achievementFirstCatch")));
		Assert.Equal(GPGQuestState.completed, QuestsManager.AllQuests["questFirstCatch"].stateEnum);
		Assert.Equal(5, (int)offered.GetCurrency(CurrencyType.Basic).Amount);

		fishing.EndOuting();
		Assert.Equal(1, rank);
		List<LeaderboardScore> scores = null;
		LeaderboardsManager.LoadScores("topAngler", LeaderboardScope.Overall, false, loaded => scores = loaded);
		Assert.Equal((long)fishing.FishBucket.GetWeightOfFishInBucket(), scores.Single().Value);
	}

	[Fact]
	public void ACaughtFishIsSharedOnFacebookWithItsText()
	{
		var game = NewManager().CurrentSaveGame;
		var lake = TackleBox.Instance.Lakes.Get("lakeTutorial");
		var fishing = new SoloGame(game, lake, lake.GetLocations().First(), GameTime.Now);
		var fish = new FishEntry(TackleBox.Instance.Fish.First(), new FishSize(FishSize.Level.Large, 1f));
		var share = new GameObject().AddComponent<ShareController>();
		share.SetFish(fishing, fish, null);
		Assert.EndsWith(fish.ReferenceFish.Name, (string)Everyplay.Metadata["Fish"]);
		share.PressedShareFacebook();
		Assert.Equal("I just caught " + fish, FB.SharedLinks.Last()["description"]);
	}

	[Fact]
	public void SignOutFromSettingsSavesToTheCloudAndStartsAFreshGame_SigningBackInBringsTheSaveBack()
	{
		GameStart.Run();
		var game = GameStart.SignInFromTheOffer();
		game.Currency.Basic.AwardInGame(25, "test");
		int coins = game.Currency.Basic.Balance;
		var settings = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("SettingsDialog")).GetComponent<SettingsDialog>();
		settings.Initialize(game);
		settings.transform.Find("Box/FacebookLogout").GetComponent<Button>().onClick.Invoke();
		GameStart.ShownDialog("SwitchAccountDialog").No();
		Assert.True(Engine.StepUntil(() => AldedexSaveManager.Instance.CurrentSaveGame != game));
		Assert.False(FB.IsLoggedIn);
		Assert.Null(AldedexSaveManager.Instance.CurrentSaveGame.Identity.ID);
		Assert.NotEqual(coins, AldedexSaveManager.Instance.CurrentSaveGame.Currency.Basic.Balance);

		Assert.Equal(coins, GameStart.SignInFromTheOffer().Currency.Basic.Balance);
	}
}
