using System;
using System.IO;
using System.Linq;
using Rebar;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using Rebar.Util.DesignConsole;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class DesignConsoleJobTests
{
	static DesignConsoleDisplayer OpenConsole()
	{
		GameStart.Run();
		Input.touches = new Touch[] { new Touch { phase = TouchPhase.Began }, new Touch { phase = TouchPhase.Began }, new Touch { phase = TouchPhase.Began } };
		Engine.Step();
		Input.touches = new Touch[0];
		Engine.Step();
		return UnityEngine.Object.FindObjectOfType<DesignConsoleDisplayer>();
	}

	[Fact]
	public void OpeningGivesTheAldedexScreenAButtonPushesBackPopsAndClosingLetsTapsThrough()
	{
		var displayer = OpenConsole();
		Assert.IsType<DesignConsoleAldedexScreen>(displayer.TopScreen);
		Assert.True(DesignConsoleToggler.DesignConsoleDisplaying);
		displayer.Click("Game Play");
		Assert.IsType<DesignConsoleGamePlayScreen>(displayer.TopScreen);
		displayer.Click("Back");
		Assert.IsType<DesignConsoleAldedexScreen>(displayer.TopScreen);
		displayer.Click("Close");
		Assert.False(DesignConsoleToggler.DesignConsoleDisplaying);
	}

	[Fact]
	public void ATuningSliderChangesTheConstantsAndASavedSlotLoadsBack()
	{
		var displayer = OpenConsole();
		displayer.Click("Game Play");
		displayer.Click("Camera Controls");
		displayer.SetValue("Start Distance", 5f);
		Assert.Equal(5f, GameplayConfigurationConstants.Instance.CameraOnCastStartDistance);
		displayer.Click("Back");
		displayer.Click("Back");
		displayer.Click("Save: Not Saving Changes");
		displayer.Click("Slot 3...");
		displayer.Click("Save current configuration to slot");
		Assert.StartsWith("Saved.", displayer.ControlTitles()[2]);
		GameplayConfigurationConstants.Instance.CameraOnCastStartDistance = 1f;
		displayer.Click("Load configuration from slot");
		Assert.StartsWith("Loaded.", displayer.ControlTitles()[2]);
		Assert.Equal(5f, GameplayConfigurationConstants.Instance.CameraOnCastStartDistance);
	}

	[Fact]
	public void AConfigOverrideIsWhatGetValueAnswersUntilRemoved()
	{
		var displayer = OpenConsole();
		displayer.Click("TackleBox");
		displayer.Click("Browse Values");
		var config = ConfigurationFile.Instance;
		var key = config.EnumerateSortedVariables.First(name => name.IndexOf('.') < 0);
		var value = config.GetValue(key, null, 0.0);
		displayer.Click(key + ": " + value);
		displayer.Click("Override");
		displayer.SetValue("Override", 0f);
		Assert.Equal(0.0, ConfigurationFile.Instance.GetValue(key, null, 0.0));
		displayer.Click("Remove Override");
		Assert.Equal(value, ConfigurationFile.Instance.GetValue(key, null, 0.0));
		displayer.Click("Back");
		displayer.Click("Back");
		displayer.Click("Revert to built in file");
		Assert.NotNull(ConfigurationFile.Instance);
	}

	[Fact]
	public void BrowsingTheSaveShowsItsValuesAndAnEditChangesIt()
	{
		var saveGame = AldedexSaveManager.Instance.CurrentSaveGame;
		var displayer = OpenConsole();
		displayer.Click("User Data");
		displayer.Click("Browse Data");
		displayer.Click("Game Data");
		displayer.Click("Player Data");
		Assert.Equal(saveGame.GameData.Player.PlayerName, displayer.GetValue("Player Name"));
		displayer.SetValue("Player Name", "Tester");
		Assert.Equal("Tester", saveGame.GameData.Player.PlayerName);
		displayer.Click("Back");
		displayer.Click("Currency Data");
		var currency = ((CurrencyType[])Enum.GetValues(typeof(CurrencyType)))[0];
		Assert.Equal(saveGame.GameData.Currency.GetEarned(currency).ToString(), displayer.GetValue(currency + " Earned"));
		displayer.SetValue(currency + " Balance", saveGame.Currency.GetCurrency(currency).Balance + 25);
		var balance = saveGame.Currency.GetCurrency(currency).Balance;
		displayer.Click("Set Balances");
		Assert.Equal(balance + 25, saveGame.Currency.GetCurrency(currency).Balance);
		displayer.Click("Back");
		displayer.Click("Inventory Data");
		Assert.NotEmpty(displayer.ControlTitles());
	}

	[Fact]
	public void ASaveDownloadedByKeyIsEditedDiffedAndUploaded()
	{
		var displayer = OpenConsole();
		displayer.Click("Data Recovery");
		displayer.SetValue("Key", "recovery-key");
		displayer.Click("Download data for above key");
		Engine.StepUntil(() => displayer.ControlTitles().Contains("Upload..."));
		displayer.SetValue("Level", "12");
		displayer.Click("Upload...");
		Assert.Contains(displayer.ControlTitles(), title => title.StartsWith("CHANGED "));
		displayer.Click("Upload Modified Data Now");
		Engine.StepUntil(() => displayer.ControlTitles().Contains("Upload Completed."));
		Assert.Contains("Upload Completed.", displayer.ControlTitles());
	}

	[Fact]
	public void TheCloudSaveScreenSavesAndForceSavesOnTheLocalBacking()
	{
		var displayer = OpenConsole();
		displayer.Click("Cognito");
		Assert.Contains(displayer.ControlTitles(), title => title.Contains("DOES NOT SUPPORT syncing") || title.Contains("NOT SUPPORTED"));
		var path = Path.Combine(ApplicationUtils.PersistentDataPath, "FakeCognito", "Main", "Main");
		File.Delete(path);
		displayer.Click("Force Save Now");
		Engine.StepUntil(() => File.Exists(path));
		Assert.True(File.Exists(path));
		var forced = File.GetLastWriteTimeUtc(path);
		AldedexSaveManager.Instance.CurrentSaveGame.GameData.Player.PlayerName = "Saved Again";
		displayer.Click("Save If Necessary");
		Engine.StepUntil(() => File.ReadAllText(path).Length > 0 && File.GetLastWriteTimeUtc(path) > forced);
		Assert.True(File.GetLastWriteTimeUtc(path) > forced);
	}
}
