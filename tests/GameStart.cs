using System;
using System.IO;
using System.Reflection;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;

// The start as the program joins it: a fresh engine and data folder, then the first scene's InitializationScript, which makes the save manager and joins the design console.
public static class GameStart
{
	public static void Run()
	{
		Engine.Reset();
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "aldedex-test-" + Guid.NewGuid().ToString("N"));
		typeof(InitializationScript).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		typeof(AbstractSaveManager).GetField("abstractInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		new GameObject("Initialization").AddComponent<InitializationScript>();
		Engine.Step();
	}
}
