/*
 * Drives the in-game design console after a full game start, through DesignConsoleDisplayer. Tests
 * click controls by their titles, then read and set control values. OpenConsole opens it with
 * three touches that begin in one frame, followed by a frame with no touches, and then finds the
 * displayer. The tests cover the screen stack, taps passing through once the console is closed,
 * tuning that persists through a slot and a restart, config overrides, browsing and editing the
 * save, data recovery by upload key, cloud saving, and graphics enum values. Dispose ends the game
 * after each test.
 */
using System;
using System.Linq;
using Rebar;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Sauron;
using Rebar.Util;
using Rebar.Util.DesignConsole;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class DesignConsoleTests : IDisposable
{
	public void Dispose()
	{
		GameStart.End();
	}

	static DesignConsoleDisplayer OpenConsole()
	{
		GameStart.Run();
		// Three touches beginning in the same frame open the console.
		Input.touches = new Touch[] { new Touch { phase = TouchPhase.Began }, new Touch { phase = TouchPhase.Began }, new Touch { phase = TouchPhase.Began } };
		Engine.Step();
		// Cleared for the next frame, so the touches do not stay held.
		Input.touches = new Touch[0];
		Engine.Step();
		return UnityEngine.Object.FindObjectOfType<DesignConsoleDisplayer>();
	}

	static void Tap()
	{
		// Mouse button 0 is held for exactly one frame, then released.
		Input.PressedMouseButtons.Add(0);
		Engine.Step();
		Input.PressedMouseButtons.Clear();
	}

	[Fact]
	public void OpeningGivesTheAldedexScreenAButtonPushesBackPopsAndClosingLetsTapsThrough()
	{
		var displayer = OpenConsole();
		Assert.IsType<DesignConsoleAldedexScreen>(displayer.TopScreen);
		displayer.Click("Game Play");
		Assert.IsType<DesignConsoleGamePlayScreen>(displayer.TopScreen);
		displayer.Click("Back");
		Assert.IsType<DesignConsoleAldedexScreen>(displayer.TopScreen);

		var dock = TackleBox.Instance.LakeLocations.Get("minnetonkaDock");
		using (var scene = new FishingScene(new SoloGame(AldedexSaveManager.Instance.CurrentSaveGame, dock.Lake, dock, GameTime.Now)))
		{
			scene.Until(() => scene.Phase is WelcomePhase, "the welcome");
			// While the console is open it takes the tap, so the welcome is still showing after 60
			// frames.
			Tap();
			Engine.Step(60);
			Assert.IsType<WelcomePhase>(scene.Phase);
			displayer.Click("Close");
			// Once the console is closed, the same tap reaches the scene and ends the welcome.
			Tap();
			scene.Until(() => !(scene.Phase is WelcomePhase), "the welcome tapped away");
		}
		// After the console is closed, clicking any control throws.
		Assert.Throws<InvalidOperationException>(() => displayer.Click("Game Play"));
	}

	[Fact]
	public void TuningChangedWithASlotInUseIsThereInTheNextProcess()
	{
		var displayer = OpenConsole();
		var original = GameplayConfigurationConstants.Instance.CameraOnCastStartDistance;
		try
		{
			displayer.Click("Save: Not Saving Changes");
			// Puts slot 1 in use. The two Backs return to the top screen before the tuning is
			// opened.
			displayer.Click("Slot 1...");
			displayer.Click("Use slot");
			displayer.Click("Back");
			displayer.Click("Back");
			displayer.Click("Game Play");
			displayer.Click("Camera Controls");
			displayer.SetValue("Start Distance", 5.5f);
			displayer.Click("Close");

			GameStart.Restart();
			// After the restart the constants are initialized again, and the value set before the
			// restart must be read back.
			GameplayConfigurationConstants.Initialize();
			Assert.Equal(5.5f, GameplayConfigurationConstants.Instance.CameraOnCastStartDistance);
		}
		finally
		{
			// In finally, so the constants shared by the collection get their value back.
			GameplayConfigurationConstants.Instance.CameraOnCastStartDistance = original;
		}
	}

	[Fact]
	public void ATuningSliderChangesTheConstantsAndASavedSlotLoadsBack()
	{
		var displayer = OpenConsole();
		var original = GameplayConfigurationConstants.Instance.CameraOnCastStartDistance;
		try
		{
			displayer.Click("Game Play");
			displayer.Click("Camera Controls");
			displayer.SetValue("Start Distance", 5f);
			Assert.Equal(5f, GameplayConfigurationConstants.Instance.CameraOnCastStartDistance);
			displayer.Click("Back");
			displayer.Click("Back");
			displayer.Click("Save: Not Saving Changes");
			displayer.Click("Slot 3...");
			displayer.Click("Save current configuration to slot");
			// The third control on the slot screen shows the outcome of the last action.
			Assert.StartsWith("Saved.", displayer.ControlTitles()[2]);
			// Changed away from 5, so the load must bring 5 back.
			GameplayConfigurationConstants.Instance.CameraOnCastStartDistance = 1f;
			displayer.Click("Load configuration from slot");
			Assert.StartsWith("Loaded.", displayer.ControlTitles()[2]);
			Assert.Equal(5f, GameplayConfigurationConstants.Instance.CameraOnCastStartDistance);
		}
		finally
		{
			GameplayConfigurationConstants.Instance.CameraOnCastStartDistance = original;
		}
	}

	[Fact]
	public void AConfigOverrideIsWhatGetValueAnswersUntilRemoved()
	{
		var displayer = OpenConsole();
		displayer.Click("TackleBox");
		displayer.Click("Browse Values");
		var config = ConfigurationFile.Instance;
		// The first key with no dot in it. Its title on the browse screen is "key: value".
		var key = config.EnumerateSortedVariables.First(name => name.IndexOf('.') < 0);
		var value = config.GetValue(key, null, 0.0);
		displayer.Click(key + ": " + value);
		displayer.Click("Override");
		// An override of 0 must be what GetValue returns, and removing it restores the file's
		// value.
		displayer.SetValue("Override", 0f);
		Assert.Equal(0.0, ConfigurationFile.Instance.GetValue(key, null, 0.0));
		displayer.Click("Remove Override");
		Assert.Equal(value, ConfigurationFile.Instance.GetValue(key, null, 0.0));
		displayer.Click("Back");
		displayer.Click("Back");
		displayer.Click("Revert to built in file");
		// Reverting replaces ConfigurationFile.Instance with a new object.
		Assert.NotSame(config, ConfigurationFile.Instance);
	}

	[Fact]
	public void BrowsingTheSaveShowsItsValuesAndAnEditChangesIt()
	{
		var displayer = OpenConsole();
		var saveGame = AldedexSaveManager.Instance.CurrentSaveGame;
		saveGame.GameData.Player.PlayerName = "Angler";
		displayer.Click("User Data");
		displayer.Click("Browse Data");
		displayer.Click("Game Data");
		displayer.Click("Player Data");
		Assert.Equal("Angler", displayer.GetValue("Player Name"));
		displayer.SetValue("Player Name", "Tester");
		Assert.Equal("Tester", saveGame.GameData.Player.PlayerName);
		displayer.Click("Back");
		displayer.Click("Currency Data");
		// The first CurrencyType value. Its earned amount is shown as text.
		var currency = ((CurrencyType[])Enum.GetValues(typeof(CurrencyType)))[0];
		Assert.Equal(saveGame.GameData.Currency.GetEarned(currency).ToString(), displayer.GetValue(currency + " Earned"));
		// The balance field takes the current balance plus 25, but nothing changes until Set
		// Balances is clicked.
		displayer.SetValue(currency + " Balance", saveGame.Currency.GetCurrency(currency).Balance + 25);
		var balance = saveGame.Currency.GetCurrency(currency).Balance;
		displayer.Click("Set Balances");
		Assert.Equal(balance + 25, saveGame.Currency.GetCurrency(currency).Balance);
		displayer.Click("Back");
		displayer.Click("Inventory Data");
		displayer.Click("Lure");
		var spoon = TackleBox.Instance.Inventory.Get("lure_spoon");
		var count = saveGame.Inventory["lure_spoon"];
		displayer.Click("lure_spoon: " + spoon.Name + " = " + count);
		// Raising the earned quantity by 3 raises the owned count by 3, and the list title shows
		// the new count.
		displayer.SetValue("Quantity Earned", saveGame.GameData.Inventory.GetEarned("lure_spoon") + 3);
		Assert.Equal(count + 3, saveGame.Inventory["lure_spoon"]);
		displayer.Click("Back");
		Assert.Contains("lure_spoon: " + spoon.Name + " = " + (count + 3), displayer.ControlTitles());
	}

	static void UploadAndReopen(DesignConsoleDisplayer displayer)
	{
		// Waits for "Upload Completed.", then goes up two screens and opens Data Recovery again.
		displayer.Click("Upload Modified Data Now");
		Assert.True(Engine.StepUntil(() => displayer.ControlTitles().Contains("Upload Completed.")));
		displayer.Click("Back");
		displayer.Click("Back");
		displayer.Click("Data Recovery");
	}

	static void DownloadUploadedKey(DesignConsoleDisplayer displayer)
	{
		// The key the upload produced, typed into the Key field.
		displayer.SetValue("Key", GameStart.UploadedGameDataKey());
		displayer.Click("Download data for above key");
		Assert.True(Engine.StepUntil(() => displayer.ControlTitles().Any(title => title.StartsWith("Downloaded "))));
	}

	[Fact]
	public void ASaveDownloadedByKeyIsEditedDiffedAndUploaded()
	{
		var displayer = OpenConsole();
		var identity = AldedexSaveManager.Instance.CurrentSaveGame.Identity;
		// Gives the save a provider and an ID before it is uploaded.
		identity.Provider = "graph.facebook.com";
		identity.ID = "100000000000001";
		displayer.Click("Data Recovery");
		displayer.Click("Load data from local game");
		displayer.Click("Upload...");
		UploadAndReopen(displayer);

		DownloadUploadedKey(displayer);
		// Editing the level shows up in the diff as a change to Game.Player.Raputation.
		displayer.SetValue("Level", "12");
		displayer.Click("Upload...");
		Assert.Contains("CHANGED Game.Player.Raputation", displayer.ControlTitles());
		UploadAndReopen(displayer);

		DownloadUploadedKey(displayer);
		// Downloading again shows the uploaded level, 12.
		Assert.Equal("12", displayer.GetValue("Level"));
	}

	[Fact]
	public void TheCloudSaveScreenForceSavesAndSavesTheSignedInGameToTheCloud()
	{
		var displayer = OpenConsole();
		var game = GameStart.SignInFromTheOffer();
		displayer.Click("Cognito");
		Assert.Contains("Cognito is enabled.", displayer.ControlTitles());
		// Changes the balance, so the forced save can be seen in the cloud copy.
		game.Currency.Basic.AwardInGame(5, "test");
		displayer.Click("Force Save Now");
		Assert.True(Engine.StepUntil(() => GameStart.CloudSave() != null && GameStart.CloudSave().Currency.Basic.Balance == game.Currency.Basic.Balance));
		game.GameData.Player.PlayerName = "Saved Again";
		// A name changed after the forced save must also reach the cloud.
		displayer.Click("Save If Necessary");
		Assert.True(Engine.StepUntil(() => GameStart.CloudSave().GameData.Player.PlayerName == "Saved Again"));
	}

	[Fact]
	public void CustomGraphicsSettingsPickAnEnumByItsPlaceNotItsValue()
	{
		var displayer = OpenConsole();
		int level = QualitySettings.GetQualityLevel();
		try
		{
			QualitySettings.blendWeights = BlendWeights.TwoBones;
			displayer.Click("Graphics");
			// Custom is chosen by its place in QualitySettings.names.
			displayer.SetValue("Quality Level", Array.IndexOf(QualitySettings.names, "Custom"));
			// The control shows an enum member's place in the enum, not its numeric value:
			// TwoBones, whose value is 2, is shown as 1.
			Assert.Equal(1, displayer.GetValue("Blend Weights"));
			// Place 2 is FourBones, whose value is 4.
			displayer.SetValue("Blend Weights", 2);
			Assert.Equal(BlendWeights.FourBones, QualitySettings.blendWeights);
		}
		finally
		{
			// Restores the quality level and blend weights for the next test in the collection.
			QualitySettings.SetQualityLevel(level, true);
			QualitySettings.blendWeights = BlendWeights.TwoBones;
		}
	}
}
