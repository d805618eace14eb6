using System;
using Rebar.Util.DesignConsole;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class DesignConsoleTests
{
	static DesignConsoleDisplayer OpenConsole(Type firstScreen)
	{
		var toggler = new GameObject("Design Console").AddComponent<DesignConsoleToggler>();
		toggler.rootScreen = firstScreen.FullName;
		ThreeFingerTap();
		return toggler.GetComponent<DesignConsoleDisplayer>();
	}

	static void ThreeFingerTap()
	{
		Input.touches = new Touch[] { new Touch { phase = TouchPhase.Began }, new Touch { phase = TouchPhase.Began }, new Touch { phase = TouchPhase.Began } };
		Engine.Step();
		Input.touches = new Touch[0];
		Engine.Step();
	}

	[Fact]
	public void TheGestureOpensTheConsoleAButtonPushesBackPopsAndClosingLetsTapsThrough()
	{
		Engine.Reset();
		var font = Resources.GetBuiltinResource<Font>("Arial.ttf");
		font.RequestCharactersInTexture("abc", 14);
		new GameObject("Label").AddComponent<Text>().font = font;
		var displayer = OpenConsole(typeof(DesignConsoleFontsScreen));

		Assert.True(DesignConsoleToggler.DesignConsoleDisplaying);
		Assert.IsType<DesignConsoleFontsScreen>(displayer.TopScreen);
		displayer.Click("Font: Arial");
		Assert.Contains("<b>size 14:</b> abc", displayer.ControlTitles());
		displayer.Click("Back");
		Assert.IsType<DesignConsoleFontsScreen>(displayer.TopScreen);

		displayer.Click("Close");
		Assert.False(DesignConsoleToggler.DesignConsoleDisplaying);
		Assert.Throws<InvalidOperationException>(() => displayer.Click("Font: Arial"));
		ThreeFingerTap();
		Assert.True(DesignConsoleToggler.DesignConsoleDisplaying);
		Assert.IsType<DesignConsoleFontsScreen>(displayer.TopScreen);
	}

	[Fact]
	public void CustomGraphicsSettingsPickAnEnumByItsPlaceNotItsValue()
	{
		Engine.Reset();
		var displayer = OpenConsole(typeof(DesignConsolePlayerSettingsScreen));
		int level = QualitySettings.GetQualityLevel();
		try
		{
			QualitySettings.blendWeights = BlendWeights.TwoBones;
			displayer.PushScreen(new DesignConsoleGraphicsScreen(displayer));
			displayer.SetValue("Quality Level", Array.IndexOf(QualitySettings.names, "Custom"));
			Assert.Equal(1, displayer.GetValue("Blend Weights"));
			displayer.SetValue("Blend Weights", 2);
			Assert.Equal(BlendWeights.FourBones, QualitySettings.blendWeights);
		}
		finally
		{
			QualitySettings.SetQualityLevel(level, true);
			QualitySettings.blendWeights = BlendWeights.TwoBones;
		}
	}
}
