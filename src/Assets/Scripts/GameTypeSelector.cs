/*
 * Runs a lake's game-type panel on the globe map. Initialize binds the lake, loads its icon, sets
 * up the solo lake info and shows the leaderboards button when the tournament-points lookup for
 * that lake gives a non-null first entry. ShowTournamentList toggles the tournament list through
 * Animator bools. Opening the list needs an authenticated identity and a team-play login, and then
 * fetches current and upcoming tournaments from the lake's schedule. Both fetches share one
 * counter and one list, and the last callback sorts the results into rows, while the other buttons
 * hand off to the owner.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar;
using Rebar.Util;


public class GameTypeSelector : MonoBehaviour
{
    public GlobeMapController Owner;
    public RectTransform TournamentList;
    public RawImage LakeIcon;
    public Button Leaderboards;
    public MapPanelController SoloLakeInfo;

    /// <summary>
    /// Set only by Initialize, and later read for the schedule ID, the name in error text and the
    /// leaderboards dialog, so Initialize must run before the other public methods.
    /// </summary>
    Lake Lake;

    public void Initialize(Lake lake)
    {
        Lake = lake;
        LakeIcon.gameObject.SetActive(false);
        Lake.LoadIcon(LakeIcon, true);

        SoloLakeInfo.Initialize(lake);
        Leaderboards.gameObject.SetActive(null != TackleBox.Instance.AllActions.GetLeaderboards(GameLeaderboards.LeaderboardType.TournamentPoints, lake).FirstOrDefault());
    }

    public void ShowTournamentList()
    {
        // When the list is already showing, the call works as a toggle and only hides it.
        if (TournamentList.gameObject.activeInHierarchy)
        {
            GetComponent<Animator>().SetBool("TournamentsVisible", false);
        }
        else if (!AldedexSaveManager.Instance.IdentityProvider.Authenticated)
        {
            FacebookSigninDialogManager.DisplayFacebookDialog(
                Owner.SaveGame,
                FacebookSigninFlowType.NoCancelConfirmation,
                MessageQueue.GameMessages
            );
        }            
        else
        {
            Owner.SaveGame.Tutorials.Step(TutorialStep.TournamentListDisplayed);

            TeamPlay teamplay = Owner.SaveGame.TeamPlay;
            teamplay.LoginWithWaitDialog(() => {
                // Banned players are dropped silently before any schedule lookup.
                if (teamplay.Session.LocalPlayer.RegistrationState == Rebar.Sauron.TeamPlay.LocalPlayerRegistrationState.Banned)
                {
                    // No need to display any error; the local player is banned, so we don't want him in the tournament. If we _did_ show
                    // an error, the error would say something like, "No tournament could be found at ... Please try again later."
                    return;
                }
                teamplay.Session.TournamentScheduleFactory.Get(Lake.TournamentScheduleID, Rebar.Sauron.TeamPlay.TeamPlaySession.NoTimeRequirement, null, (response, schedule) => {
                    if (schedule == null) {
                        TeamPlay.DisplayError(response, "No tournament schedule could be found at " + Lake.Name + ". Please try again later.");
                    } else {
                        // The count of 2 matches the two fetches below. The reset comes first so
                        // that even a callback that returns at once finds a fresh list and the
                        // right counter.
                        ResetFetchingTournaments(2);
                        schedule.GetCurrentTournaments(RetrievedTournaments);
                        schedule.GetUpcomingTournaments(RetrievedTournaments);
                    }
                });
            });
        }
    }

    /// <summary>
    /// Counts down once per RetrievedTournaments call, and the list gathers results across both
    /// fetches until the counter reaches zero.
    /// </summary>
    int FetchTournamentCallbacksRemaining;
    List<AldedexTournament> FetchedTournaments;

    void ResetFetchingTournaments(int expectedCount) {
        FetchTournamentCallbacksRemaining = expectedCount;
        FetchedTournaments = new List<AldedexTournament>();
    }

    /// <summary>
    /// Shared callback for both fetches. A null array adds nothing but still counts down, and
    /// entries that are not AldedexTournament are filtered out. On the final call the error, if
    /// any, uses that call's response.
    /// </summary>
    void RetrievedTournaments(Rebar.Sauron.TeamPlay.Response<Rebar.Sauron.TeamPlay.Tournament[]> response, Rebar.Sauron.TeamPlay.Tournament[] theseTournaments) {
        if (theseTournaments != null) {
            FetchedTournaments.AddRange(theseTournaments.OfType<AldedexTournament>());
        }
        if (--FetchTournamentCallbacksRemaining == 0) {
            // Got 'em all.
            if (FetchedTournaments.Count == 0) {
                TeamPlay.DisplayError(response, "No tournaments could be found at " + Lake.Name + ". Please try again later.");
            } else {
                // Sort them.
                int playerLevel = Owner.SaveGame.GameData.Player.Level;
                DateTime now = GameTime.Now;
                List<AldedexTournament> current = new List<AldedexTournament>();
                List<AldedexTournament> eligibleUpcoming = new List<AldedexTournament>();
                List<AldedexTournament> currentLocked = new List<AldedexTournament>();
                List<AldedexTournament> upcomingLocked = new List<AldedexTournament>();
                // A tournament is current only when StartDate <= now <= BufferedEndDate, and
                // anything else, including ones already past, goes to an upcoming group. Example:
                // at level 5, a tournament with MinimumLevel 8, a past start and a future buffered
                // end goes to currentLocked.
                foreach (var tournament in FetchedTournaments) {
                    if (playerLevel < tournament.MinimumLevel) {
                        if (tournament.StartDate > now || tournament.BufferedEndDate < now) {
                            upcomingLocked.Add(tournament);
                        } else {
                            currentLocked.Add(tournament);
                        }
                    } else if (tournament.StartDate > now || tournament.BufferedEndDate < now) {
                        eligibleUpcoming.Add(tournament);
                    } else {
                        current.Add(tournament);
                    }
                }
                // Playable current ones come first, ending soonest, then eligible upcoming ones,
                // starting soonest. Locked groups follow, lowest required level first and then by
                // time.
                List<AldedexTournament> sortedTournaments = new List<AldedexTournament>();
                sortedTournaments.AddRange(current.OrderBy(e => e.EndDate));
                sortedTournaments.AddRange(eligibleUpcoming.OrderBy(e => e.StartDate));
                sortedTournaments.AddRange(currentLocked.OrderBy(e => e.MinimumLevel).ThenBy(e => e.EndDate));
                sortedTournaments.AddRange(upcomingLocked.OrderBy(e => e.MinimumLevel).ThenBy(e => e.StartDate));

                Animator anim = GetComponent<Animator>();
                anim.SetBool("LakeInfoVisible", false);
                anim.SetBool("TournamentsVisible", true);

                // Passing true includes inactive rows, so rows hidden earlier are reused.
                // templates[0] is the clone source, so the list needs at least one row. Example: 5
                // tournaments and 3 rows gives 2 clones under the first row's parent.
                var templates = TournamentList.GetComponentsInChildren<TournamentInformationRow>(true);

                int i = 0;
                for (; i < sortedTournaments.Count; i++) {
                    AldedexTournament tournament = sortedTournaments[i];
                    TournamentInformationRow row;
                    if (i < templates.Length) {
                        row = templates[i];
                    } else {
                        row = (TournamentInformationRow)GameObject.Instantiate(templates[0]);
                        row.transform.SetParent(templates[0].transform.parent, false);
                    }
					// A MaximumLevel of 0 means no cap. An over-level player's row keeps its slot
					// but is hidden.
					if( tournament.MaximumLevel > 0 && playerLevel > tournament.MaximumLevel )
					{
						row.gameObject.SetActive(false);
					}
					else
					{
	                    row.gameObject.SetActive(true);
	                    row.Initialize(Owner.SaveGame, tournament);
					}
                }
                // Hides rows left over from a longer earlier list. For example, 2 tournaments and
                // 3 rows hides the third.
                for (; i < templates.Length; i++) {
                    templates[i].gameObject.SetActive(false);
                }
            }
        }
    }

    public void JoinTournament(Lake lake, AldedexTournament tournament, bool ignoreCost = false) {
        Owner.JoinTournament(lake, tournament, ignoreCost);
    }

    public void OpenTournament(TournamentInformationRow row) {
        Owner.DisplayTournamentPoster(Lake, row.Tournament);
        // The selector is hidden once the poster for the clicked row is shown.
        gameObject.SetActive(false);
    }

    public void SoloPlay() {
        Animator anim = GetComponent<Animator>();
        anim.SetBool("TournamentsVisible", false);
        // Opening or closing lake info always closes the tournament list.
        anim.SetBool("LakeInfoVisible", !anim.GetBool("LakeInfoVisible"));
    }

    public void LakeRecords() {
        if (Rebar.GameServices.IsLoggedIn()) {
            PrefabLoader.Load("LeaderboardsDialog", delegate(GameObject loadedObject) {
                LeaderboardsDialog dlg = ((GameObject)GameObject.Instantiate(loadedObject)).GetComponent<LeaderboardsDialog>();
                dlg.transform.SetParent(MessageQueue.DialogRoot.transform, false);
                dlg.Initialize(Owner.SaveGame, Lake);
            });
        } else {
            // After the login prompt, the callback reruns LakeRecords, so the login check happens
            // again.
            GameServices.PromptLogin("view leaderboards and post high scores", delegate {
                LakeRecords();
            });
        }
    }

    public void Dismiss()
    {
        // The guard fires the owner's close notifications once per open, with DialogClosing before
        // deactivation and DialogClosed after.
        if (gameObject.activeSelf) {
            Owner.DialogClosing();
            gameObject.SetActive(false);
            Owner.DialogClosed();
        }
    }
}
