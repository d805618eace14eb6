/*
 * Gives a designer in-game control over a configuration file of type T. The abstract screen shows
 * the loaded revision next to the revision named in the app config, and refreshes both lines when
 * load notifications arrive. It also offers buttons to reload, redownload, download a chosen
 * revision, revert to the built-in file, and browse values and item databases. Subclasses supply
 * Reinitialize and the Loader. Nested screens cover picking a revision, drilling into variables
 * grouped by dotted prefix, and overriding one variable with a slider whose range scales by powers
 * of ten. Observers are added in the constructor and removed on hide or pop.
 */
namespace Rebar.Util.DesignConsole
{
	using UnityEngine;
	using System;
	using System.Collections.Generic;
	using System.Text;
	using Rebar.Config;
	using Rebar.Sauron;
	
	public abstract class DesignConsoleConfigurationFileScreen <T> : DesignConsoleScreen where T : ConfigurationFile
	{
		/// <summary>
		/// Both text controls are kept as fields so UpdateRevisionDisplay can change their text in
		/// place without rebuilding the screen.
		/// </summary>
		private DesignConsoleTextControl loadedRevisionText;
		private DesignConsoleTextControl currentRevisionText;
		
		public DesignConsoleConfigurationFileScreen () : this(ConfigFileName) { }
		
		public DesignConsoleConfigurationFileScreen (string windowTitle)
			: base(windowTitle)
		{
			loadedRevisionText = new DesignConsoleTextControl (string.Empty, centerText: false);
			currentRevisionText = new DesignConsoleTextControl (string.Empty, centerText: false);
			
			AddControl (loadedRevisionText);
			AddControl (currentRevisionText);
			UpdateRevisionDisplay ();
			
			// Both notification names go to the same handler, so the revision lines refresh after
			// either kind of load; OnHide and OnPop remove these registrations.
			NotificationCenter.DefaultCenter.AddObserver(ConfigFileChanged, "ConfigFileLoaded");
			NotificationCenter.DefaultCenter.AddObserver(ConfigFileChanged, "ConfigurationLoadedNotification");
			AddButton ("Reload " + ConfigFileName, Reinitialize);
			
			AddButton ("Redownload current revision", Loader.DownloadCurrentRevisionAgain);
			AddButton ("Download specific revision", GotoDownloadConfigurationFileScreen);
			AddButton ("Revert to built in file", Loader.ReloadBuiltinConfig);
			AddText (string.Empty);
			
			AddBrowseValuesButton ();
			AddBrowseDatabaseButtons ();
		}
		
		protected virtual void AddBrowseValuesButton ()
		{
			AddButton ("Browse Values", BrowseVariables);
		}
		
		/// <summary>
		/// Virtual so a subclass can change or drop the default set of database buttons; the
		/// databases are read from ConfigurationFile.Instance when the screen is built.
		/// </summary>
		protected virtual void AddBrowseDatabaseButtons ()
		{
			AddBrowseDatabaseButton (ConfigurationFile.Instance.Inventory);
			AddBrowseDatabaseButton (ConfigurationFile.Instance.Store);
			AddBrowseDatabaseButton (ConfigurationFile.Instance.InAppPurchases);
			AddBrowseDatabaseButton (ConfigurationFile.Instance.Expirables);
			AddBrowseDatabaseButton (ConfigurationFile.Instance.UniversalCodes);
		}
		
		protected void AddBrowseDatabaseButton<TItem>(ItemDatabase<TItem> database) where TItem : Item
		{
			// The title comes from the item type name plus "s", e.g. a TItem named StoreItem gives
			// "Browse Store Items".
			AddBrowseDatabaseButton("Browse " + TypeNameToHumanName(typeof(TItem).Name) + "s", database);
		}
		
		protected void AddBrowseDatabaseButton<TItem>(string buttonTitle, ItemDatabase<TItem> database) where TItem : Item
		{
			AddButton (buttonTitle, parameters => BrowseDatabase (parameters.Displayer, database));
		}
		
		/// <summary>
		/// Puts a space before each ASCII capital that follows a non-capital. Starting with
		/// previousWasUppercase true avoids a leading space, and runs of capitals stay joined:
		/// "IAPItem" stays "IAPItem", while "Item2Code" becomes "Item2 Code" because digits count
		/// as non-capitals.
		/// </summary>
		private static string TypeNameToHumanName(string name)
		{
			var result = new StringBuilder ();
			bool previousWasUppercase = true;
			foreach (var c in name.ToCharArray ())
			{
				bool isUppercase = c >= 'A' && c <= 'Z';
				if (!previousWasUppercase && isUppercase)
				{
					result.Append (" ");
				}
				result.Append (c);
				previousWasUppercase = isUppercase;
			}
			return result.ToString ();
		}
		
		public static string ConfigFileName { get { return TypeNameToHumanName(typeof(T).Name); } }
		
		protected abstract void Reinitialize ();
		protected abstract ConfigurationFileLoader<T> Loader { get; }
		
		private void ConfigFileChanged(Notification note)
		{
			UpdateRevisionDisplay ();
		}
		private void UpdateRevisionDisplay ()
		{
			// Without a loaded instance there is no revision to show, so it writes a red warning
			// and a placeholder and returns early.
			if (ConfigurationFile.Instance == null)
			{
				loadedRevisionText.Text = "<color=red>No loaded " + ConfigFileName + "!</color>";
				currentRevisionText.Text = "-";
				return;
			}
			
			loadedRevisionText.Text = "Loaded Revision: " + ConfigurationFile.Instance.Revision;
			
			var sauron = Sauron.Instance;
			if (sauron == null)
			{
				currentRevisionText.Text = "<color=red>Sauron unavailable</color>";
			} else {
				// Reads the "configuration" dictionary from the app dictionary with null as the
				// fallback, shows its "revision" entry with -1 as the fallback, and appends the
				// "url" entry in parentheses when present.
				var config = sauron.GetAppDictionary().Get<Dictionary<string, object>, string, object>("configuration", null);
				currentRevisionText.Text = "Current (from app config): " + config.Get("revision", -1);
				string url;
				if (config != null && config.TryGetValue("url", out url))
				{
					currentRevisionText.Text += "(" + url + ")";
				}
			}
		}
		
		private void BrowseVariables (DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			parameters.Displayer.PushScreen (new DesignConsoleConfigurationFileListVariablesScreen ());
		}
		private void GotoDownloadConfigurationFileScreen (DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			parameters.Displayer.PushScreen (new DesignConsoleConfigurationFileDownloadSpecificRevision (this));
		}
		
		protected void BrowseDatabase<TItem>(DesignConsoleDisplayer displayer, ItemDatabase<TItem> database) where TItem : Item
		{
			displayer.PushScreen (new DesignConsoleConfigurationFileBrowserScreen<TItem>(database, ConfigFileName));
		}
		
		/// <summary>
		/// Observers are removed both here and in OnPop, so notifications stop reaching this screen
		/// once it is hidden or popped.
		/// </summary>
		public override void OnHide ()
		{
			NotificationCenter.DefaultCenter.RemoveObserver(this);
		}
		
		public override void OnPop ()
		{
			NotificationCenter.DefaultCenter.RemoveObserver(this);
		}
		
		
		
		private class DesignConsoleConfigurationFileDownloadSpecificRevision : DesignConsoleScreen
		{
			private int revisionToDownload;
			private DesignConsoleTextControl newURLText;
			DesignConsoleConfigurationFileScreen<T> ConfigFileScreen;
			private bool test = true;
			
			public DesignConsoleConfigurationFileDownloadSpecificRevision(DesignConsoleConfigurationFileScreen<T> configFileScreen) : base("Download new " + ConfigFileName)
			{
				ConfigFileScreen = configFileScreen;
				
				// The slider starts at the loaded revision and spans 50 revisions either way,
				// clamped at zero: a loaded revision of 30 gives a range of 0 to 80.
				revisionToDownload = ConfigurationFile.Instance.Revision;
				newURLText = new DesignConsoleTextControl (string.Empty, centerText: false);
				AddControl (newURLText);
				UpdateURLText ();
				
				AddIntSlider ("Revision", Mathf.Max(revisionToDownload - 50, 0), revisionToDownload + 50, revisionToDownload, UpdateVersionToDownload);
				
				AddToggle ("Use Test URL", test, b =>
				           {
					test = b;
					UpdateURLText();
				});
				
				
				AddButton ("Download", () =>
				           {
					configFileScreen.Loader.DownloadTestData(revisionToDownload, test);
				});
			}
			
			void UpdateVersionToDownload (float newValue)
			{
				revisionToDownload = (int)newValue;
				UpdateURLText ();
			}
			void UpdateURLText ()
			{
				newURLText.Text = URL;
			}
			
			/// <summary>
			/// Formats the selected URL template with the revision as argument {0}. The toggle
			/// picks between the test and default templates.
			/// </summary>
			private string URL { get { return string.Format (test ? ConfigFileScreen.Loader.TestURL : ConfigFileScreen.Loader.DefaultURL, revisionToDownload); } }
		}
		
		private class DesignConsoleConfigurationFileListVariablesScreen : DesignConsoleScreen
		{
			string Prefix;
			/// <summary>
			/// Maps each sub-prefix, including its trailing dot, to whether any variable under it
			/// has an override. It is cleared and rebuilt on every OnGUI pass.
			/// </summary>
			Dictionary<string, bool> displayedPrefixes = new Dictionary<string, bool> ();
			
			public DesignConsoleConfigurationFileListVariablesScreen (string prefix = null)
				: base((prefix != null) ? ConfigFileName + " Values: " + prefix + "*" : ConfigFileName + " Values")
			{
				Prefix = prefix;
			}
			
			/// <summary>
			/// Controls are drawn immediate-mode on each pass, and a DisplayOnce button reporting a
			/// click pushes the matching screen.
			/// </summary>
			public override void OnGUI (DesignConsoleDisplayer displayer)
			{
				displayedPrefixes.Clear ();
				
				var config = ConfigurationFile.Instance;
				int prefixLength = (Prefix != null) ? Prefix.Length : 0;
				
				foreach (var variableName in ConfigurationFile.Instance.EnumerateSortedVariables)
				{
					if (Prefix == null || variableName.StartsWith(Prefix))
					{
						// Searching from prefixLength finds the dot that ends the next name
						// segment. With Prefix "enemy.", "enemy.boss.hp" yields group
						// "enemy.boss.", while "enemy.speed" has no later dot and becomes a leaf
						// button "speed: <value>".
						var dotIndex = variableName.IndexOf('.', prefixLength);
						if (dotIndex != -1)
						{
							var prefix = variableName.Substring(0, dotIndex + 1);
							// An override anywhere under a group marks it true. A later variable
							// without one never resets it to false, because false is only set for
							// a new key.
							if (ConfigurationFile.HasDesignConsoleOverride(variableName))
							{
								displayedPrefixes[prefix] = true;
							} else if (!displayedPrefixes.ContainsKey(prefix)) {
								displayedPrefixes[prefix] = false;
							}
						} else {
							string buttonTitle = variableName.Substring(prefixLength) + ": " + config.GetValue(variableName, null, 0.0);
							if (ConfigurationFile.HasDesignConsoleOverride(variableName))
							{
								buttonTitle = GetModifiedTitle(buttonTitle);
							}
							if (DesignConsoleButtonControl.DisplayOnce(buttonTitle))
							{
								displayer.PushScreen(new DesignConsoleConfigurationFileVariableScreen(variableName));
							}
						}
					}
				}
				
				foreach (var kvp in displayedPrefixes)
				{
					// Strips the current prefix and adds "*", so group "enemy.boss." under
					// "enemy." is shown as "boss.*" and opens a deeper list for that prefix.
					string buttonTitle = kvp.Key.Substring(prefixLength, kvp.Key.Length - prefixLength) + "*";
					if (kvp.Value)
					{
						buttonTitle = GetModifiedTitle(buttonTitle);
					}
					if (DesignConsoleButtonControl.DisplayOnce(buttonTitle))
					{
						displayer.PushScreen(new DesignConsoleConfigurationFileListVariablesScreen(kvp.Key));
					}
				}
			}
			
			private static string GetModifiedTitle(string buttonTitle)
			{
				return "<color=red><i>" + buttonTitle + "</i></color>";
			}
		}
		
		/// <summary>
		/// Edits one variable by setting, adjusting or removing a design-console override. max and
		/// negatives hold the slider range between frames.
		/// </summary>
		private class DesignConsoleConfigurationFileVariableScreen : DesignConsoleScreen
		{
			string key;
			float max;
			bool negatives;
			
			public DesignConsoleConfigurationFileVariableScreen (string keyToDisplay) : base(keyToDisplay)
			{
				key = keyToDisplay;
				SetupMax ();
			}
			
			public override void OnGUI (DesignConsoleDisplayer displayer)
			{
				base.OnGUI(displayer);
				
				var defaultValue = ConfigurationFile.Instance.GetValue(key, null, 0.0);
				
				DesignConsoleTextControl.DisplayOnce(key, defaultValue.ToString());
				
				if (ConfigurationFile.HasDesignConsoleOverride(key))
				{
					// While an override exists, the slider runs from 0, or from -max when
					// negatives is on, up to max. Its value is written back as the override on
					// every pass.
					ConfigurationFile.SetDesignConsoleOverride(key, DesignConsoleSliderControl.DisplayOnce("Override", negatives ? -max : 0, max, (float)defaultValue, DesignConsoleSliderControl.FloatDisplayer));
					
					if (DesignConsoleButtonControl.DisplayOnce("Larger Values"))
					{
						// Each press scales the slider range by ten up or down, clamped between
						// 1e-10 and 1e10.
						max = Mathf.Min(max * 10.0f, 10000000000.0f);
					}
					if (DesignConsoleButtonControl.DisplayOnce("Smaller Values"))
					{
						max = Mathf.Max(max * 0.1f, 0.0000000001f);
					}
					
					if (DesignConsoleButtonControl.DisplayOnce(negatives ? "Positive values only" : "Negative Values"))
					{
						negatives = !negatives;
						// Leaving negative mode replaces the override with the absolute config
						// value so it falls inside the new non-negative range.
						if (!negatives)
						{
							ConfigurationFile.SetDesignConsoleOverride(key, Mathf.Abs((float)defaultValue));
						}
					}
					
					if (DesignConsoleButtonControl.DisplayOnce("Remove Override"))
					{
						ConfigurationFile.RemoveDesignConsoleOverride(key);
					}
				} else if (DesignConsoleButtonControl.DisplayOnce("Override"))
				{
					// Creating an override starts it at the config value and recomputes the range
					// around it.
					ConfigurationFile.SetDesignConsoleOverride(key, defaultValue);
					SetupMax();
				}
			}
			
			/// <summary>
			/// Sets max to the power of ten just above the value's magnitude. For 250, log10 is
			/// about 2.4, floor 2, plus 1 gives 1000. For 0.05, floor(-1.3) is -2, plus 1 gives
			/// 0.1. Values within 1e-10 of zero get 1, and a negative value turns negatives on.
			/// </summary>
			private void SetupMax ()
			{
				var defaultValue = ConfigurationFile.Instance.GetValue(key, null, 0.0);
				if (Mathf.Abs((float)defaultValue) < 0.0000000001f)
				{
					max = 1;
				} else {
					max = Mathf.Pow(10, Mathf.Floor(Mathf.Log10(Mathf.Abs((float)defaultValue))) + 1);
				}
				
				negatives = (defaultValue < 0.0);
			}
		}
	}
}
