/*
 * Offers one button that deletes every PlayerPrefs key, writes the change to disk, then pops this
 * screen off the displayer.
 */
namespace Rebar.Util.DesignConsole {
	using UnityEngine;
	
	public class DesignConsolePlayerSettingsScreen : DesignConsoleScreen {
		public DesignConsolePlayerSettingsScreen() : base("Player Settings") {
			this.AddButton("Clear Settings", this.ClearSettings);
		}

		private void ClearSettings(DesignConsoleButtonControl.ButtonClickParameters parameters) {
			PlayerPrefs.DeleteAll();
			PlayerPrefs.Save();
			parameters.Displayer.PopScreen();
		}
	}
}
