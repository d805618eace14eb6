/*
 * Runs the globe scene where the player picks a lake, for solo play or for a tournament. LoadScene
 * reads the dictionary built by Settings and fills DefaultLake, TournamentToShow and ShowPoster
 * before Start uses them. Start focuses the globe, offers a free license when the player has no
 * license access, and shows a pending tournament as a poster or a standings dialog. Solo play buys
 * a license if needed before changing scene. Tournament play checks funds, signs in, updates the
 * profile, joins on the server and pays the fee, in that order, before going to the lake map.
 * ShowingDialog tracks whether an overlay is open, for Escape and visibility changes.
 */
using System.Text;
using System.Collections.Generic;
using Rebar.Saving;
using System.Linq;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;
using Rebar;
using Rebar.Config;

public class GlobeMapController : SceneController {

	public const string LoadedNotification = "GlobeMapSceneLoaded";

	private const string DefaultLakeKey = "sourceLake";
	private const string TournamentKey = "tournament";
	private const string ShowPosterKey = "poster";

	private const float SelectedLakeVerticalOffset = 2;

	private Lake DefaultLake;
	private AldedexTournament TournamentToShow;
	private bool ShowPoster;
	/// <summary>
	/// True from an icon tap until DialogClosed; while set, Escape and SetSceneContentVisible close
	/// the open overlay instead of leaving the scene.
	/// </summary>
	private bool ShowingDialog;

	public LakeIconIdentifier[] LakeIconsOnGlobe;

	public GlobeController Globe;
	public Animator WorldIconsAnimator;

	public GameTypeSelector GameTypeSelector;
	public TournamentPoster Poster;
	public Animator SelectLakeMessageAnimator;

	public Camera Camera3D;

	/// <summary>
	/// Set on Start and passed on to LakeMapController.Settings when going to a lake.
	/// </summary>
	public System.DateTime SceneLoadTime { get; private set; }

	//*************************************************************
	//
	// Setup
	//
	//*************************************************************

    private Lake CheapestLake;
    /// <summary>
    /// False when the player has no access to any license; CheapestLake is only assigned in that
    /// case.
    /// </summary>
    private bool CanFish;	
	void Start() {

		// CanFish must be known before the tournament branch, because the tutorial step below is
		// skipped when the player can't fish.
		SceneLoadTime = GameTime.Now;

        CanFish = !PoorHouse.HasNoAccessToLicenses(SaveGame);
		if(!CanFish) {
            // Picks the lake whose license store item has the lowest price; that is the lake a
            // handout license is offered for.
            CheapestLake = TackleBox.Instance.Lakes.OrderBy(lake => lake.License.GetStoreItem().Price).First();
            ChastiseThePoor();
        }

		if(DefaultLake != null) {
			// Time 0 snaps the globe to the lake at once, rather than animating as the default
			// rotation does.
			GlobeFocusOnLake(DefaultLake, 0);
		} 
		else {
			Globe.RotateToTarget(LakeIconsOnGlobe[0].globeRotationX, LakeIconsOnGlobe[0].globeRotationZ, 0.7f, null);
		}

		if(TournamentToShow != null) {

			SelectLakeMessageAnimator.enabled = false;
			Globe.playerInputActive = false;

			if(ShowPoster) {
				DisplayTournamentPoster(DefaultLake, TournamentToShow);
			}
			else {
				// The callback restores the globe through DialogClosing then DialogClosed; on Yes
				// the player joins with cost checks enabled, otherwise the lake choice is dropped.
				TournamentStandingsDialog.Show(TournamentToShow, true, delegate(MessageQueue.MessageResult result) {				
					DialogClosing();	
					DialogClosed();
					if(result.Result == DialogResult.Yes) {
						JoinTournament(DefaultLake, TournamentToShow, false);
					}
					else {
						DefaultLake = null;
					}
				});
			}

		}
		else if(CanFish) {
			SaveGame.Tutorials.Step(TutorialStep.GlobeMapDisplayed);
		}

		foreach(var lake in LakeIconsOnGlobe) {
			// An icon is locked when the save marks its lake Locked; the level shown is the
			// UnlockLevel of the lake's first location.
			lake.SetLocked(SaveGame.GameData.Lakes.GetStatus(lake.tackleBoxID) == LakeData.LocationStatus.Locked, TackleBox.Instance.Lakes.Get(lake.tackleBoxID).GetLocations()[0].UnlockLevel);
		}
		
		Rebar.Sauron.RatingsPromptManager.Instance.ShowRatingsPromptMessage(false);
	}
	#region Handouts


	void AwardFreeLicenseToThePoor() {
		// Unsubscribes first so one subscription grants at most one award; the CanFish check stops
		// a second grant if this runs again.
		PoorHouse.PoorHouseWorkFinished -= AwardFreeLicenseToThePoor;
		if(!CanFish) {
			CanFish = true;
            SaveGame.Expirables.PurchaseInGame(CheapestLake.License);
            if (PoorHouse.HasNoAccessToLures(SaveGame)) {
                SaveGame.Inventory.AwardInGame("lure_originalfloater");
            }
            if (PoorHouse.HasNoAccessToLines(SaveGame)) {
                SaveGame.Inventory.AwardInGame("line_promix4", 5);
            }
            // Goes straight to the new lake's map, as a bought license would.
            BoughtLakeLicense(CheapestLake.ID);
		}

	}

	void ChastiseThePoor() {

		// Two offers: a direct handout that awards at once on Yes, or an offer that awards only
		// once the PoorHouse work raises PoorHouseWorkFinished.
		if(PoorHouse.GivingHandouts(PoorHouse.WorkReason.License)) {
            MessageQueue.GameMessages.QueueMessage("Your grandmother noticed you were down on your luck and has offered to buy you a license to fish on " + CheapestLake.Name + ". Would you like to go?", "Accept Granny's Cash?", delegate(MessageQueue.MessageResult r) {
				if(r.Result == DialogResult.Yes) {
					PoorHouse.IncrementHandoutCount(PoorHouse.WorkReason.License);
					AwardFreeLicenseToThePoor();
                }
            }, "Yes", "No");
        }
		else {

            MessageQueue.GameMessages.QueueMessage("A reputable businesswoman noticed you were down on your luck and has offered to buy you a license to fish on " + CheapestLake.Name + " if you watch a short video ad.", "Handouts!", delegate (MessageQueue.MessageResult r) {
				if(r.Result == DialogResult.Yes) {
					// The handler is attached before the work starts so a finish raised during
					// that call is still caught.
					PoorHouse.PoorHouseWorkFinished += AwardFreeLicenseToThePoor;
					PoorHouse.PutThePoorToWork(PoorHouse.WorkReason.License, SaveGame);
				}
            }, "OK", "Nope");

		}
	}
	#endregion

	//*************************************************************
	//
	// Displaying Tournament Poster
	//
	//*************************************************************

	public void DisplayTournamentPoster(Lake lake, AldedexTournament tournament) {
		
		SaveGame.Tutorials.Step(TutorialStep.TournamentPosterDisplayed);

		Poster.Initialize(this, lake, tournament);
		Poster.gameObject.SetActive(true);
	}


	//*************************************************************
	//
	// Clicking irons to go to Lake Map for Solo Play
	//
	//*************************************************************

	public void GotoLakeMapForSoloPlay(Lake lake) {

		if(SaveGame.Lakes.GetLakeStatus(lake) != LakeData.LocationStatus.Locked) {

			if(!SaveGame.Lakes.HasLicenseForLake(lake)) {

                // A player without license access who taps the cheapest lake and can't pay gets
                // the handout offer again instead of a purchase attempt.
                if (!CanFish && lake == CheapestLake && !lake.License.GetStoreItem().IsAffordable(SaveGame)) {
					ChastiseThePoor();
                    return;
                }

                ExpirableItem license = lake.License;
                StoreItem licenseStore = license.GetStoreItem();

				// When the license can't be afforded the purchase is attempted with no prompt and
				// its result goes to HandlePurchaseResult; only an affordable license gets a
				// confirmation.
				if(!licenseStore.IsAffordable(SaveGame)) {
					licenseStore.Purchase(SaveGame, "worldMap", 1).HandlePurchaseResult(SaveGame);
				}
				else {
					// The store item is cast to StoreItemBundle to read the license duration from
					// its first content.
					MessageQueue.GameMessages.QueueMessage("Do you want to purchase a " + ((StoreItemBundle)licenseStore).Contents[0].QuantityDisplay + " license for " + lake.Name + " for " + licenseStore.DisplayPrice + "?", "Purchase License?", delegate(MessageQueue.MessageResult result) {
						if(result.Result == DialogResult.Yes) {
							licenseStore.Purchase(SaveGame, "worldMap", 1).HandlePurchaseResult(SaveGame, delegate {
                                BoughtLakeLicense(lake.ID);
                            });
						}
                    }, "Yes", "No");
				}
			}
			else {
				ActuallyGotoLakeMapForSoloPlay(lake);
			}

		}
		else {
			MessageQueue.GameMessages.QueueAlert(lake.Name + " is locked.");
		}
	}

	//*************************************************************
	//
	// Clicking irons to Go to Lake Map for Tournament Play
	//
	//*************************************************************

	bool CheckInsufficientFundsToJoinTournament(AldedexTournament tournament) {

		// No currency check is needed when the fee is already paid or is paid by watching a video.
		if(SaveGame.GameData.TeamPlay.PaidForTournament(tournament.TournamentID) || tournament.EntryFeeIsVideo) {
			return false;
		}

		Currency currency = SaveGame.Currency.GetCurrency(tournament.EntryFeeCurrency);

		if(currency.Balance < tournament.EntryFee) {			
			// The error carries the shortfall; for example a fee of 100 with a balance of 30
			// reports 70.
			new PurchaseResultError(currency.CurrencyType, tournament.EntryFee - currency.Balance, "Tourament entry fee").HandlePurchaseResult(SaveGame);
			return true;
		}

		return false;
	}

	public bool LoginIfNecessary() {
		// Returns true when the sign-in dialog was shown, so the caller stops and the player must
		// start the join again after signing in.
		if(!AldedexSaveManager.Instance.IdentityProvider.Authenticated) {	
			FacebookSigninDialogManager.DisplayFacebookDialog(SaveGame, FacebookSigninFlowType.NoCancelConfirmation, MessageQueue.GameMessages);
			return true;
		}
		return false;
	}


	public void JoinTournament(Lake lake, AldedexTournament tournament, bool ignoreCost = false) {

		if(CheckInsufficientFundsToJoinTournament(tournament) && !ignoreCost) {
			return;
		}

		if(LoginIfNecessary()) {
			return;
		}

		SaveGame.TeamPlay.UpdateProfileIfNecessary((response, player) => {

			if(player == null || (response != null && response.Error != null)) {
				TeamPlay.DisplayError(response, "Your profile could not be updated. Please try again later.");

				// When the server says the player already exists, the session's local player ID is
				// stored so a later attempt can go ahead.
				if(response != null && response.Error.Type == Rebar.Sauron.TeamPlay.ErrorType.PlayerAlreadyExists) {
					SaveGame.GameData.TeamPlay.PlayerID = SaveGame.TeamPlay.Session.LocalPlayer.PlayerID;
				}
			}
			else {
				SaveGame.GameData.TeamPlay.PlayerID = player.PlayerID;
				ActuallyJoinTournament(lake, tournament, ignoreCost);
			}	
		});		
	}

	void ActuallyJoinTournament(Lake lake, AldedexTournament tournament, bool ignoreCost = false) {
		// Checked again because the balance can change while the profile update is pending.
		if(CheckInsufficientFundsToJoinTournament(tournament) && !ignoreCost) {
			return;
		}

		Debug.Log("Joining tournament " + tournament.TournamentID);

		var joiningMessage = new DialogMessage("Registering entry with tournament officials...", tournament.Title);
		// The delay keeps the message from flashing up when the join answers quickly.
		joiningMessage.FirstDisplayDelay = 0.5f;
		MessageQueue.GameMessages.QueueMessage(joiningMessage);

		tournament.Join(null, delegate(Rebar.Sauron.TeamPlay.Response<Rebar.Sauron.TeamPlay.Tournament> response, Rebar.Sauron.TeamPlay.Tournament tournament2) {

			MessageQueue.GameMessages.Remove(joiningMessage, DialogResult.Dismissed);

			// A PlayerAlreadyInTournament error counts as success, so a player who is already
			// registered still reaches payment and the lake.
			if(tournament2 == null && response.Error.Type != Rebar.Sauron.TeamPlay.ErrorType.PlayerAlreadyInTournament) {
				TeamPlay.DisplayError(response, "The tournament entry form has been misplaced. Please try again later.");
				return;
			}

			// The fee is taken here, after the server join succeeds; a tournament already marked
			// paid is entered with no charge.
			if(!SaveGame.GameData.TeamPlay.PaidForTournament(tournament.TournamentID)) {

				if(tournament.EntryFeeIsVideo) {
					new IncentivizedVideoLoader("tournamentEntryFee", delegate() {
						TournamentEntered(lake, tournament);
					});
				}

				else if(!ignoreCost && !SaveGame.Currency.GetCurrency(tournament.EntryFeeCurrency).Spend(tournament.EntryFee, "tournamentEntryFee")) {
					// Spend failed, so this call only shows the shortfall error; the tournament
					// isn't entered.
					CheckInsufficientFundsToJoinTournament(tournament);
				}
				else {
					TournamentEntered(lake, tournament);
				}						
			}
			else {
				TournamentEntered(lake, tournament);
			}
		});

	}

	public void TournamentEntered(Lake lake, AldedexTournament tournament) {
		// Records the entry in the save before the scene change.
		SaveGame.TeamPlay.JoinTournament(tournament);
		GotoLakeMapForTournament(lake, tournament);
	}

	public void GotoLakeMapForTournament(Lake lake, AldedexTournament tournament) {
		GotoScene(lake.MapScene, "LakeMapSceneLoaded", LakeMapController.Settings(lake, null, SceneLoadTime, tournament));
	}

	//*************************************************************
	//
	// Settings Dictionary
	//
	//*************************************************************

	public static Dictionary<string, object> Settings(Lake defaultLake = null, AldedexTournament tournamentToShow = null, bool showTournamentAsPoster = false) {

		var settings = new Dictionary<string, object>();

		settings.Add(DefaultLakeKey, defaultLake);
		settings.Add(TournamentKey, tournamentToShow);
		settings.Add(ShowPosterKey, showTournamentAsPoster);

		return settings;
	}

	public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo) {
		base.LoadScene(game, userInfo);

		// Missing keys give null or false, so a scene loaded without settings gets the default
		// globe rotation and no tournament.
		DefaultLake = userInfo.Get<Lake, string, object>(DefaultLakeKey, null);
		TournamentToShow = userInfo.Get<AldedexTournament, string, object>(TournamentKey, null);		
		ShowPoster = userInfo.GetValueType<bool>(ShowPosterKey, false);
		if(DefaultLake == null && TournamentToShow != null) {
			// When only a tournament is given, the lake is the one whose TournamentScheduleID
			// matches; with no match DefaultLake stays null.
			DefaultLake = TackleBox.Instance.Lakes.FirstOrDefault(l => l.TournamentScheduleID == TournamentToShow.TournamentSchedule.TournamentScheduleID);
		}
	}


	//*************************************************************
	//
	// Lake Focus & Selection
	//
	//*************************************************************
	
	void GlobeFocusOnLake(Lake lake, float time) {
		// Linear search for the icon of this lake; if none matches, the globe doesn't move.
		for(int i = 0; i < LakeIconsOnGlobe.Length; i++) {
			if(LakeIconsOnGlobe[i].tackleBoxID == lake.ID) {
				// The Z offset tilts the globe so the selected lake sits a little above centre.
				Globe.RotateToTarget(LakeIconsOnGlobe[i].globeRotationX, LakeIconsOnGlobe[i].globeRotationZ + SelectedLakeVerticalOffset, time);
				break;
			}
		}
	}

    //all the purchase functionality ends up here before actually going to the map
    public void BoughtLakeLicense(string lakeID) {
        var lake = TackleBox.Instance.Lakes.Get(lakeID);
        if (lake != null) {
            ActuallyGotoLakeMapForSoloPlay(lake);
        }
		
    }
	

    void ActuallyGotoLakeMapForSoloPlay(Lake lake) {
		GotoScene(lake.MapScene, "LakeMapSceneLoaded", LakeMapController.Settings(lake, null, SceneLoadTime));
	}

	public void IconHit(GameObject icon) {

		LakeIconIdentifier iden = icon.GetComponent<LakeIconIdentifier>();

		// Set before the rotation finishes so Escape during the animation already dismisses the
		// selector.
		ShowingDialog = true;

		string tackleBoxId = iden.tackleBoxID;
		var selectedLake = TackleBox.Instance.Lakes.Get(tackleBoxId);

		Globe.RotateToTarget(iden.globeRotationX, iden.globeRotationZ + SelectedLakeVerticalOffset, 0.4f, 9, delegate () {

			// Input is disabled only after the rotation ends, when the game type selector appears.
			Globe.playerInputActive = false;
			GameTypeSelector.gameObject.SetActive(true);
			GameTypeSelector.Initialize(selectedLake);
		});


		WorldIconsAnimator.SetTrigger("hide");
	}

	//*************************************************************
	//
	// Escape Key
	//
	//*************************************************************

	public override void EscapePressed() {

		if(ShowingDialog) {

			// Both overlays are dismissed because either one may be open while ShowingDialog is
			// set.
			GameTypeSelector.Dismiss();
			Poster.Later();

		}
		else {

			GotoScene("MainMenu", "MainMenuSceneLoaded");
		}

	}

	//*************************************************************
	//
	// Scene Overlays
	//
	//*************************************************************


	public void PressedLiveWell() {
		Overlay.ActiveOverlay.LoadOverlay("LiveWell", "LiveWellSceneLoaded", null);
	}

	private void FinishPurchaseTipSheet() {
		SceneLoadTime = GameTime.Now;
		PressedTipSheet();
	}

	public void PressedTipSheet() {
		MessageQueue.GameMessages.QueueAlert("Not available in beta");
	}

	public void DialogClosing() {
		// DialogClosing returns the globe and icons to view; DialogClosed re-enables input and
		// clears the flag, and callers can run them at different times.
		Globe.AnimateToYPosition(0, 0.3f);
		WorldIconsAnimator.SetTrigger("show");
	}
	public void DialogClosed() {
		ShowingDialog = false;
		Globe.playerInputActive = true;
	}

	//*************************************************************
	//
	// Scene Loading & Unloading
	//
	//*************************************************************


	protected override string NotificationName {
		get {
			return LoadedNotification;
		}
	}


	public override void SetSceneContentVisible(bool visible) {
		gameObject.SetActive(visible);
		Camera3D.gameObject.SetActive(visible);

		if(ShowingDialog) {

			// When the scene is shown again, any overlay left open is closed; with neither open,
			// the globe is restored and the flag cleared.
			if(visible) {

				if(GameTypeSelector.gameObject.activeSelf) {
					GameTypeSelector.Dismiss();
				}
				else if(Poster.gameObject.activeSelf) {
					Poster.Later();
				}
				else {
					DialogClosing();
					ShowingDialog = false;
				}
			}
		}
	}

	public override ITickerMessageSource GetTickerMessages() {
		
		if(GameServices.IsLoggedIn()) {
			// Weights and sources are passed in matching order, so signed-in players mostly get
			// great catches and non-signed-in players mostly get hints.
			return new WeightedRandomTickerMessageSource(new float[] { 8, 4, 2 }, new ITickerMessageSource[] { new WorldWideGreatCatchesTickerMessageSource(), new WorldWideGreatCatchesTickerMessageSource(false), new HintTickerMessageSource() });
		}

		return new WeightedRandomTickerMessageSource(new float[] { 1, 9 }, new ITickerMessageSource[] { new LoginForScoresTickerMessageSource(), new HintTickerMessageSource() });
	}

    /// <summary>
    /// Builds a phrase from locations grouped by lake, which must be next to each other in the
    /// list. For A1, A2 at lake A then B1 at lake B, with currentLake B, it yields "A1 and A2 at A
    /// and B1 at B". Three locations in one lake give "L1, L2, and L3". The last " at" is left out
    /// only when there is one lake and it is currentLake.
    /// </summary>
    private static string CreateLocationList(List<LakeLocation> orderedLocations, Lake currentLake) {

		StringBuilder result = new StringBuilder();

        Lake prevLake = null;
        int numLakes = orderedLocations.Select(loc => loc.Lake).Distinct().Count();
        int lakesSeen = 0;
        int locationInLake = 0;
        int locationsInLake = 0;

		foreach(var location in orderedLocations) {

			Lake thisLake = location.Lake;

			if(thisLake != prevLake) {

                // Counts this lake's locations in the list, so it can tell when to write "and"
                // before the last one.
                locationsInLake = orderedLocations.Count(l => thisLake.LocationIDs.Contains(l.ID));

                if(prevLake != null) {

					locationInLake = 0;

					result.Append(" at ");
					result.Append(prevLake.Name);
					lakesSeen++;

					// Before the final lake the separator is " and " for two lakes or "; and " for
					// more; earlier lakes are separated by "; ".
					if(lakesSeen == numLakes - 1) {
						if(numLakes == 2) {
							result.Append(" and ");
						}
						else {
							result.Append("; and ");
						}
                    }
                    else {
						result.Append("; ");
					}
				}				
			}

			prevLake = thisLake;

			// Two locations are joined with " and " and no comma; longer runs use commas with
			// "and" before the last.
			if(locationInLake == 1 && locationsInLake == 2) {
				result.Append(" and ");
			}
			else if(locationInLake > 0) {

				result.Append(", ");

				if(locationInLake == locationsInLake - 1) {
					result.Append("and ");
				}
			}

			result.Append(location.Name);
			locationInLake++;
		}


        if (numLakes > 1 || prevLake != currentLake) {
			result.Append(" at ");
			result.Append(prevLake.Name);
		}

		return result.ToString();

	}
	
	public override MusicSituation MusicSituation {
		get {
			return global::MusicSituation.WorldMap;
		}
	}
}
