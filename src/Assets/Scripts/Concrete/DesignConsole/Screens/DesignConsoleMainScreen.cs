/*
 * Builds the design console's root menu. It has a save button, a time scale slider and a version
 * button. It also offers protected helpers that let a derived screen add navigation buttons. Each
 * button handler pushes a newly built screen onto the displayer taken from its click parameters.
 * The save button's title comes from PlayerPrefs when the screen is built and is refreshed every
 * time the screen appears.
 */
namespace Rebar.Util.DesignConsole {
	using Rebar.Sauron;
	using Rebar.Saving;
	
	using UnityEngine;

	public class DesignConsoleMainScreen : DesignConsoleScreen {
		private DesignConsoleButtonControl saveButton;
		
		public DesignConsoleMainScreen() {
			// The title starts empty and is filled in by UpdateSaveButtonText on the next line, so
			// the field must be assigned before that call, which writes its Title.
			this.saveButton = new DesignConsoleButtonControl(string.Empty, this.GotoSaveScreen);
			
			this.UpdateSaveButtonText();
			this.AddControl(this.saveButton);
			
			// The getter and setter act on Time.timeScale directly, so the slider always shows the
			// live value, and 0 stops time-scaled updates.
			this.AddSlider("Time Scale", 0, 1, delegate () {
				return Time.timeScale;
			}, delegate(float value) {
				Time.timeScale = value;
			});

			// The build number is joined into the label once, at construction.
			this.AddButton("Version Info (build " + AppVersion.BuildNumber + ")", this.ShowVersion);
		}

		protected void AddPlayerSettings() {
			this.AddButton("Player Settings", this.GotoPlayerSettingsScreen);
		}

		protected void AddFiles() {
			this.AddButton("Files", this.GotoFilesScreen);
		}

		protected void AddLogging() {
			this.AddButton("Logging", this.GotoLoggingScreen);
		}

		protected void AddRemoteContentCache() {
			this.AddButton("Remote Content Cache", this.GotoCacheScreen);
		}

		protected void AddHockeyApp() {
			this.AddButton("HockeyApp", this.GotoHockeyAppScreen);
		}

		protected void AddFonts() {
			this.AddButton("Fonts", this.GotoFontsScreen);
		}

		protected void AddGraphics() {
			this.AddButton("Graphics", this.GotoGraphicsScreen);
		}

		/// <summary>
		/// The type arguments are only passed on, so the Cognito screen pushed on click is built
		/// with the same five types the caller supplies.
		/// </summary>
		protected void AddCognito<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer>(
				SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer> instance = null)
				where TMainData : MainDataBase<TGameData, TMergedTransactionData>
				where TSaveGame : SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer>
				where TGameData : GameDataBase
				where TMergedTransactionData : MergedTransactionDataBase
				where TPromoCodeRedeemer : PromoCodeRedeemer, new() {
			this.AddButton("Cognito", this.GotoCognitoScreen<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer>);
		}

		/// <summary>
		/// Adds seven buttons in this fixed order; AddCognito is not among them since it needs type
		/// arguments from the caller.
		/// </summary>
		protected void AddSupplementaryScreens() {
			this.AddPlayerSettings();
			this.AddFiles();
			this.AddLogging();
			this.AddRemoteContentCache();
			this.AddHockeyApp();
			this.AddFonts();
			this.AddGraphics();
		}

		/// <summary>
		/// This and each Goto handler build a new screen on every click rather than reusing one.
		/// </summary>
		private void ShowVersion(DesignConsoleButtonControl.ButtonClickParameters parameters) {
			parameters.Displayer.PushScreen(new DesignConsoleVersionScreen());
		}

		private void GotoSaveScreen(DesignConsoleButtonControl.ButtonClickParameters parameters) {
			parameters.Displayer.PushScreen(new DesignConsoleSaveScreen());
		}

		private void GotoFilesScreen(DesignConsoleButtonControl.ButtonClickParameters parameters) {
			parameters.Displayer.PushScreen(new DesignConsoleFilesScreen());
		}

		private void GotoCacheScreen(DesignConsoleButtonControl.ButtonClickParameters parameters) {
			parameters.Displayer.PushScreen(new DesignConsoleRemoteCacheScreen());
		}

		private void GotoPlayerSettingsScreen(DesignConsoleButtonControl.ButtonClickParameters parameters) {
			parameters.Displayer.PushScreen(new DesignConsolePlayerSettingsScreen());
		}

		private void GotoCognitoScreen<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer>(DesignConsoleButtonControl.ButtonClickParameters parameters) 
				where TMainData : MainDataBase<TGameData, TMergedTransactionData>
				where TSaveGame : SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer>
				where TGameData : GameDataBase
				where TMergedTransactionData : MergedTransactionDataBase
				where TPromoCodeRedeemer : PromoCodeRedeemer, new() {
			parameters.Displayer.PushScreen(new DesignConsoleCognitoScreen<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer>());
		}
		
		/// <summary>
		/// Rereads the stored slot so a change made while another screen was on top shows when this
		/// one returns.
		/// </summary>
		public override void OnAppear() {
			this.UpdateSaveButtonText();
		}
		
		private void UpdateSaveButtonText() {
			// -1 is both the default for a missing key and the "not saving" marker; a stored 3
			// gives "Save: Writing to slot 3".
			var saveSlot = PlayerPrefs.GetInt("GameplayConfigurationConstantsSaveSlot", -1);
			string saveButtonText;
			if (saveSlot == -1) {
				saveButtonText = "Save: Not Saving Changes";
			}
			else {
				saveButtonText = "Save: Writing to slot " + saveSlot;
			}
			this.saveButton.Title = saveButtonText;
		}

		private void GotoLoggingScreen(DesignConsoleButtonControl.ButtonClickParameters parameters) {
			parameters.Displayer.PushScreen(new DesignConsoleLoggingScreen());
		}
		
		private void GotoHockeyAppScreen(DesignConsoleButtonControl.ButtonClickParameters parameters) {
			parameters.Displayer.PushScreen(new DesignConsoleHockeyAppScreen());
		}
		
		private void GotoFontsScreen(DesignConsoleButtonControl.ButtonClickParameters parameters) {
			parameters.Displayer.PushScreen(new DesignConsoleFontsScreen());
		}

		/// <summary>
		/// Unlike the other screens, the graphics screen is given the displayer itself at
		/// construction.
		/// </summary>
		private void GotoGraphicsScreen(DesignConsoleButtonControl.ButtonClickParameters parameters) {
			parameters.Displayer.PushScreen(new DesignConsoleGraphicsScreen(parameters.Displayer));
		}
	}
}
