/*
 * Shows a tournament standings dialog through the game message queue and fills it when the top
 * scores arrive asynchronously. Show queues a prefab message whose load callback calls Initialize,
 * which sets the condition text, the re-entry cost buttons and the bottom message, then requests
 * scores. The reply chooses the winning, losing or no-entry panel, lays out up to five rank rows
 * and, for a player outside them, a percentile. TournamentStandingsScoreRow formats one row, and
 * ShowPlayerCard opens a player profile from a row behind a wait dialog that can be backed out of.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Rebar.Ui;
using Rebar.Sauron.TeamPlay;
using System.Linq;
using Rebar.Saving;
using Rebar.Util;

public class TournamentStandingsDialog : Dialog
{
    public GameObject DuringGameplayContent;
    public GameObject DisplayOnlyContent;


    public GameObject Winning;
    public GameObject Losing;
    public GameObject NoEntry;

    public CountdownTimer CountdownTimer;

    public TournamentStandingsScoreRow YouWinningRow;
    public TournamentStandingsScoreRow OtherWinningRow;
    public TournamentStandingsScoreRow LosingRow;
    public TournamentStandingsScoreRow NoEntryRow;
	
	public Text Percentile;

	public const int MaxNumberOfRows = 5;
    private const int NumberOfRows = MaxNumberOfRows;

    public AldedexTournament Tournament;

    public Text ReenterCost;
    public GameObject GoAgainCostButton;
    public GameObject GoAgainVideoButton;

    public Text[] BottomMessages;

    public static void Show(AldedexTournament tournament, bool forGameOver, MessageQueue.MessageCallback callback = null)
    {
        // Entry info is requested only when a callback is given; Initialize narrows it further.
        MessageQueue.GameMessages.QueueMessage(CreateDialog(callback != null, tournament, forGameOver), callback);
    }

    public static IQueueableMessage CreateDialog(bool showEntryInfo, AldedexTournament tournament, bool forGameOver)
    {
        return new PrefabDialogMessage("TournamentStandings", (go) => go.GetComponent<TournamentStandingsDialog>().Initialize(showEntryInfo, tournament, forGameOver));
    }

    public void Initialize(bool showEntryInfo, AldedexTournament tournament, bool forGameOver)
    {
        CountdownTimer.ToDate = tournament.EndDate;
        
        Tournament = tournament;

        MessageBox.text = tournament.Condition;

        // Entry info stays on only for an active, retryable tournament, so, for example, a
        // completing tournament shows the display-only content even when a callback was given.
        showEntryInfo &= tournament.Retryable && tournament.State == TournamentState.Active;

        var tournamentEndedMessage = string.Empty;

        // An active tournament that can't be retried gets the same wait message as a completing
        // one instead of the play-again hint.
        if (tournament.State == TournamentState.Completing || (tournament.State == TournamentState.Active && tournament.Retryable == false))
        {
            tournamentEndedMessage = "Wait until the tournament is over to see how you did!";
        }
        else if (tournament.State == TournamentState.Active)
        {
            tournamentEndedMessage = "Play again to get a better score or wait until the tournament is over to see how you did!";
        }
        else
        {
            tournamentEndedMessage = "The tournament is over!";
        }

        foreach (var message in BottomMessages)
        {
            message.text = tournamentEndedMessage;
        }

        DuringGameplayContent.SetActive(showEntryInfo);
        DisplayOnlyContent.SetActive(!showEntryInfo);

        // All three result panels stay hidden until the score reply picks one.
        Winning.gameObject.SetActive(false);
        Losing.gameObject.SetActive(false);
        NoEntry.gameObject.SetActive(false);


        {
            var showVideoCost = tournament.EntryFeeIsVideo;

            GoAgainCostButton.SetActive(!showVideoCost);
            GoAgainVideoButton.SetActive(showVideoCost);
            // The cost text is blanked when the fee is a video, since then the video button is
            // shown instead of the cost button.
            ReenterCost.text = showVideoCost ? string.Empty : tournament.EntryFeeCurrency.ToString(tournament.EntryFee);

            tournament.GetTopPlayersScores(
                ((response, tournament2, scores) =>
                {
                    // Unity's overloaded comparison makes this true once the dialog has been
                    // destroyed, so a reply arriving after it closed changes nothing.
                    if (this == false)
                    {
                        return;
                    }

                    // A null tournament in the reply means the fetch failed; No is called and an
                    // error is shown instead of standings.
                    if (tournament2 == null)
                    {
                        No();
                        TeamPlay.DisplayError(response, "Couldn't fetch tournament results.");
                        return;
                    }

                    // A player score means the local player has an entry, and it counts as winning
                    // only when it is among the first five listed scores.
                    var hasAtLeastOneScore = scores.PlayerScore != null;
                    var hasWinningScore = hasAtLeastOneScore && scores.Scores.Take(NumberOfRows).Any(score => score.IsLocalPlayerScore);

                    Winning.SetActive(hasWinningScore);
                    Losing.SetActive(hasAtLeastOneScore && !hasWinningScore);
                    NoEntry.SetActive(!hasAtLeastOneScore);

                    if (forGameOver)
                    {
                        if (hasWinningScore)
                        {
                            SoundManager.PlaySound(SoundEffect.PlacedInTournament);
                        }
                    }

                    // The placeholder row used for other players' slots takes the style that
                    // matches the result: no entry, losing or winning.
                    var placeholderRow = !hasAtLeastOneScore ? NoEntryRow : !hasWinningScore ? LosingRow : OtherWinningRow;

                    var haveUsedPlaceholder = false;
                    // The local player's score uses YouWinningRow, the first other slot uses the
                    // placeholder itself and later slots use clones; e.g. with the player third,
                    // slot 1 is the placeholder, slot 2 a clone, slot 3 YouWinningRow, and slots 4
                    // and 5 clones.
                    for (var rowIndex = 0; rowIndex < NumberOfRows; rowIndex++)
                    {
                        var score = rowIndex >= scores.Scores.Length ? null : scores.Scores[rowIndex];

                        TournamentStandingsScoreRow row;
                        if (score != null && score.IsLocalPlayerScore)
                        {
                            row = YouWinningRow;
                        }
                        else if (haveUsedPlaceholder)
                        {
                            row = Instantiate(placeholderRow);
                            // Passing false keeps the clone's local layout values under the same
                            // parent as the template.
                            row.transform.SetParent(placeholderRow.transform.parent, false);
                        }
                        else
                        {
                            row = placeholderRow;
                            haveUsedPlaceholder = true;
                        }

                        // Moving each row to the end in turn leaves the rows in slot order within
                        // their parent.
                        row.transform.SetAsLastSibling();
                        row.GetComponent<RectTransform>().FixInClippingArea();

                        if (score != null)
                        {
                            row.Initialize(score, tournament.Completion.Decimals);
                        }
                        else
                        {
                            // Slots beyond the returned scores show only their position number,
                            // with dashes for name and score.
                            row.Initialize(rowIndex + 1);
                        }
                    }
					
					// The percentile is set only for a player who has a score but is outside the
					// top rows.
					if (hasAtLeastOneScore && !hasWinningScore) {
						var rank = scores.PlayerScore.OverallRank;
						if (rank < 1) {
							rank = 1;
						}
						
						var playersJoined = tournament2.RegisteredPlayers;
						// A rank below 1 is treated as 1, and the player count is raised to at
						// least the rank so the ratio never goes above 1.
						if (playersJoined <= rank) {
							playersJoined = rank;
						}
						
						// E.g. rank 30 of 200 players gives 0.15, shown as TOP 15%; the 0.99 cap
						// keeps last place from showing TOP 100%.
						var percent = (float)rank / playersJoined;
						if (percent > 0.99f) {
							percent = 0.99f;
						}
						
						Percentile.text = string.Format("YOU - TOP {0:P0}", percent);
					}
                }));
        }
    }

    public void NotifyFriends()
    {
        Tournament.ShareOnFBFeed(null);
    }

    public void ShowPlayerCard(TournamentStandingsScoreRow row)
    {
        // Placeholder rows hold no score, so tapping them opens nothing.
        if (row.DisplayedScore == null)
        {
            return;
        }

		var waitMessage = new PrefabDialogMessage("WaitDialog", (loadedObject) => {
			var dialog = loadedObject.GetComponent<WaitDialog>();
			dialog.TitleText = null;
			dialog.Message = "Loading Player Profile...";
		});
		
		var canceled = false;

		// The wait dialog goes to the front of the queue, and any result from it, such as the
		// player backing out, sets canceled so a late profile reply is ignored.
		MessageQueue.GameMessages.InsertMessage(0, waitMessage, callback: result => {
			canceled = true;
		});
		
        row.DisplayedScore.GetPlayer(
            (result, player) => {
				if (canceled) {
					// User already pressed 'Back' button
					return;
				}
				
				// The wait dialog is removed before either the error alert or the profile is
				// shown.
				MessageQueue.GameMessages.Remove(waitMessage, DialogResult.Dismissed);
				
                if (player == null)
                {
                    MessageQueue.GameMessages.QueueAlert("Sorry, the player's info couldn't be found.", "Loading Error");
                    Debug.Log(string.Concat("Couldn't find player with ID ", row.DisplayedScore.PlayerID, ". ", (result != null && result.Error != null ? result.Error.Detail : "(No error returned)")));
                }
                else
                {
                    // Inserting at the front puts the profile ahead of other queued messages.
                    MessageQueue.GameMessages.InsertMessage(0, new PrefabDialogMessage("PlayerCard", (dialog) => {
                        dialog.GetComponent<PlayerCardDialog>().Initialize(player, false);
                    }));
                }
            });
    }
}

public class TournamentStandingsScoreRow : MonoBehaviour
{
    public Text Rank;
    public Text Name;
    public Text Score;

    public PlayerScore DisplayedScore;

    public void Initialize(PlayerScore score, int decimals)
    {
        DisplayedScore = score;

        // Each text field is optional, and Unity's object truth test skips any that is unassigned.
        if (Rank)
        {
            Rank.text = string.Concat(score.OverallRank, ".");
        }

        if (Name)
        {
            Name.text = score.Name;
        }

        if (Score)
        {
            // The raw value is divided by 10 to the power of decimals; e.g. 12345 with 2 decimals
            // displays as 123.45, and with 0 decimals as 12,345 with a group separator.
            Score.text = (score.Value / Mathf.Pow(10, (float)decimals)).ToString("N" + decimals);
        }
    }

    public void Initialize(int placeholderPlace)
    {
        // Clearing the score keeps ShowPlayerCard from opening a profile for this slot.
        DisplayedScore = null;

        if (Rank)
        {
            Rank.text = string.Concat(placeholderPlace, ".");
        }

        if (Name)
        {
            Name.text = "-";
        }

        if (Score)
        {
            Score.text = "-";
        }
    }
}
