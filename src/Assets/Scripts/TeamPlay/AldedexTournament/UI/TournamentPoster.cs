/*
 * Fills a tournament poster from a tournament and its lake: titles, entry fee, a countdown, which
 * entry option to show, and the prize for each place. Initialize must run before any button
 * handler, because every handler reads the owner, lake and tournament fields it stores. When the
 * countdown finishes, the poster shows the tournament's end state and disables the cost, share and
 * enter buttons. The standings, prizes and share handlers first call the owner's LoginIfNecessary
 * and return early when it returns true. Entering, or a confirmed share, hands off to the owner's
 * game type selector to join the tournament.
 */
using System.Linq;
using Rebar;
using Rebar.Saving;
using UnityEngine;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using UnityEngine.UI;
using Facebook.Unity;

public class TournamentPoster : MonoBehaviour
{
	public Text Title;
	public Text Location;
	public Text Objective;
    public Text[] Costs;
	public CountdownTimer CountdownTimer;
    public Text RemainingText;
    public Text EnterText;
    public Button[] CostButtons;
    public Button ShareButton;
    public Button EnterButton;
    public GameObject LockedTripCost;
	public GameObject LockedTripCostOrShare;
	public GameObject LockedTripVideo;
    public GameObject UnlockedTrip;
    public Text[] CurrencyRewards;
    public Text[] TournamentPointRewards;
	private GlobeMapController Owner;
	private AldedexTournament Tournament;
	private Lake Lake;
						
	public void Initialize(GlobeMapController owner, Lake lake, AldedexTournament tournament)
	{
		this.Owner = owner;
		this.Lake = lake;
		this.Tournament = tournament;
        // These buttons are re-enabled here because the countdown handler below disables them, and
        // the poster can be initialized again.
        foreach (var button in CostButtons) button.interactable = true;
        this.ShareButton.interactable = true;
        this.EnterButton.interactable = true;
        
		this.Title.text = tournament.Title;
		this.Location.text = lake.Name;
		this.Objective.text = tournament.Condition;
        foreach (var cost in Costs) cost.text = tournament.EntryFeeCurrency.ToString(tournament.EntryFee);
        this.RemainingText.text = "Remaining";
        // The display state is read when the countdown ends. A state other than Expired or
        // ProcessingResults leaves the timer text alone but still disables the buttons.
        this.CountdownTimer.OnCountdownFinished += delegate { 
            RemainingText.text = string.Empty;
            if (tournament.DisplayState(GameTime.Now) == AldedexTournament.UIState.Expired) {
                this.CountdownTimer.Timer.text = "Expired";
            } else if (tournament.DisplayState(GameTime.Now) == AldedexTournament.UIState.ProcessingResults) {
                CountdownTimer.Timer.fontSize = 80;
                CountdownTimer.Timer.text = "PROCESSING RESULTS";
            }
            foreach (var button in CostButtons) button.interactable = false;
            this.ShareButton.interactable = false;
            this.EnterButton.interactable = false;
        };
		this.CountdownTimer.ToDate = tournament.BufferedEndDate;

		// A player who has paid sees the unlocked section. The button reads Enter until the save
		// records them as in the tournament, and Replay after that.
		if (owner.SaveGame.GameData.TeamPlay.PaidForTournament(tournament.TournamentID)) {
			LockedTripCost.SetActive(false);
			LockedTripCostOrShare.SetActive(false);
			LockedTripVideo.SetActive(false);
            UnlockedTrip.SetActive(true);
            if (!owner.SaveGame.GameData.TeamPlay.IsInTournament(tournament.TournamentID)) {
                EnterText.text = "Enter";
            } else {
                EnterText.text = "Replay";
            }
		} else {
			// Exactly one locked panel is shown. A video fee shows the video panel. Otherwise,
			// with zero entries so far, the cost-or-share panel shows, and after that the plain
			// cost panel.
			bool wantsVideo = tournament.EntryFeeIsVideo;
			bool shareOption = owner.SaveGame.GameData.TeamPlay.GetNumberOfEntriesInTournament(tournament.TournamentID) == 0;
			LockedTripCostOrShare.SetActive(wantsVideo ? false : shareOption);
			LockedTripCost.SetActive(wantsVideo == false && shareOption == false);
			LockedTripVideo.SetActive(wantsVideo);
            UnlockedTrip.SetActive(false);
		}

        // Prize sets fill places in order until the labels run out, with premium currency taking
        // precedence over basic. TournamentPointRewards is indexed with the same placeIndex, so it
        // must be at least as long as CurrencyRewards. For example, two prize sets and three
        // labels leave place 2 as "-" in both columns through the loop below.
        var placeIndex = 0;
        foreach (var prizeSet in tournament.Winnings) {
            if (placeIndex == CurrencyRewards.Length) break;

            var prizes = prizeSet.Prizes;
            var prize = prizes.GetPremiumCurrency() ?? prizes.GetBasicCurrency();
            if (prize != null) {
                CurrencyRewards[placeIndex].text = prize.GetDisplayString();
            } else {
                CurrencyRewards[placeIndex].text = "-";
            }

            var points = prizes.GetTournamentPoints();
            if (points != null) {
                TournamentPointRewards[placeIndex].text = points.GetDisplayString();
            } else {
                TournamentPointRewards[placeIndex].text = "-";
            }

            placeIndex++;
        }

        for (; placeIndex < CurrencyRewards.Length; ++placeIndex) {
            CurrencyRewards[placeIndex].text = "-";
            TournamentPointRewards[placeIndex].text = "-";
        }
    }

    /// <summary>
    /// The bottom bar stays hidden while the poster is shown, and Later turns it back on.
    /// </summary>
    void OnEnable()
    {
        Overlay.ActiveOverlay.BottomBar.gameObject.SetActive(false);
    }

    public void Later()
	{
        // The activeSelf check makes a second call do nothing. The owner is told before and after
        // the poster hides.
        if (this.gameObject.activeSelf) {
            this.Owner.DialogClosing();
            Overlay.ActiveOverlay.BottomBar.gameObject.SetActive(true);
            this.gameObject.SetActive(false);
            this.Owner.DialogClosed();
        }
    }

    public void ViewCurrentStandings()
    {
        if (Owner.LoginIfNecessary()) return;

        var waitMessage = new PrefabDialogMessage("WaitDialog", (loadedObject) =>
            {
                WaitDialog wd = loadedObject.GetComponent<WaitDialog>();
                wd.CancelButtonVisible = true;
                wd.TitleText = "LOADING...";
                wd.Message = "Checking current standings...";
            });
        // This flag is set when the wait dialog is closed, for example through its cancel button.
        // If the player cancels before the refresh returns, the standings dialog is not shown.
        bool dismissed = false;
        MessageQueue.GameMessages.QueueMessage(waitMessage, r => dismissed = true);
        Tournament.RefreshScores(GameTime.Now.AddMinutes(-5), LeaderboardType.OverallMVPs, (response, tournament2) =>
        {
            if (false == dismissed) {
                MessageQueue.GameMessages.Remove(waitMessage, DialogResult.Dismissed);
                TournamentStandingsDialog.Show(Tournament, false);
            }
        });
    }

    public void ViewAllPrizes()
    {
        if (Owner.LoginIfNecessary()) return;

        MessageQueue.GameMessages.QueueMessage(new PrefabDialogMessage("TournamentPrizesDialog", (go) =>
        {
            var component = go.GetComponent<TournamentPrizesDialog>();
            component.Initialize(Tournament);
        }));
    }

    public void Enter()
    {
        Owner.GameTypeSelector.JoinTournament(this.Lake, Tournament, false);
    }

	public void NotifyFriends()
	{
        if (Owner.LoginIfNecessary()) return;

        // The player joins with the share flag set only when the share was not cancelled and names
        // at least one non-empty recipient.
        Tournament.ShareOnFBFeed(result =>
		{
            Debug.Log(result);
            if (VerifySuccessfulFacebookShare(result)) {
                Owner.GameTypeSelector.JoinTournament(this.Lake, Tournament, true);
            }
		});
	}

    bool VerifySuccessfulFacebookShare(IAppRequestResult result) {
        return !result.Cancelled && result.To != null && result.To.Any(e => !string.IsNullOrEmpty(e));
    }
}
