/*
 * Drives the tournament progress screen. On enable it pulls the current game from a delegate, sets
 * the countdown and objective, picks which action buttons to show, and fills a pooled list of fish
 * rows. Button handlers report outcomes back through the delegate, which the host screen
 * implements. SetFishCaught highlights the row holding a new catch, scrolls to it and turns on
 * sharing.
 */
using System.Collections.Generic;
using System.Linq;
using ChartboostSDK;
using Rebar;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Callbacks the host implements: the controller reads Game from it and reports enable, time added,
/// finish and keep-fishing through it.
/// </summary>
public abstract class TournamentProgressControllerDelegate : MonoBehaviour
{
	public abstract void ProgressControllerEnabled();

	public abstract TournamentGame Game { get; }

	public abstract void TimeAdded();

	public abstract void FinishedTournament();

	public abstract void KeepFishing();
}

public class TournamentProgressController : MonoBehaviour
{
	private const int MaximumAddTimeCount = 3;

	public TournamentProgressControllerDelegate Delegate;

	public Text Objective;
	public Button GetTime;
	public Button Submit;
	public Button Forfeit;
	public Button KeepFishing;

	public GameObject ShareButtons;

	public GameObject Rows;

	public CountdownTimer CountdownTimer;
	public Text MoreTimeUsesRemaining;

	AldedexTournament Tournament;
	/// <summary>
	/// Set only by SetFishCaught and never cleared, so after the first catch OnEnable no longer
	/// hides the share buttons.
	/// </summary>
	private bool haveFish = false;

	bool CanSubmit;
	bool CanKeepFishing;

	void OnEnable()
	{
		Delegate.ProgressControllerEnabled();

		TournamentGame game = Delegate.Game;

		Tournament = game.Tournament;
		CountdownTimer.ToDate = Tournament.EndDate;
		Objective.text = Tournament.Condition;

		// Keep fishing is offered only while time remains and the tournament is active; otherwise
		// the get-more-time button takes its place.
		CanKeepFishing = Delegate.Game.TimeRemaining > 0f && Tournament.State == TournamentState.Active;
		KeepFishing.gameObject.SetActive(CanKeepFishing);
		GetTime.gameObject.SetActive(!CanKeepFishing);

		// With TimeAddedCount 1 this shows "2 Uses Left"; at 3 it shows "0 Uses Left" and the
		// button stays visible but disabled.
		int remaining = MaximumAddTimeCount - game.TimeAddedCount;
		GetTime.interactable = remaining > 0;
		MoreTimeUsesRemaining.text = remaining == 1 ? "1 Use Left" : remaining + " Uses Left";

		CanSubmit = game.CanSubmit;
		Submit.gameObject.SetActive(CanSubmit);
		Forfeit.gameObject.SetActive(!CanSubmit);

		var children = Rows.GetComponentsInChildren<TournamentProgressFishRow>(true);

		int i = 0;
		var fish = game.GetTournamentFish().GetEnumerator();
		var max = Tournament.DisplayCount;
		// Stops only once fish run out and at least DisplayCount rows are filled. With 2 fish and
		// DisplayCount 5 that gives 2 filled rows and 3 blank ones; with 7 fish it gives 7 rows.
		while (true)
		{
			bool hasFish = fish.MoveNext();
			if (!hasFish && i >= max)
			{
				break;
			}

			TournamentProgressFishRow row;
			if (i < children.Length)
			{
				row = children[i];
			}
			else
			{
				// Extra rows are clones of the first child under the same parent, so the template
				// needs at least one row. Clones are not in children, so the hide loop below skips
				// them.
				row = (TournamentProgressFishRow)Instantiate(children[0]);
				row.transform.SetParent(children[0].transform.parent, false);
			}

			row.gameObject.SetActive(true);
			row.Initialize(i, hasFish ? fish.Current : null);
			i++;
		}

		// Hides pooled rows left over from an earlier, longer list.
		for (; i < children.Length; i++)
		{
			children[i].gameObject.SetActive(false);
		}

		if (!haveFish)
		{
			ShareButtons.SetActive(false);
		}
	}

	public void SetFishCaught(FishEntry fish)
	{
		var row = Rows.GetComponentsInChildren<TournamentProgressFishRow>(true).FirstOrDefault(e => e.Fish == fish);
		if (row != null)
		{
			row.DisplayNew();

			if (row.transform.parent.childCount > 1)
			{
				var index = row.transform.GetSiblingIndex();
				// Maps the row's sibling index to a normalized position where 1 is the top: with 5
				// rows, index 0 gives 1, index 2 gives 0.5 and index 4 gives 0.
				var scrollDelta = 1 - (index / (float)(row.transform.parent.childCount - 1));

				Rows.transform.parent.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = scrollDelta;
			}
		}

		var shareController = GetComponent<ShareController>();
		shareController.SetFish(Delegate.Game, fish, fish.ReferenceFish.Name);

		ShareButtons.SetActive(true);
		haveFish = true;
	}

	public void GetMoreTimePressed()
	{
		// The video loader calls AddTime as its completion callback.
		new IncentivizedVideoLoader("addTournamentTime", AddTime);
	}

	void AddTime()
	{
		var game = Delegate.Game;
		// The cap is checked again because this runs later, from the video callback; each use adds
		// 180 seconds.
		if (game.TimeAddedCount < MaximumAddTimeCount)
		{
			SoundManager.PlaySound(SoundEffect.TournamentMulligan);
			game.AddTime(3f * 60f);
			GetTime.gameObject.SetActive(false);
			KeepFishing.gameObject.SetActive(true);

			Delegate.TimeAdded();
		}
	}

	public void SubmitPressed()
	{
		var game = Delegate.Game;
		if (game.CanSubmit)
		{
			var submittingMessage = new DialogMessage("Submitting your entry to the tournament. Please wait...", "Submitting Score");
			submittingMessage.FirstDisplayDelay = 0.1f;
			MessageQueue.GameMessages.QueueMessage(submittingMessage);

			game.SubmitScore(delegate (Response<Tournament> response, Tournament tournament)
			{
				if (tournament == null)
				{
					TeamPlay.DisplayError(response, "Your score could not be submitted.");
				}
				else
				{
					TeamPlayCallback<Tournament> callback = delegate (Response<Tournament> innerResponse, Tournament inner)
					{
						// A top-five overall rank triggers an MVP leaderboard refresh before
						// finishing; any other result finishes at once.
						if (inner != null && inner.PlayerScore.OverallRank <= 5)
						{
							game.Tournament.RefreshScores(TimeUtil.BestGuessCurrentDateTime, LeaderboardType.OverallMVPs, delegate(Response<Tournament> responseIn, Tournament tournamentIn)
							{
								MessageQueue.GameMessages.Remove(submittingMessage);
								Delegate.FinishedTournament();
							});
						}
						else
						{
							Delegate.FinishedTournament();
						}
					};

					Headers headers = response.Headers;
					// When the headers lack the request result, the tournament is refreshed by
					// action id before the rank is checked.
					if (!headers.IncludesRequestResult)
					{
						game.Tournament.Refresh(response.Headers.ActionID, callback);
					}
					else
					{
						callback(response, tournament);
					}
				}

				// Runs after both failure and success, while a refresh may still be pending.
				MessageQueue.GameMessages.Remove(submittingMessage);
			});
		}
	}

	public void ForfeitPressed()
	{
		MessageQueue.GameMessages.QueueMessage("Are you sure you want to leave the tournament? Your entry fee will not be refunded.", "Leave Tournament?",
			(MessageQueue.MessageCallback)(result =>
				{
					if (result.Result == DialogResult.Yes)
					{
						Delegate.FinishedTournament();
					}
				}
			), "Yes", "No");
	}

	public void KeepFishingPressed()
	{
		Delegate.KeepFishing();
	}

	/// <summary>
	/// Back takes the same action as the visible main button, checked in the order keep fishing,
	/// submit, forfeit.
	/// </summary>
	public void PressedBack()
	{
		if (CanKeepFishing)
		{
			KeepFishingPressed();
		}
		else if (CanSubmit)
		{
			SubmitPressed();
		}
		else
		{
			ForfeitPressed();
		}
	}
}

public class TournamentProgressFishRow : MonoBehaviour
{
	public Text Number;
	public Text Name;
	public Image Icon;
	public Text Weight;
	public Text Length;

	public void Initialize(int index, FishEntry current)
	{
		Fish = current;

		// Rows are numbered from 1, and a null entry blanks every field except the number.
		Number.text = (index + 1) + ".";

		if (current == null)
		{
			Name.text = string.Empty;
			Icon.overrideSprite = null;
			Weight.text = string.Empty;
			Length.text = string.Empty;
		}
		else
		{
			Name.text = Fish.ReferenceFish.Name;
			Fish.ReferenceFish.LoadOverrideIcon(Icon);
			Weight.text = string.Format(Units.GetWeightString(Fish.ReferenceFish.Weight[Fish], 2u, 2u, true));
			Length.text = string.Format(Units.GetLengthString(Fish.ReferenceFish.Length[Fish], 1u, 0u, true));
		}
	}

	public void DisplayNew()
	{
		if (Fish != null)
		{
			// Only rows that hold a fish play the new-catch animation.
			GetComponent<Animator>().SetTrigger("ShowNew");
		}
	}

	public FishEntry Fish { get; private set; }
}
