using UnityEngine;
using System;
using System.Collections.Generic;
using Rebar.Util;
using Rebar.Saving;
using Rebar.Identity;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Security.Cryptography;
using SyncResultListener = System.Action<Rebar.Saving.AbstractSaveManager.SyncResult>;

namespace Rebar.Saving
{
	public abstract class SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer> : AbstractSaveManager
		where TMainData : MainDataBase<TGameData, TMergedTransactionData>
		where TSaveGame : SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer>
		where TGameData : GameDataBase
		where TMergedTransactionData : MergedTransactionDataBase
		where TPromoCodeRedeemer : PromoCodeRedeemer, new()
	{
		// Notifications
		private const string RecoveryDataConflictKey = "RecoveryData";
		public const string DataWillReloadNotification = "SaveManagerDataWillReload";
		public const string DataDidReloadNotification = "SaveManagerDataDidReload";
		public const string DataReloadReasonKey = "DataReloadReason";
		public const int DataReloadReasonLogout = 1;
		public const int DataReloadReasonSync = 2;

		public const int PauseSavePriority = 10;

		// Various time constants in milliseconds
		private const long TrySyncIntervalMillis = 250;
		private const long AuthorizationTimeoutMillis = 8000;

		// Seconds between pause and resume to force a sync on resume.
		private const float PauseSynchronizeTimeThreshold = 900f;

		// Note on naming: Fields should be named "lowerCaseCamelCase", while properties should be named "UpperCaseCamelCase".
		// The underlying backing field for a property "Foo" is "foo".

		private IdentityProvider provider;
		private static bool savingDisabled;

		private bool hasUnsynchronizedData;


		public readonly int CurrentAppVersion;
		public readonly int MinAppVersion;

		private TSaveGame currentSaveGame;
		public TSaveGame CurrentSaveGame
		{
			get 
			{
				if (currentSaveGame == null) {
					MakeNewSaveGame();
				}
				return currentSaveGame;	
			}
		}

		private List<SyncResultListener> syncResultListeners = new List<SyncResultListener>();

		private DateTime lastSync;
		public DateTime LastSync 
		{
			get { return lastSync; }
			private set
			{
				lastSync = value;
				// PlayerPrefs can't save longs, so take the two ints apart...
				long longValue = value.Ticks;
				PlayerPrefs.SetInt("lastSync1", (int)(longValue >> 32));
				PlayerPrefs.SetInt("lastSync2", (int)longValue);
			}
		}

		// This is set when we have some data to load but we're in the middle of signing in.
		private string waitingRecoveryData;
		private bool recoveryDataForSupport;

		// We've signed out while the app is running, so reset everything to a new game
		public void SignOutAndResetGame()
		{
			Dictionary<string, object> userInfo = new Dictionary<string, object>() { { DataReloadReasonKey, DataReloadReasonLogout } };
			NotificationCenter.DefaultCenter.PostNotification(DataWillReloadNotification, AbstractInstance, userInfo);

			if (provider != null) {
				Backing.RemoveIdentityProvider(provider);

				if (provider.Authenticated) {
					provider.Logout(null);
				}

				Backing.WipeData();
			}

			conflicted = false;
			MakeNewSaveGame();
			LastSync = new DateTime(0);
			DataDidReload();
			NotificationCenter.DefaultCenter.PostNotification(DataDidReloadNotification, AbstractInstance, userInfo);
		}

		private void MakeNewSaveGame()
		{
			if (currentSaveGame != null) {
				currentSaveGame.ResignCurrentGameBase();
			}

			currentSaveGame = CreateNewSaveGame();
			currentSaveGame.BecomeCurrentGameBase();
		}


		// Instance
		// ------------------------------------------------

		// Since we have generic types, we need a separate, typed Instance property here.
		public static SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer> Instance
		{
			get { return (SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer>)AbstractSaveManager.AbstractInstance; }
		}

		// -------------------
		// ONLY FOR TESTING
		// -------------------
		public static void ResetInstanceForTest(SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer> mockedInstance)
		{
			if (AbstractSaveManager.abstractInstance == null) {
				AbstractSaveManager.abstractInstance = mockedInstance;
			}
			// If this is not null, then a legit singleton object has been created. 
			// Proceed to reset it (without messing up all the existing instance setup like persistent backings etc.
			else {
				// Just reset the currentSaveGame to null, since we aren't interested in the other data
				Instance.currentSaveGame = null;
			}
		}

		public static void LoadDataForTest()
		{
			Instance.SyncSucceeded(null, null);
		}
		// --------------------

		private void DebugLog(string message)
		{
			SaveBacking.DebugLog(message);
		}


		// Constructor
		// ------------------------------------------------
		public SaveManager(SaveBacking backing, int currentAppVersion, int minAppVersion)
		{
			this.CurrentAppVersion = currentAppVersion;
			this.MinAppVersion = minAppVersion;

			this.Encoding = SaveEncoding.Ascii85;

			if (AbstractSaveManager.abstractInstance != null) {
				throw new InvalidOperationException("Re-initializing SaveManager is not supported.");
			}

			long longValue = (((long)(uint)PlayerPrefs.GetInt("lastSync1")) << 32) | (uint)PlayerPrefs.GetInt("lastSync2");
			if (longValue >= DateTime.MinValue.Ticks && longValue <= DateTime.MaxValue.Ticks) {
				lastSync = new DateTime(longValue);
			} else {
				lastSync = new DateTime();
			}


			if (!backing.Supported) {
				DebugLog("Provided backing is not supported. Using a local file backing.");
				Backing = new LocalFileSaveBacking();
			} else {
				Backing = backing;
			}

			Backing.ConflictHandler = HandleConflict;
			Backing.SyncSucceeded += SyncSucceeded;
			Backing.SyncFailed += SyncFailed;

			TSaveGame loadedGame;
			TMainData loadedMainData;
			Error loadError = LoadData(out loadedGame, out loadedMainData);
			HandleLoadingGame(false, loadError, loadedGame, loadedMainData);

			// Global events
			Aragog runner = Rebar.Util.Aragog.Instance;
			runner.RunOnPause(OnPause, SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer>.PauseSavePriority);
			runner.OnResume += OnResume;
			runner.OnShutdown += OnShutdown;

			AbstractSaveManager.abstractInstance = this;
		}

		public IdentityProvider IdentityProvider
		{
			get { return provider; }

			set
			{
				if (provider != null && provider.Authenticated) {
					Debug.LogWarning("Replacing an authenticated provider. This may or may not work correctly");
					RemoveIdentityProvider(provider);
				}

				provider = value;
				if (provider != null) {
					NotificationCenter.DefaultCenter.AddObserver(IdentityProviderAuthenticationChanged, "IdentityProviderAuthenticationChangedNotification", provider, false);
					if (provider.Authenticated) {
						DebugLog("Identity Provider is already authenticated");
						AddOrRemoveProvider(provider);
					}
					if (provider.AuthenticationState == IdentityProvider.State.PreviouslyAuthenticated) {
						DebugLog("Identity provider " + provider + " was previously authenticated; trying to restore that");
						provider.RestorePreviousSession(RestorePreviousSessionListener);
					}
				}
			}
		}

		public override SaveBacking Backing
		{
			get;
			protected set;
		}

		public SaveEncoding Encoding
		{
			get;
			set;
		}

		public override ISaveGameBase CurrentSaveGameBase
		{
			get { return this.CurrentSaveGame; }
		}



		// Identity Management
		// ------------------------------------------------

		private void IdentityProviderAuthenticationChanged(Notification note)
		{
			IdentityProvider identityProvider = (IdentityProvider)note.Sender;
			DebugLog("IdentityProviderAuthenticationChanged: " + identityProvider.ProviderName + " is now " + (identityProvider.Authenticated ? "authenticated" : "NOT authenticated"));
			AddOrRemoveProvider(identityProvider);
		}

		// Returns true if the provider can't currently sign in although the game is linked to an account
		public bool CheckForSigninError()
		{
			if (provider.AuthenticationState == IdentityProvider.State.UnableToAuthenticate ||
				provider.AuthenticationState == IdentityProvider.State.PreviouslyAuthenticated) {
				if (!string.IsNullOrEmpty(currentSaveGame.Identity.ID)) {
					return true;
				}
			}
			return false;
		}

		private void AddOrRemoveProvider(IdentityProvider provider, SyncResultListener resultListener = null)
		{
			if (provider.Authenticated) {
				string newProviderKey = provider.ProviderKey;
				string newIdentity = provider.Identity;

				if (CurrentSaveGame.Identity.Provider == newProviderKey && CurrentSaveGame.Identity.ID == newIdentity) {
					DebugLog(provider.ProviderName + " account " + provider.HumanReadableIdentity + " (" + provider.Identity + ") is already associated with this game. Safe to use.");
					AddIdentityProvider(provider, resultListener);
				} else if (!string.IsNullOrEmpty(CurrentSaveGame.Identity.Provider)) {
					string oldHumanReadableName = CurrentSaveGame.Identity.IdentityName;
					if (!string.IsNullOrEmpty(oldHumanReadableName)) {
						DisplayMessage(Message.LinkedToAnotherAccountKnown, provider.LocalizedProviderName, oldHumanReadableName);
					} else {
						DisplayMessage(Message.LinkedToAnotherAccountUnknown, provider.LocalizedProviderName);
					}

					if (resultListener != null) {
						resultListener(SyncResult.Error);
					}
				} else { 
					// Link the game to this account
					DebugLog("Linking new " + provider.ProviderName + " account " + provider.HumanReadableIdentity + " (" + provider.Identity + ") because the user explicitly requested it be linked.");
					this.CurrentSaveGame.Identity.Provider = provider.ProviderKey;
					currentSaveGame.Identity.ID = provider.Identity;
					this.CurrentSaveGame.Identity.IdentityName = provider.HumanReadableIdentity;

					AddIdentityProvider(provider, resultListener);
				}
			} else {
				// Backing changed so we should remove it temporarily
				RemoveIdentityProvider(provider, resultListener);
			}
		}

		private void RemoveIdentityProvider(IdentityProvider provider, SyncResultListener resultListener = null)
		{
			Backing.RemoveIdentityProvider(provider);

			if (resultListener != null) {
				resultListener(SyncResult.Error);
			}
		}

		public void LinkAccount(IdentityProvider provider, SyncResultListener resultListener)
		{
			AddOrRemoveProvider(provider, resultListener);
			DebugLog("After LinkAccount: Identity in the current game: " + currentSaveGame.Identity);
		}

		private void AddIdentityProvider(IdentityProvider provider, SyncResultListener resultListener = null)
		{
			var providerIdentityName = provider.HumanReadableIdentity;
			if (providerIdentityName != null) {
				CurrentSaveGame.Identity.IdentityName = providerIdentityName;
			}

			// Check if this would cause a transition between synced and unsynced.
			var oldCount = Backing.ProviderCount;

			Backing.AddIdentityProvider(provider);
			var newCount = Backing.ProviderCount;

			// we have a backing now
			if (oldCount <= 0 && newCount > 0) {
				Synchronize(false, false, resultListener);
			}
			// we don't have a backing now
			else if (newCount <= 0 && resultListener != null) {
				resultListener(SyncResult.Error);
			}
		}


		// Sync support
		// ------------------------------------------------
		private bool syncInProgress;

		private long syncFirstRequested;

		// We've requested a re-sync from inside our sync successful listener
		private bool resyncRequested;

		public void Synchronize(bool syncAgainEvenIfAlreadySyncing = false, bool wait = false, SyncResultListener resultListener = null)
		{
			Synchronize(false, syncAgainEvenIfAlreadySyncing, wait, resultListener);
		}


		private string dataAtSyncStart;
		private void Synchronize(bool isRetry, bool syncAgainEvenIfAlreadySyncing, bool wait, SyncResultListener resultListener)
		{
			if (syncInProgress) {
				if (syncAgainEvenIfAlreadySyncing) {
					DebugLog("Synchronize: Sync requested when sync was already in progress (will restart later)");
					resyncRequested = true;
					if (resultListener != null) {
						nextSyncResultListeners.Add(resultListener);
					}
				} else {
					DebugLog("Synchronize: Sync requested when sync was already in progress (skipping)");
					if (resultListener != null) {
						resultListener(AbstractSaveManager.SyncResult.Error);
					}
				}
				return;
			}

			if (resultListener != null) {
				syncResultListeners.Add(resultListener);
			}
			if (waitingRecoveryData != null) {
				DebugLog("Applying waiting recovery data instead of synchronizing.");
				string backingResult = null;
				if (recoveryDataForSupport) {
					backingResult = waitingRecoveryData;
				} else {
					// Get the current data in the backing directly
					string currentBackingRecord = Backing.GetData();
					ConflictResolution conflictResolution = HandleConflict(currentBackingRecord, waitingRecoveryData, RecoveryDataConflictKey);
					if (conflictResolution.Type == ConflictResolutionType.Cancel) {
						// Give up if there was a conflict and we're not told to resolve it
						return;
					} else if (conflictResolution.Type == ConflictResolutionType.Remote) {
						backingResult = waitingRecoveryData;
					} else if (conflictResolution.Type == ConflictResolutionType.NewData) {
						backingResult = conflictResolution.NewData;
					}
				}

				if (backingResult != null) {
					Backing.PutData(backingResult);
					if (!recoveryDataForSupport) {
						// The game in memory is not the record just put: the sync replaces it, and nothing saves over the record before then
						conflicted = true;
					}
				}
				waitingRecoveryData = null;

				if (recoveryDataForSupport) {
					// Support data doesn't need to be synchronized - it's a snapshot only.
					// Just pretend like the sync succeeded - we're done.
					recoveryDataForSupport = false;
					SyncSucceeded(null, null);
					return;
				}
			}

			if (!isRetry) {
				syncFirstRequested = TimeManager.GetElapsedRealtime();
			}

			if (!Backing.CanSync) {
				RetrySyncLater();
				return;
			}

			DebugLog("Synchronize: Starting sync");
			syncInProgress = true;
			try {
				// Record the data as it is at the start of the sync; if it has changed by the time sync succeeds,
				// we are out of date.
				dataAtSyncStart = Backing.GetData();
				Backing.Synchronize(wait);
			} catch (Exception exception) {
				Debug.LogException(exception);
				syncInProgress = false;
				NotifySyncResultListeners(SyncResult.Error);
			}
		}

		// Backing can't sync right now, but we want to sync later. Schedule a
		// a new sync attempt with a short delay
		private void RetrySyncLater()
		{
			long now = TimeManager.GetElapsedRealtime();
			if (now - syncFirstRequested + TrySyncIntervalMillis > AuthorizationTimeoutMillis) {
				DebugLog("Giving up attempt to synchronize (timed out.)");
				NotifySyncResultListeners(SyncResult.Error);
			} else {
				ThreadingUtil.Instance.RunLater(() =>
                    {
                        Synchronize(true, false, false, null);
                    }, TrySyncIntervalMillis / 1000f
                );
			}
		}

		private void SyncSucceeded(object sender, SyncSucceededEventArgs args)
		{
			DebugLog("SyncSucceeded");

			syncInProgress = false;
			hasUnsynchronizedData = false;

			LastSync = DateTime.Now;

			TSaveGame loadedSaveGame;
			TMainData loadedMainData;
			Error loadError = LoadData(out loadedSaveGame, out loadedMainData);
			HandleLoadingGame(true, loadError, loadedSaveGame, loadedMainData);

			// Call this after HandleLoadingGame so that the presentConflict listener can check ConflictResolutoin
			NotifySyncResultListeners(SyncResult.Success);

			if (resyncRequested) {
				DebugLog("Starting another sync because a resync was requested");
				resyncRequested = false;
				// Swap out the next-syncResultListeners list so that the next call to Sync can generate a different one
				List<SyncResultListener> tempListeners = nextSyncResultListeners;
				nextSyncResultListeners = syncResultListeners;
				syncResultListeners = tempListeners;
				Synchronize(false, false, null);
			}
		}

		// Used to prevent re-entrant calls to presentConflict from HandleLoadingGame, but still allow presentConflict
		// to be called from NotifySyncResultListeners after HandleLoadingGame is otherwise complete.
		private bool conflicted = false;
		private string resolvedConflictKey = null;
		private ConflictResolution nextConflictResolution = ConflictResolution.CancelResolution;

		private void SyncFailed(object sender, SyncFailedEventArgs args)
		{
			DebugLog("SyncFailed (" + args + ")");
			syncInProgress = false;

			// The failed sync was caused by the user being presented with a conflict which they can resolve
			if (conflicted && nextConflictResolution.Type == ConflictResolutionType.Cancel) {
				NotifySyncResultListeners (SyncResult.Conflict);
				NotifySyncResultListeners (SyncResult.Conflict, nextSyncResultListeners);
			} else {
				NotifySyncResultListeners(SyncResult.Failed);
				NotifySyncResultListeners(SyncResult.Failed, nextSyncResultListeners);

				// Get new token in case the problem was with the old one
				if (this.IdentityProvider != null) {
					this.IdentityProvider.ValidateToken();
				}
			}
		}

		// Listeners which were registered while a sync was already in progress.
		// Once the sync is finished, we will swap these out for the syncResultListeners, so that any attempts to
		// call Sync within the kick-off sync are treated as the first call to Sync during the next sync
		private List<SyncResultListener> nextSyncResultListeners = new List<SyncResultListener>();
		private void NotifySyncResultListeners(SyncResult result, List<SyncResultListener> listeners = null)
		{
			if (listeners == null) {
				listeners = syncResultListeners;
			}
			List<SyncResultListener> listenersToNotify = new List<SyncResultListener>(listeners);
			listeners.Clear();
			foreach(SyncResultListener nextListener in listenersToNotify) {
				try {
					nextListener(result);
				} catch (Exception exception) {
					Debug.LogException(exception);
				}
			}
		}
		// -------------


		// Handling loading a game
		// ------------------------------------------------
		private void HandleLoadingGame(bool fromSync, Error error, TSaveGame saveGame, TMainData mainData)
		{
			switch (error.Code) {
			case ErrorCode.NoError:
				if (fromSync) {
					if (saveGame != null) {
						// We want to hang on to the data from when we started syncing...
						TMainData dataAtStart;
						TSaveGame gameAtStart = null;
						Error saveGameLoadError = this.LoadRecord(dataAtSyncStart, out dataAtStart);
						if (saveGameLoadError.Code == ErrorCode.NoError) {
							saveGameLoadError = LoadSaveGameFromMainData(dataAtStart, out gameAtStart);
						}
						if (saveGameLoadError.Code != ErrorCode.NoError) {
							Debug.LogWarning("Couldn't reload data from sync start: " + saveGameLoadError.Code);
						}

						if (currentSaveGame == null || conflicted
							|| (ShouldReplaceCurrentGameWithGame(currentSaveGame, saveGame) && (gameAtStart == null || ShouldReplaceCurrentGameWithGame(gameAtStart, saveGame)))) {
							// Send out our will-be-replaced notifications
							Dictionary<string, object> userInfo = new Dictionary<string, object>() { { DataReloadReasonKey, DataReloadReasonSync } };
							NotificationCenter.DefaultCenter.PostNotification(DataWillReloadNotification, this, userInfo);

							if (this.currentSaveGame != null) {
								saveGame.Merge(this.currentSaveGame);
								this.currentSaveGame.ResignCurrentGameBase();
							}
							conflicted = false;
							currentSaveGame = saveGame;
							if (saveGame != null) {
								saveGame.BecomeCurrentGameBase();
							}

							DataDidReload();
							NotificationCenter.DefaultCenter.PostNotification(DataDidReloadNotification, this, userInfo);
						} else {
							currentSaveGame.Merge(mainData);
						}
					}
				} else {
					if (this.currentSaveGame != null) {
						this.currentSaveGame.ResignCurrentGameBase();
					}
					this.currentSaveGame = saveGame;
					if (saveGame != null) {
						saveGame.BecomeCurrentGameBase();
					}
				}

				DidLoadGame();
				break;

			case ErrorCode.NoData:
				if (!fromSync) {
					DebugLog("No existing save game data");
				}
				break;

			case ErrorCode.IncomprehensibleData:
			case ErrorCode.BadChecksum:
			case ErrorCode.DeserializationError:
			case ErrorCode.ValidationError:
			case ErrorCode.ForbiddenData:
				var exception = error.Exception;
				if (exception != null) {
					Debug.LogException(exception);
				}
				DisplayMessage(Message.ErrorLoadingData, error.Code.ToUserFriendlyString());
				break;

			case ErrorCode.IncompatibleData:
				ReportIncompatibleVersionError(error);
				break;

			default:
				Debug.LogError("Unhandled error: " + error.Code);
				DisplayMessage(Message.UnknownErrorLoadingData, error.Code.ToUserFriendlyString());
				break;
			}

			if (fromSync == false && currentSaveGame == null) {
				MakeNewSaveGame();
			}
		}

		// Called when the provider has finished trying to restore a previous session
		private void RestorePreviousSessionListener(IdentityProvider provider, IdentityProviderError? error)
		{
			if (error != null) {
				DisplayMessage(SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer>.Message.RestoreLoginError, error.Value.GetErrorMessage(), provider.LocalizedProviderName);
			}
		}
		// ------------------------------

		// Pausing / Resuming
		private float pausedTime;
		private void OnPause()
		{
			pausedTime = Time.realtimeSinceStartup;
			SaveOnLeave(false);
		}

		private void OnShutdown()
		{
			SaveOnLeave(true);
		}

		private void OnResume()
		{
			if (Backing.SupportsSyncing) {
				// Only if it's been a "significant" amount of time, will we automatically sync to be sure we're up to date.
				float timeSincePause = Time.realtimeSinceStartup - pausedTime;
				if (timeSincePause > PauseSynchronizeTimeThreshold) {
					Synchronize(true);
				}
			}
		}

		private void SaveOnLeave(bool blockCurrentThreadUntilSyncCompletes)
		{
			WillSaveForPause();
			SaveData(true, false, blockCurrentThreadUntilSyncCompletes);
		}
		// ------------------------------

		private ConflictResolution HandleConflict(string localRecord, string remoteRecord, string conflictKey)
		{
			TMainData localMainData, remoteMainData;
			Error localError = LoadMainRecord(localRecord, out localMainData);
			if (localError.Code == ErrorCode.NoData) {
				return ConflictResolution.RemoteResolution;
			}

			Error remoteError = LoadMainRecord(remoteRecord, out remoteMainData);
			if (remoteError.Code == ErrorCode.NoData) {
				return ConflictResolution.LocalResolution;
			}

			if (localError.Code == ErrorCode.IncompatibleData || remoteError.Code == ErrorCode.IncompatibleData) {
				ThreadingUtil.Instance.RunOnUnityMainThread(() => {
					if (localError.Code == ErrorCode.IncompatibleData) {
						ReportIncompatibleVersionError(localError);
					} else {
						ReportIncompatibleVersionError(remoteError);
					}
				}, 0);
				DebugLog("Aborting sync due to version error");
				return ConflictResolution.CancelResolution;
			}

			if (localError.Code == ErrorCode.NoError || remoteError.Code == ErrorCode.NoError) {
				if (localError.Code == ErrorCode.NoError && remoteError.Code == ErrorCode.NoError) {
					// Don't present a conflict if it's trivial
					if (IsNonmergeableDataTrivial(localMainData)) {
						nextConflictResolution = ConflictResolution.RemoteResolution;
					} else if (IsNonmergeableDataTrivial(remoteMainData)) {
						nextConflictResolution = ConflictResolution.LocalResolution;
					} else if (ConflictResolutionRequiresUserAction(localMainData, remoteMainData)) {
						conflicted = true;

						// Allow user to resolve only once using this key (keys should be different each time there is a new conflict due to the data being changed actively)
						if (conflictKey != resolvedConflictKey) {
							nextConflictResolution = ConflictResolution.CancelResolution;
						}
						if (nextConflictResolution.Type == ConflictResolutionType.Local || nextConflictResolution.Type == ConflictResolutionType.Remote) {
							// The user has already resolved 
						} else {
							// The data is not trivial, and we can't resolve it ourselves, so offer it to the user on the main thread
							TSaveGame gameFromLocalData = CreateSaveGameFromData(localMainData);
							gameFromLocalData.Merge(remoteMainData);
							TSaveGame gameFromRemoteData = CreateSaveGameFromData(remoteMainData);
							gameFromRemoteData.Merge(localMainData);

							ThreadingUtil.Instance.RunOnUnityMainThread(() => {
								PresentConflictToUser(localMainData, remoteMainData, conflictKey);
							}, 0);

							DebugLog("Aborting sync to wait for user input on conflict resolution");
							return ConflictResolution.CancelResolution;
						}

					} else {
						nextConflictResolution = AutomaticResolution(localMainData, remoteMainData);
					}

					TMainData mainDataToUse = nextConflictResolution.Type == ConflictResolutionType.Local ? localMainData : remoteMainData;
					TMainData mainDataToMerge = nextConflictResolution.Type == ConflictResolutionType.Local ? remoteMainData : localMainData;

					// Reset this so future conflicts are dealt with correctly
					nextConflictResolution = ConflictResolution.CancelResolution;

					// We need data from both records, so let the save game merge the other record in, then save the result
					TSaveGame mergedGame = CreateSaveGameFromData(mainDataToUse);
					mergedGame.Merge(mainDataToMerge);

					mainDataToUse.ClearBytesForMerge();
					
					var mergedRecord = SaveRecord(mainDataToUse);
					if (mergedRecord == null) {
						Debug.LogError("Unable to produce new record when merging data.");

						return ConflictResolution.CancelResolution;
					}
					return ConflictResolution.ResolutionWithValue(mergedRecord);
				} else {
					// We can't load one of the records for some reason. However, IncompatibleData already handled above.
					var errorLocalized =  (localError.Code != ErrorCode.NoError) ? SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer>.Message.ErrorLoadingConflictLocalData : SaveManager<TMainData, TSaveGame, TGameData, TMergedTransactionData, TPromoCodeRedeemer>.Message.ErrorLoadingConflictRemoteData;
					var errorDetail = ((localError.Code != ErrorCode.NoError) ? localError : remoteError).Code.ToUserFriendlyString();
					ThreadingUtil.Instance.RunOnUnityMainThread(() => 
					{
						DisplayMessage(errorLocalized, errorDetail);
					}, 0);

					// if local bad use remote, otherwise use local
					var isLocalBad = localError.Code != ErrorCode.NoError;
					return isLocalBad ? ConflictResolution.RemoteResolution : ConflictResolution.LocalResolution;
				}
			}

			return ConflictResolution.RemoteResolution;
		}

		// Subclasses can override this to automatically resolve conflicts
		protected virtual ConflictResolution AutomaticResolution(TMainData localData, TMainData remoteData)
		{
			return ConflictResolution.LocalResolution;
		}

		private void ReportIncompatibleVersionError(Error error)
		{
			// This means we're going to stop saving everything from this run, because it would just bloat up the record
			savingDisabled = true;
			string requiredVersion = error.UserInfo.Get<string, string, object>("appVersion", null);
			string recordVersion = error.UserInfo.Get<string, string, object>("recordVersion", null);
			if (requiredVersion != null) {
				ReportIncompatibleVersion(Message.IncompatibleVersionError, requiredVersion);
			} else {
				ReportIncompatibleVersion(Message.IncompatibleRecordVersionError, recordVersion);
			}
		}

		public bool IsRecoveryConflict(string conflictKey)
		{
			return conflictKey == RecoveryDataConflictKey;
		}

		public void Resolve(bool useRemoteData, string resolveKey, SyncResultListener resultListener)
		{
			nextConflictResolution = useRemoteData ? ConflictResolution.RemoteResolution : ConflictResolution.LocalResolution;
			resolvedConflictKey = resolveKey;
			Synchronize(false, false, resultListener);
		}

		protected abstract void DisplayMessage(Message message, params object[] formatArguments);
		protected abstract bool IsNonmergeableDataTrivial(TMainData data);
		protected abstract bool ConflictResolutionRequiresUserAction(TMainData local, TMainData remote);
		protected abstract bool ShouldReplaceCurrentGameWithGame(TSaveGame currentGame, TSaveGame newGame); 
		protected abstract void PresentConflictToUser(TMainData local, TMainData remote, string resolutionKey);
		protected abstract TSaveGame CreateNewSaveGame();
		protected abstract TSaveGame CreateSaveGameFromData(TMainData data);
		protected abstract TMainData CreateDataFromSaveGame(TSaveGame game, Metadata metadata);
		protected abstract void ReportIncompatibleVersion(Message message, params object[] formatArguments);

		private Error LoadData(out TSaveGame saveGame, out TMainData mainData)
		{
			saveGame = null;

			string data = this.Backing.GetData();
			this.hasUnsynchronizedData = this.Backing.HasUnsynchronizedData;
			Error loadError = LoadMainRecord(data, out mainData);
			if (loadError.Code != ErrorCode.NoError) {
				return loadError;
			}
			return LoadSaveGameFromMainData(mainData, out saveGame);
		}

		private Error LoadSaveGameFromMainData(TMainData mainData, out TSaveGame saveGame)
		{
			saveGame = null;
			try {
				saveGame = CreateSaveGameFromData(mainData);
			} catch (Exception exception) {
				Debug.LogError("Deserialization failed");
				Debug.LogException(exception);
				mainData = null;
				return new Error(ErrorCode.DeserializationError, exception);
			}

			try {
				ReflectionSerializable.ClearValidationLog();
				if (!saveGame.Validate()) {
					Debug.LogException(new Exception("Validate returned false. Log: " + ReflectionSerializable.ValidationLog));
					return new Error(ErrorCode.ValidationError);
				}
			} catch (Exception exception) {
				Debug.LogException(exception);
				return new Error(ErrorCode.ValidationError, exception);
			}

			return new Error(ErrorCode.NoError);
		}


		public Error LoadMainRecord(string mainRecordData, out TMainData mainData)
		{
			try {
				Error loadError = LoadRecord(mainRecordData, out mainData);
				if (loadError.Code != ErrorCode.NoError) {
					return loadError;
				}

				if (mainData.Metadata.MinAppVersion > CurrentAppVersion) {
					int minVersionCandidate = mainData.Metadata.MinAppVersion;
					int major = minVersionCandidate / 10000;
					minVersionCandidate -= major * 10000;
					int minor = minVersionCandidate / 100;
					minVersionCandidate -= minor * 100;
					int bugfix = minVersionCandidate;
					string versionString = major + "." + minor + "." + bugfix;
					mainData = null;
					return new Error(ErrorCode.IncompatibleData, new Dictionary<string,object>() { { "appVersion", versionString } } );
				}

				mainData.DeserializeAll();

				return loadError;
			} catch (Exception exception) {
				mainData = null;
				Debug.LogException(exception);
				return new Error(ErrorCode.DeserializationError, exception);
			}
		}

		


		// Saving
		// ------------------------------------------------

		public override SaveResult SaveData(bool synchronize, bool force = false, bool wait = false, SyncResultListener syncListener = null)
		{
			if (savingDisabled) {
				DebugLog("Not saving game because saving is disabled");
				return SaveResult.Error;
			}
			if (conflicted) {
				DebugLog("Not saving because there is an unresolved conflict.");
				return SaveResult.Error; // Can't save a conflict! Tell the user instead.
			}
			if (currentSaveGame == null) {
				DebugLog("Not saving because there is no game to save");
				// Technically not an error, but it seems odd to me to return SaveResultNotRequired in this case...
				return SaveResult.NotRequired;
			}

			MightSaveData();
			TMainData mainData = CreateDataFromSaveGame(this.currentSaveGame, new Metadata(this.CurrentAppVersion, this.MinAppVersion));
			if (!force && !hasUnsynchronizedData && mainData.DataIdenticalExceptMetadata(this.currentSaveGame.LastSaveData)) {
				DebugLog("Not saving because nothing important has changed.");
				return SaveResult.NotRequired;
			}

			DebugLog("Saving game with identity: " + mainData.IdentityData);

			string finalResult = SaveRecord(mainData);
			this.Backing.PutData(finalResult);
			hasUnsynchronizedData = true;

			if (synchronize) {
				Synchronize(true, wait, syncListener);
			}

			this.currentSaveGame.LastSaveData = mainData;

			return SaveResult.Success;
		}

		public string SaveDataToString(TSaveGame saveGame, Metadata metadata = null)
		{
			if (metadata == null)
				metadata = new Metadata(this.CurrentAppVersion, this.MinAppVersion);
			TMainData mainData = CreateDataFromSaveGame(saveGame, metadata);
			return SaveRecord(mainData);
		}

		// forSupport is to grab a snapshot for support.
		// Otherwise, it should match the currentgame and be loadable later
		public override Error LoadRecoveryData(string recoveryData, bool forSupport)
		{
			TMainData mainData;
			Error error = LoadMainRecord(recoveryData, out mainData);
			if (error.Code != ErrorCode.NoError) {
				return error;
			}
			if (!forSupport) {
				// Check that the data is from the current account
				string myProviderKey = provider.ProviderKey;
				string myIdentity = provider.Identity;
				if (mainData.IdentityData.ID != myIdentity || mainData.IdentityData.Provider != myProviderKey) {
					string requiredUser = "(Invalid; No user specified)";
					if (!string.IsNullOrEmpty(mainData.IdentityData.IdentityName)) {
						requiredUser = mainData.IdentityData.IdentityName;
					}
					return new Error(ErrorCode.ForbiddenData, new Dictionary<string, object>() { { "requiredUser", requiredUser } });
				}
			}
			waitingRecoveryData = recoveryData;
			recoveryDataForSupport = forSupport;
			Synchronize(true, false);

			return new Error(ErrorCode.NoError);
		}
		// ------------------------


		// Binary Encoding
		// ------------------------------------------------

		protected virtual int HashLength
		{
			get { return 16; }
		}

		protected virtual byte[] HashData(byte[] data, int start, int length)
		{
			MD5 md5 = MD5.Create();
			md5.TransformBlock(Secret1, 0, Secret1.Length, Secret1, 0);
			md5.TransformBlock(data, start, length, data, 0);
			md5.TransformFinalBlock(Secret2, 0, Secret2.Length);
			return md5.Hash;
		}

		protected virtual byte[][] ForbiddenHashes
		{
			get { return null; }
		}

		private readonly byte[] Secret1 = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
		private readonly byte[] Secret2 = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

		public enum SaveEncoding
		{
			Ascii85,
			Base116
		}

		private Error LoadRecord<T>(string stringValue, out T loadedRecord) where T : class
		{
			loadedRecord = null;
			if (stringValue == null) {
				return new Error(ErrorCode.NoData);
			} else {
				if (stringValue.Length < "MkXX".Length) {
					Debug.LogException(new Exception("Data format unrecognized; too short to be a valid record."));
					return new Error(ErrorCode.IncomprehensibleData);
				}

				char major = stringValue[2];
				char minor = stringValue[3];
				if (stringValue[0] != 'M' || stringValue[1] != 'k' || !('0' <= major && major <= '9' && '0' <= minor && minor <= '9')) {
					Debug.LogException(new Exception("Data format unrecognized; starts with " + stringValue.Substring(0, "MkXX".Length)));
					return new Error(ErrorCode.IncomprehensibleData);
				}

				if (major != '0' || (minor != '0' && minor != '1')) {
					Debug.LogError("Record version " + major + minor + " cannot be loaded.");
					return new Error(ErrorCode.IncompatibleData, new Dictionary<string, object>() { { "recordVersion", major.ToString() + minor.ToString() } });
				}

				int scanLength = "MkXX".Length;
				char recordEncoding = 'b';
				if (minor == '1') {
					if (stringValue.Length < "MkXXZ".Length) {
						Debug.LogException(new Exception("Data format unrecognized; too short to be a valid record. value: " + stringValue));
						return new Error(ErrorCode.IncomprehensibleData);
					}
					recordEncoding = stringValue["MkXX".Length];
					scanLength = "MkXXZ".Length;
				}

				SaveEncoding recordFormat;
				if (recordEncoding == 'a') {
					recordFormat = SaveEncoding.Ascii85;
				} else if (recordEncoding == 'b') {
					recordFormat = SaveEncoding.Base116;
				} else {
					Debug.LogException(new Exception("Data format unrecognized; format byte is neither 'a' nor 'b'."));
					return new Error(ErrorCode.IncomprehensibleData);
				}

				// Load the data as bytes...
				byte[] dataBytes = null;
				try {
					if (recordFormat == SaveEncoding.Ascii85) {
						dataBytes = Ascii85.Decode(stringValue, scanLength);
					} else {
						dataBytes = Base116.Decode(stringValue, scanLength);
					}
					DebugLog("Loaded " + dataBytes.Length + " bytes");
				} catch (Exception exception) {
					Debug.LogError("Malformed data");
					Debug.LogException(exception);
					return new Error(ErrorCode.IncomprehensibleData, exception);
				}

				// Validate the data
				if (dataBytes.Length < HashLength) {
					Debug.LogException(new Exception("Decoded data too short"));
					return new Error(ErrorCode.IncomprehensibleData);
				}
				byte[] hashCheck = HashData(dataBytes, 0, dataBytes.Length - HashLength);
				int realHashStart = dataBytes.Length - HashLength;
				for (var i = 0; i < hashCheck.Length; ++i) {
					if (hashCheck[i] != dataBytes[i + realHashStart]) {
						Debug.LogError("Data is invalid (modified externally?)");
						return new Error(ErrorCode.BadChecksum);
					}
				}

				var forbiddenHashes = ForbiddenHashes;

				if (forbiddenHashes != null) {
					for (int hashIdx = 0; hashIdx < forbiddenHashes.Length; ++hashIdx) {
						bool allEqual = true;
						for (int i = 0; i < hashCheck.Length; ++i) {
							if (forbiddenHashes[hashIdx][i] != hashCheck[i]) {
								allEqual = false;
								break;
							}
						}
						if (allEqual) {
							Debug.LogError("Data is forbidden (cheater)");
							return new Error(ErrorCode.ForbiddenData);
						}
					}
				}


				// Deserialize it into the new instance
				try {
					using (var input = new MemoryStream(dataBytes, 0, dataBytes.Length - HashLength)) {
						using (var unzipStream = new GZipInputStream(input)) {
							var binaryFormatter = new BinaryFormatter();
							binaryFormatter.Binder = new RecordBinder(typeof(T));
							object data = binaryFormatter.Deserialize(unzipStream);

							loadedRecord = data as T;
							if (loadedRecord == null) {
								Debug.LogException(new Exception("Expected " + typeof(T) + " but got " + data));
								return new Error(ErrorCode.DeserializationError);
							}
						}
					}
					return new Error(ErrorCode.NoError);
				} catch (Exception exception) {
					Debug.LogError("Deserialization failed");
					Debug.LogException(exception);
					return new Error(ErrorCode.DeserializationError, exception);
				}
			}
		}

		// A record holds only its own type (whose members are byte arrays), so no other type is made from its bytes
		private sealed class RecordBinder : System.Runtime.Serialization.SerializationBinder
		{
			private readonly Type recordType;

			public RecordBinder(Type recordType)
			{
				this.recordType = recordType;
			}

			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName != recordType.FullName) {
					throw new System.Runtime.Serialization.SerializationException("Expected " + recordType + " but the record holds " + typeName);
				}
				return recordType;
			}
		}

		// This is used to convert the provided object into a save string using the current encoding
		private string SaveRecord(object toSerialize)
		{
			byte[] bytes;
			int uncompressedLength;

			using (var output = new MemoryStream()) {
				using (var zipStream = new GZipOutputStream(output)) {
					var binaryFormatter = new BinaryFormatter();
					binaryFormatter.Serialize(zipStream, toSerialize);
				}

				bytes = output.ToArray();
				uncompressedLength = bytes.Length;
				Array.Resize(ref bytes, uncompressedLength + HashLength);
				byte[] hashBytes = HashData(bytes, 0, uncompressedLength);
				Array.Copy(hashBytes, 0, bytes, uncompressedLength, hashBytes.Length);

				char[] chars = null;
				DebugLog("Saving " + bytes.Length + " bytes");
				if (Encoding == SaveEncoding.Base116) {
					Base116.Encode(bytes, 0, bytes.Length, ref chars, "MkXXb".Length);
				} else {
					Ascii85.Encode(bytes, 0, bytes.Length, ref chars, "MkXXa".Length);
				}
				chars[0] = 'M';
				chars[1] = 'k';
				chars[2] = '0';
				chars[3] = '1';
				chars[4] = Encoding == SaveEncoding.Base116 ? 'b' : 'a';
				return new string(chars);
			}
		}


		protected virtual void WillSaveForPause()
		{
		}

		protected virtual void DataDidReload()
		{
		}

		protected virtual void DidLoadGame()
		{
		}

		protected virtual void MightSaveData()
		{
		}


		// The Messages that Rebar::SaveManager might want to display user-visible alerts for. Subclasses can override
		// the methods below to customize the message in each case. All parameters
		// accepted here should be put into the strings returned by the below methods (they will be formatted by
		// string.Format() so you should include syntax like "{0}" in the strings for each parameter)
		protected enum Message
		{
			LinkedToAnotherAccountKnown, // Parameters: Service Name(string), Username (string)
			LinkedToAnotherAccountUnknown, // Parameters: Service Name (string)
			NotLinked, // Parameters: Service name (string)
			ErrorLoadingData, // Parameters: Error code/detail (string)
			UnknownErrorLoadingData, // Parameters: Error code/detail (string)
			RestoreLoginError, // Parameters: error code (string), service name (string)
			ErrorLoadingConflictLocalData,
			ErrorLoadingConflictRemoteData,
			IncompatibleVersionError, // Parameters: App version
			IncompatibleRecordVersionError, // Parameters: Recored Version
		}

		protected virtual string GetMessageFormat(Message message)
		{
			switch (message) {
			case Message.LinkedToAnotherAccountKnown:
				return "Your game is linked to a different {0} account (\"{1}.\") You may only link one account to your game.";
			case Message.LinkedToAnotherAccountUnknown:
				return "Your game is linked to a different {0} account. You may only link one account to your game.";
			case Message.NotLinked:
				return "This account is not linked to your game. You can link this account to your game so that you can access your game from any device by going to the main menu and signing in.";
			case Message.ErrorLoadingData:
				return "Game progress will be lost. ({0})";
			case Message.UnknownErrorLoadingData:
				return "Game progress will be lost. ({0})";
			case Message.RestoreLoginError:
				return "{0}";
			case Message.ErrorLoadingConflictLocalData:
				return "Error in local data detected during sync conflict. ({0}) Local game will be lost, but remote game is usable.";
			case Message.ErrorLoadingConflictRemoteData:
				return "Error in remote data detected during sync conflict. ({0}) Remote game will be lost, but local game is usable.";
			case Message.IncompatibleVersionError:
				return "You must be running at least version {0} to load this game.";
			case Message.IncompatibleRecordVersionError:
				return "You must be running the most recent version. (Data version code {0})";
			default:
				return "Unknown message: " + message;
			}
		}

		protected virtual string GetMessageTitleFormat(Message message)
		{
			switch (message) {
			case Message.LinkedToAnotherAccountKnown:
				return "Wrong Account";
			case Message.LinkedToAnotherAccountUnknown:
				return "Wrong Account";
			case Message.NotLinked:
				return "{0} Account";
			case Message.ErrorLoadingData:
				return "Error Loading Game";
			case Message.UnknownErrorLoadingData:
				return "Unknown Error";
			case Message.RestoreLoginError:
				return "{1} Account";
			case Message.ErrorLoadingConflictLocalData:
				return "Error Loading Game";
			case Message.ErrorLoadingConflictRemoteData:
				return "Error Loading Game";
			case Message.IncompatibleVersionError:
				return "Upgrade Required";
			case Message.IncompatibleRecordVersionError:
				return "Upgrade Required";
			default:
				return "Unknown title: " + message;
			}
		}

		protected string GetMessage(Message message, object[] formatArguments)
		{
			return string.Format(GetMessageFormat(message), formatArguments);
		}

		protected string GetMessageTitle(Message message, object[] formatArguments)
		{
			return string.Format(GetMessageTitleFormat(message), formatArguments);
		}
	}
}
