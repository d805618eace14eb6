/*
 * Provides a support console screen that loads a player's save data, lets staff edit it, and then
 * uploads it or applies it to the running game. Data comes from a server download by key or from
 * the local save, and both routes go through LoadDataFromString. That method parses the main
 * record and builds the editable LoadedGame. The loaded state is held in static fields, so it
 * survives this screen being rebuilt. Edits change earned and spent totals rather than balances,
 * and the review step compares LoadedGame with a save rebuilt from LoadedMainData.
 */
using System.Collections.Generic;
using System.Text;
using System;
using System.Linq;
using Rebar.Config;
using Rebar.Sauron;
using Rebar.Saving;

using Object = UnityEngine.Object;

namespace Rebar.Util.DesignConsole
{
	/// <summary>
	/// Subclasses supply the extra edit controls, the URL scheme, how a save game is built from
	/// main data, and the browse screen.
	/// </summary>
	public abstract class DesignConsoleDataRecoveryScreen<TMainData, TSaveGame,
	                                                      TGameData, TMergedTransactionData, TPromoCodeRedeemer> : DesignConsoleScreen
			where TMainData : MainDataBase<TGameData, TMergedTransactionData>
			where TSaveGame : SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer>
			where TGameData : GameDataBase
			where TMergedTransactionData : MergedTransactionDataBase
			where TPromoCodeRedeemer : PromoCodeRedeemer, new()
	{
		private DesignConsoleTextFieldControl key = null;
		private DesignConsoleTextControl status = null;

		protected static TSaveGame LoadedGame = null;
		protected static TMainData LoadedMainData = null;

		private static DesignConsoleControlGroup.ShouldBeVisibleChecker anyLoaded = null;

		public DesignConsoleDataRecoveryScreen() : base ("Data Recovery")
		{
			key = new DesignConsoleTextFieldControl("Key", string.Empty);
			AddControl(key);

			AddButton("Download data for above key", LoadData);
			AddButton("Load data from local game", LoadDataFromGame);

			status = new DesignConsoleTextControl("Load data to begin.");

			// A screen built after data was already loaded shows that data's details at once
			// instead of the placeholder text.
			if (LoadedMainData != null)
			{
				SetStatusForLoadedData();
			}

			AddControl(status);

			List<DesignConsoleControl> controls = new List<DesignConsoleControl>()
			{
				new DesignConsoleButtonControl("Browse All Data...", GotoBrowseAllDataScreenInternal),
				new DesignConsoleButtonControl("Load data into game", LoadDataIntoGame),
			};

			List<DesignConsoleControl> recoveryControls = new List<DesignConsoleControl>();
			AddRecoveryControls (recoveryControls);
			controls.AddRange(recoveryControls);

			controls.Add(new DesignConsoleButtonControl("Upload...", GotoReviewScreen));

			// The browse, load, recovery and upload controls stay hidden until a game has been
			// loaded.
			AddGroup(() => LoadedGame != null, controls.ToArray());
		}

		protected abstract void AddRecoveryControls(List<DesignConsoleControl> controls);

		protected abstract string GetRecoveryURLScheme();

		protected abstract TSaveGame CreateSaveGame(TMainData mainData);

		protected SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer> SaveManagerInstance
		{
			get
			{
				return SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer>.Instance;
			}
		}

		protected void AddDefaultCurrencyControls (List<DesignConsoleControl> recoveryControls)
		{
			recoveryControls.Add(new DesignConsoleTextControl("Currency data"));
			// Each currency's closures capture the copy made on the next line, so every field
			// reads and writes its own currency.
			foreach (CurrencyType currency in EnumUtil.GetValues<CurrencyType>(true))
			{
				CurrencyType currencyCopyForClosures = currency;
				recoveryControls.Add(CreateIntTextField(currency + " balance",
															() => LoadedGame.Currency.GetCurrency(currencyCopyForClosures).Balance,
															MakeUpdater(() => LoadedGame.Currency.GetCurrency(currencyCopyForClosures).Balance,
																		() => LoadedGame.GameData.Currency.GetEarned(currencyCopyForClosures),
																		() => LoadedGame.GameData.Currency.GetSpent(currencyCopyForClosures),
																		(i) => LoadedGame.GameData.Currency.SetEarned(currencyCopyForClosures, i),
																		(i) => LoadedGame.GameData.Currency.SetSpent(currencyCopyForClosures, i)
																		)
														)
													);
			}
		}
		
		protected void AddDefaultInventoryControls (List<DesignConsoleControl> recoveryControls)
		{
			recoveryControls.Add(new DesignConsoleTextControl("Inventory data"));
			// The item ID is copied to a local so that each field's closures keep their own item.
			foreach (InventoryItem item in ConfigurationFile.Instance.Inventory.GetItems(typeof(InventoryItem)))
			{
				var id = item.ID;
				recoveryControls.Add(CreateIntTextField(item.ID + ": " + item.Name,
															() => LoadedGame.Inventory[id],
															MakeUpdater(() => LoadedGame.Inventory[id],
																		() => LoadedGame.GameData.Inventory.GetEarned(id),
																		() => LoadedGame.GameData.Inventory.GetSpent(id),
																		(i) => LoadedGame.GameData.Inventory.SetEarned(id, i),
																		(i) => LoadedGame.GameData.Inventory.SetSpent(id, i)
																		)
														)
													);
			}
		}

		private Action<int> MakeUpdater(Func<int> getBalance, Func<int> getEarned, Func<int> getSpent, Action<int> setEarned, Action<int> setSpent)
		{
			// A value of -1 means no snapshot has been taken yet for the current LoadedGame.
			int firstEarned = -1;
			int firstSpent = -1;
			TSaveGame firstGame = null;

			Action<int> updater = (newBalance) =>
			{
				// The first edit, or the first edit after a different game is loaded, records the
				// original earned and spent totals. Later edits first restore those totals, so
				// each change is measured from the original rather than added on top of the last
				// edit.
				if (firstEarned == -1 || firstGame != LoadedGame)
				{
					firstGame = LoadedGame;
					firstEarned = getEarned();
					firstSpent = getSpent();
				}
				else
				{
					setEarned(firstEarned);
					setSpent(firstSpent);
				}

				// Lowering the balance raises spent and raising it raises earned, using the
				// balance read after the restore. Example: with a snapshot of spent 40, a read
				// balance of 60 and a new balance of 50, spent becomes 40 + 60 - 50 = 50.
				if (getBalance() > newBalance)
				{
					setSpent(firstSpent + getBalance() - newBalance);
				}
				else
				{
					setEarned(firstEarned + (newBalance - getBalance()));
				}
			};

			return updater;
		}

		protected DesignConsoleTextFieldControl CreateIntTextField(
				string label,
				Func<int> getValue,
				Action<int> setValue,
				int min = int.MinValue,
				int max = int.MaxValue)
		{
			return new DesignConsoleTextFieldControl(label,
													() => getValue().ToString(),
													(text) =>
													{
														int number;
														// Text that does not parse, or a number outside min
														// to max, is ignored and the value stays as it was.
														if (int.TryParse(text, out number))
														{
															if (number >= min && number <= max)
															{
																setValue(number);
															}
														}
													}
												);
		}

		private void SetStatusForLoadedData()
		{
			// Decodes an app version stored as major*10000 + minor*100 + patch. For example, 10203
			// gives major 1, minor 2 and patch 3.
			int major = (LoadedMainData.Metadata.AppVersion / 10000);
			int minor = (LoadedMainData.Metadata.AppVersion - (major * 10000)) / 100;
			int patch = (LoadedMainData.Metadata.AppVersion) - (major * 10000) - (minor * 100);
			status.Text = "Date Saved: " + LoadedMainData.Metadata.SaveDate.ToString("g") + 
			"\nApp Version: " + major + "." + minor + "." + patch +
			"\nDevice Name: " + LoadedMainData.Metadata.SavingDeviceName;
			
			// This is a warning only and does not stop the data from being used.
			if (LoadedMainData.Metadata.AppVersion < SaveManagerInstance.MinAppVersion)
			{
				status.Text += "\n****IMPORTANT****:\n USER WILL BE REQUIRED TO UPGRADE UPON LOADING RECOVERY DATA.";
			}

			if (string.IsNullOrEmpty(LoadedMainData.IdentityData.Provider))
			{
				status.Text += "\n****IMPORTANT****:\n USER IS NOT SIGNED IN TO FACEBOOK AND WILL BE UNABLE TO LOAD RECOVERY DATA.";
			}
		}

		private void LoadData(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			// The result arrives in a callback. On success the bytes are decoded as UTF-8 and
			// parsed, and on failure the error detail is shown in the status.
			GameDataTransfer.Instance.TransferFromServer(key.Text, (data, error) =>
			{
				if (data != null)
				{
					var str = Encoding.UTF8.GetString(data);
					LoadDataFromString(parameters, str);
				}
				else
				{
					status.Text = "Error loading data: " + error.Detail;
				}
			});
		}

		private void LoadDataFromString(DesignConsoleButtonControl.ButtonClickParameters parameters, string mainRecordValue)
		{
			TMainData loadedMainData;
			// On a parse error the fields keep whatever was loaded before, and only the status
			// text changes.
			var error = SaveManagerInstance.LoadMainRecord(mainRecordValue, out loadedMainData);

			switch (error.Code)
			{
				case ErrorCode.None:
					LoadedMainData = loadedMainData;
					// Edits go to LoadedGame, while LoadedMainData is kept so the review screen
					// can rebuild an unedited baseline from it.
					LoadedGame = CreateSaveGame(LoadedMainData);

					SetStatusForLoadedData();
					// The size line is put before the detail text that SetStatusForLoadedData just
					// wrote.
					status.Text = "Downloaded " + mainRecordValue.Length + " bytes. \n" + status.Text;

                    // Loading is still accepted when the ID is empty, but a screen is pushed
                    // telling staff to have the user sign in first.
                    if (string.IsNullOrEmpty(LoadedMainData.IdentityData.ID))
					{
						var screen = new DesignConsoleScreen("Not signed into Facebook.");
						screen.AddText("This user is not signed into Facebook. Users must be signed into Facebook in order to load recovery data. The user MUST sign into Facebook first and then resubmit their data recovery request (by sending a new message through the inbox.)");
                        parameters.Displayer.PushScreen(screen);
					}
					break;

				default:
					status.Text = "Downloaded data (" + mainRecordValue.Length + " bytes) has error: " + error.Code;
					break;
			}
		}

		private void LoadDataFromGame(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			var saveManager = SaveManagerInstance;

			var saveGameData = saveManager.CurrentSaveGame;
			// The current save is written out with fresh metadata and then parsed through the same
			// path as downloaded data, so local data is treated the same way.
			var metadata = new Metadata(saveManager.CurrentAppVersion, saveManager.MinAppVersion)
			{
				SavingDeviceName = "Game Studio Support"
			};

			var mainRecordValue = saveManager.SaveDataToString(saveGameData, metadata);

			LoadDataFromString(parameters, mainRecordValue);
		}

		private void LoadDataIntoGame()
		{
			var loadedGameData = LoadedGameDataToString();
			// Any failure is only logged to the Unity console, and nothing is shown on the screen.
			var error = SaveManagerInstance.LoadRecoveryData(loadedGameData, true);

			if (error.Code != ErrorCode.None)
			{
				UnityEngine.Debug.LogError("Error loading data into game: " + error.Code);
			}
		}

		private string LoadedGameDataToString()
		{
			var saveManager = SaveManagerInstance;
			// The metadata stamps the current and minimum app versions of this build, not the
			// versions stored in the loaded data.
			var metadata = new Metadata(saveManager.CurrentAppVersion, saveManager.MinAppVersion)
			{
				SavingDeviceName = "Game Studio Support"
			};

			var returnValue = saveManager.SaveDataToString(LoadedGame, metadata);
			return returnValue;
		}

		private void GotoBrowseAllDataScreenInternal(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			GotoBrowseAllDataScreen(parameters, LoadedGame);
		}

		protected abstract void GotoBrowseAllDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters, TSaveGame saveGame);

		private void GotoReviewScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			var screen = new DesignConsoleScreen("Review Changes");

			// ClearDataForDiff runs before the baseline save game is built from LoadedMainData,
			// and CollectDifferences then compares the edited LoadedGame against that baseline.
			LoadedMainData.ClearDataForDiff();

			var originalSaveGame = CreateSaveGame(LoadedMainData);
			var differences = new List<Difference>();
			var context = new CollectDifferencesContext();
			LoadedGame.CollectDifferences(originalSaveGame, differences, context);

			foreach (var difference in differences)
			{
				var newValue = difference.NewValue;
				var oldValue = difference.OriginalValue;

				// A difference with both values set is a change, one with no new value is a
				// deletion, and one with no original value is an addition.
				if (newValue != null && oldValue != null)
				{
					screen.AddText("CHANGED " + difference.Path);
					screen.AddText("Old Value: " + oldValue);
					screen.AddText("New Value: " + newValue);
				}
				else if (newValue == null)
				{
					screen.AddText("DELETED " + difference.Path);
					screen.AddText("Old Value: " + oldValue);
				}
				else
				{
					screen.AddText("ADDED " + difference.Path);
					screen.AddText("New Value: " + newValue);
				}

				screen.AddText(string.Empty);
			}
				
			screen.AddButton("Upload Modified Data Now", ActuallyUploadData);

			parameters.Displayer.PushScreen(screen);
		}

		private void ActuallyUploadData(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			// The upload is refused unless both the identity ID and the provider are set.
			if (string.IsNullOrEmpty(LoadedMainData.IdentityData.ID) ||
				string.IsNullOrEmpty(LoadedMainData.IdentityData.Provider))
			{
				var screen = new DesignConsoleScreen("Not signed into Facebook.");
				screen.AddText("Data without a Facebook sign in cannot be uploaded.");
				parameters.Displayer.PushScreen(screen);
			}
			else
			{
				// The review screen is popped before the progress screen is pushed, so going back
				// does not return to a review that has already been submitted.
				parameters.Displayer.PopScreen();
			
				var screen = new DesignConsoleScreen("Upload Game Data");

				var uploadStatus = new DesignConsoleTextControl("Uploading...");
				screen.AddControl(uploadStatus);

				parameters.Displayer.PushScreen(screen);

				// The save is serialized again at upload time, so it includes any edits made after
				// the review screen was opened.
				var loadedGameData = LoadedGameDataToString();
				var loadedGameDataBytes = Encoding.UTF8.GetBytes(loadedGameData);

				GameDataTransfer.Instance.TransferToServer(loadedGameDataBytes, 
															true,
															true, 
															true,
															(error) =>
															{
																// The status shows the error detail when there is
																// one, and otherwise the name of the error type.
																if (error.ErrorType == GameDataTransfer.Error.Type.NoError)
																{
																	uploadStatus.Text = "Upload Completed.";
																}
																else if (string.IsNullOrEmpty(error.Detail))
																{
																	uploadStatus.Text = error.ErrorType.ToString();
																}
																else
																{
																	uploadStatus.Text = error.Detail;
																}
															}
														);
			}
		}
	}
}
