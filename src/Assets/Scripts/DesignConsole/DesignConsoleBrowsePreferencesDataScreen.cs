/*
 * Edits saved preferences: the last selected lure, rod, reel and line as raw text, a seen flag for
 * each Tutorial enum value, and the last location. The location type grid decides which of two
 * groups is shown, a lake grid or a location grid. Each grid maps between a stored ID and its
 * position in the matching TackleBox list.
 */
using System;
using System.Linq;
using Rebar.Util.DesignConsole;

public class DesignConsoleBrowsePreferencesDataScreen : DesignConsoleScreen
{
	public DesignConsoleBrowsePreferencesDataScreen(SaveGame saveGame) : base("Preferences Data")
	{
		PreferencesData preferences = saveGame.PreferencesData;
		AddTextField("Last Lure", preferences.LastSelectedLure, (string value) => preferences.LastSelectedLure = value);
		AddTextField("Last Rod", preferences.LastSelectedRod, (string value) => preferences.LastSelectedRod = value);
		AddTextField("Last Reel", preferences.LastSelectedReel, (string value) => preferences.LastSelectedReel = value);
		AddTextField("Last Line", preferences.LastSelectedLine, (string value) => preferences.LastSelectedLine = value);

		AddText("<b>Tutorials</b>", false);
		foreach (object entry in Enum.GetValues(typeof(Tutorial)))
		{
			// Copying to a local gives each pair of toggle lambdas its own tutorial.
			Tutorial tutorial = (Tutorial)entry;
			AddToggle(tutorial.ToString(),
				() => saveGame.Tutorials.HasSeenTutorial(tutorial),
				(bool value) => saveGame.Tutorials.SetHasSeenTutorial(tutorial, value));
		}

		AddEnumSelectionGrid<PreferencesData.SceneType>("Last Location Type", preferences.LastLocationType, (PreferencesData.SceneType value) =>
		{
			preferences.LastLocationType = value;
			// Clearing the location on a type change stops an ID from one list from being kept
			// under the other type.
			preferences.LastLocation = null;
		}, -1);

		DesignConsoleSelectionGridControl.GetValue getLakeIndex = () =>
		{
			var match = TackleBox.Instance.Lakes
				.Select((lake, i) => new { lake, i })
				.FirstOrDefault(e => e.lake.ID == preferences.LastLocation);
			// Returns -1 when the stored ID matches no entry, including when it was cleared to
			// null.
			return match != null ? match.i : -1;
		};
		AddGroup(() => preferences.LastLocationType == PreferencesData.SceneType.LakeMap, new DesignConsoleControl[]
		{
			new DesignConsoleSelectionGridControl("Lake", getLakeIndex,
				TackleBox.Instance.Lakes.Select(e => e.ID).ToArray(),
				(int newIdx) => preferences.LastLocation = TackleBox.Instance.Lakes.ElementAt(newIdx).ID, 2)
		});

		DesignConsoleSelectionGridControl.GetValue getLocationIndex = () =>
		{
			var match = TackleBox.Instance.LakeLocations
				.Select((location, i) => new { location, i })
				.FirstOrDefault(e => e.location.ID == preferences.LastLocation);
			return match != null ? match.i : -1;
		};
		AddGroup(() => preferences.LastLocationType == PreferencesData.SceneType.Location, new DesignConsoleControl[]
		{
			new DesignConsoleSelectionGridControl("Location", getLocationIndex,
				TackleBox.Instance.LakeLocations.Select(e => e.ID).ToArray(),
				(int newIdx) => preferences.LastLocation = TackleBox.Instance.LakeLocations.ElementAt(newIdx).ID, 2)
		});
	}
}
