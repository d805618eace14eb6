// The start: does the Unity engine's part for the first scene, runs the frame loop and prints the levels the game loads, the messages it shows, what it logs and whether it quit.
using System;
using Rebar.Util;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// Frames without a level load or shown message after which, once a message queue exists, the
	/// run stops as waiting for the player.
	/// </summary>
	const int QuietFramesWhileWaiting = 300;

	public static int Main(string[] args)
	{
		// The optional first argument caps the frame count, default 6000; int.Parse throws on a
		// non-number.
		int maxFrames = args.Length > 0 ? int.Parse(args[0]) : 6000;
		Console.WriteLine("data " + Engine.DataPath + ", server " + Engine.ServerUrl);

		string firstScene = null;
		int lastEventFrame = 0;
		Engine.LogToConsole = false;
		// Each log line is its lower-case type and text, with the stack trace added only for
		// exceptions.
		Application.logMessageReceived += (condition, stackTrace, type) => {
			Console.WriteLine(type.ToString().ToLower() + ": " + condition + (type == LogType.Exception ? "\n" + stackTrace : ""));
		};
		// The splash level builds its objects; the first other non-additive level is stored and
		// ends the loop. Every level load resets the quiet count.
		Application.LevelLoaded += (name, additive) => {
			Console.WriteLine("level " + name + (additive ? " (additive)" : ""));
			lastEventFrame = Time.frameCount;
			if (name == GameSplashScene.Name) {
				GameSplashScene.Build();
			}
			else if (!additive) {
				firstScene = name;
			}
		};
		NotificationCenter.DefaultCenter.AddObserver(note => {
			Console.WriteLine("shown " + Describe(note.UserInfo[MessageQueue.MessageKey] as IQueueableMessage));
			lastEventFrame = Time.frameCount;
		}, MessageQueue.DidDisplayMessageNotification);

		Application.LoadLevel(GameSplashScene.Name);
		// Stops on a first scene, a quit request, or more than 300 quiet frames while a queue
		// exists, else after maxFrames.
		Engine.StepUntil(() => firstScene != null || Engine.QuitRequested
			|| (MessageQueue.ActiveQueue != null && Time.frameCount - lastEventFrame > QuietFramesWhileWaiting), maxFrames);

		// A quit wins over a scene reached in the same step.
		if (Engine.QuitRequested) {
			Console.WriteLine("the game quit");
		}
		else if (firstScene != null) {
			Console.WriteLine("went to " + firstScene);
		}
		else if (MessageQueue.ActiveQueue != null) {
			Console.WriteLine("waiting for the player");
		}
		else {
			Console.WriteLine("stopped after " + Time.frameCount + " frames");
		}
		Engine.Quit();
		return 0;
	}

	static string Describe(IQueueableMessage message)
	{
		DialogMessage dialog = message as DialogMessage;
		if (dialog != null) {
			return "message \"" + dialog.Title + "\": " + dialog.Message;
		}
		return "dialog " + message.ID;
	}
}
