/*
 * Fills one tournament row with the title, minimum level, notify button, whether the row can be
 * tapped, and a countdown to either the start or the buffered end. Initialize runs again each time
 * Refresh gets updated tournament data back. This is why it first removes earlier handlers and
 * pending invokes. If the start time has passed but the tournament is still not active, Refresh is
 * retried with a growing delay. During an active tournament, CountdownElapsed drains the progress
 * bar.
 */
using System;
using UnityEngine;
using Rebar.Util;
using UnityEngine.UI;

public class TournamentInformationRow : MonoBehaviour {

	public Text TournamentTitle;
	public Text RaputationLevel;
	public CountdownTimer CountdownTimer;
    public Button NotifyStart;
	public AldedexTournament Tournament;
    public Image CountdownProgressBar;
    private DateTime CountingDownTo;
    private SaveGame SaveGame;
    private int RefreshCount;
    private double Duration;

	public void Initialize(SaveGame saveGame, AldedexTournament tournament) {
		Tournament = tournament;
        SaveGame = saveGame;
		TournamentTitle.text = tournament.Title;
		RaputationLevel.text = "REP " + tournament.MinimumLevel;

		var acceptingEntries = saveGame.GameData.Player.Level >= tournament.MinimumLevel;
		var expired = GameTime.Now > tournament.EndDate;
        var isCompletelyOver = GameTime.Now > tournament.BufferedEndDate;
        var state = tournament.DisplayState(GameTime.Now);
        NotifyStart.gameObject.SetActive(state == AldedexTournament.UIState.NotStarted && 
                                         false == AldedexLocalNotifications.IsTournamentStartNotificationScheduled(tournament));
		// Processing results counts as active, so the countdown runs to the buffered end date
		// rather than the start date.
		var isActive = state == AldedexTournament.UIState.Active || state == AldedexTournament.UIState.ProcessingResults;
		GetComponent<Button>().interactable = acceptingEntries && isActive && false == expired;
		CountingDownTo = isActive ? tournament.BufferedEndDate : tournament.StartDate;
		CountdownTimer.OnCountdownFinished -= Refresh;
        CancelInvoke("Refresh");
        CountdownTimer.OnCountdownFinished += delegate {
            if (state == AldedexTournament.UIState.Expired) {
                CountdownTimer.Timer.text = "Tournament Over";
            } else if (state == AldedexTournament.UIState.ProcessingResults) {
                CountdownTimer.Timer.text = "Processing Results...";
            }
        };
        CountdownTimer.OnTimeElapsed -= CountdownElapsed;

		if (false == expired && false == isCompletelyOver) {
			CountdownProgressBar.fillAmount = 0;
            if (!isActive && CountingDownTo <= GameTime.Now) {
                CountdownTimer.Timer.text = "Stand By...";
                ++RefreshCount;
                // Each retry waits longer: 5, 10, 15 seconds and so on, capped at 60. RefreshCount
                // is never reset, so the 12th retry onward waits 60 seconds.
                Invoke("Refresh", Mathf.Min(5 * RefreshCount, 60));
            } else {
                if (isActive) {
                    Duration = (tournament.EndDate - tournament.StartDate).Ticks;
                    CountdownTimer.OnTimeElapsed += CountdownElapsed;
                }
                CountdownTimer.Format = isActive ? "{0}:{1:D2}:{2:D2} Remaining" : "Starts in {0}:{1:D2}:{2:D2}";
                CountdownTimer.ToDate = CountingDownTo;
                CountdownTimer.OnCountdownFinished += Refresh;
            }
        }
	}

    void CountdownElapsed(TimeSpan timeRemaining) {
        if (Duration > 0) {
            // The fill is the remaining share of the tournament. For example, 1 hour left of a
            // 4-hour tournament gives 0.25.
            CountdownProgressBar.fillAmount = (float)(timeRemaining.Ticks / Duration);
        }
    }

    void Refresh()
    {
        CancelInvoke("Refresh");
        // The button stays disabled until the refresh callback reruns Initialize, which sets
        // interactable again.
        GetComponent<Button>().interactable = false;
        Tournament.Refresh(string.Empty, (result, tournament) => Initialize(SaveGame, tournament as AldedexTournament));
    }

    public void RequestNotification() {
        AldedexLocalNotifications.ScheduleTournamentStartNotification(Tournament);
        NotifyStart.gameObject.SetActive(false);
    }
}
