/*
 * Shows Unity's asset cache usage and two persistent data paths. Its buttons clear the cache or
 * test whether a file can be written under a chosen folder. The figures are read once, in the
 * constructor, so clearing the cache replaces this screen with a new instance to refresh them.
 * Each write test reports its outcome in a single text control at the bottom.
 */
using System;
using System.IO;

using UnityEngine;

namespace Rebar.Util.DesignConsole {
	class DesignConsoleRemoteCacheScreen : DesignConsoleScreen {
		private DesignConsoleTextControl TestResults;
		public DesignConsoleRemoteCacheScreen() : base("Remote Content Cache") {
			this.AddText("Maximum available disk space: " + Caching.maximumAvailableDiskSpace);
			this.AddText("Space free: " + Caching.spaceFree);
			this.AddText("Space occupied: " + Caching.spaceOccupied);
			// Pop and push rebuild the screen so the space figures show the state after cleaning.
			this.AddButton("Clear Cache", parameters => { Caching.CleanCache(); parameters.Displayer.PopScreen(); parameters.Displayer.PushScreen(new DesignConsoleRemoteCacheScreen()); });
			this.AddText("Persistent Data Path: " + Application.persistentDataPath);
			this.AddText("AppUtils persist path: " + ApplicationUtils.PersistentDataPath);
			this.AddButton("Test Write Access (persistentDataPath)", () => this.TestWriteAccess(Application.persistentDataPath));
			this.AddButton("Test Write Access (AppUtils)", () => this.TestWriteAccess(ApplicationUtils.PersistentDataPath));
			this.AddButton("Test Write Access (/data/data)", () => this.TestWriteAccess("/data/data/com.example.game/files"));
			this.TestResults = new DesignConsoleTextControl("No Test Results", false);
			this.AddControl(this.TestResults);
		}

		/// <summary>
		/// Creates the parent folder if it is missing, then writes (overwriting) a small file named
		/// "testFile". Success or the caught exception replaces the result text.
		/// </summary>
		private void TestWriteAccess(string basePath) {
			var testFilePath = Path.Combine(basePath, "testFile");
			try {
				var parent = Path.GetDirectoryName(testFilePath);
				if (!Directory.Exists(parent))
					Directory.CreateDirectory(parent);
				File.WriteAllText(testFilePath, "Hello, file!");
				this.TestResults.Text = "Success! Wrote to " + testFilePath;
			}
			catch (Exception e) {
				// The exception is logged as well as shown, so it also reaches Unity's log
				// handlers.
				Debug.LogException(e);
				this.TestResults.Text = "Caught exception: " + e + "\nWhile writing to path: " + testFilePath;
			}
		}
	}
}
