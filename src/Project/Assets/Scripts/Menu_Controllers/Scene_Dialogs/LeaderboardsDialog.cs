/*
 * Drives the leaderboard screen, which fetches scores asynchronously and lists them as rows.
 * Initialize resolves the overall-points and fish-count boards and sizes a grid of fish-weight
 * cells, then loads the points board. Toggles and cells all route into LoadScores, which picks a
 * time scope and issues the request. LoadingLeaderboard marks the newest request, so replies that
 * arrive late for older requests are dropped. Tapping a row fetches that player's profile behind a
 * wait dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar;
using Rebar.Sauron.TeamPlay;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardsDialog : StaticDialog
{
	private const int CellsPerRow = 3;

	public GameObject FishSelector;

	public GameObject Rungs;

	public Toggle SocialLeaderboard;

	public Toggle Daily;

	public Toggle Weekly;

	public GameObject LoadingIndicator;

	public GameObject EmptyIndicator;

	public GameObject TimeSpanSelector;

	public GameObject NativeViewButton;

	/// <summary>
	/// The board whose request was issued most recently and has not been answered; a reply for any
	/// other board is discarded.
	/// </summary>
	private EvaluatedLeaderboard LoadingLeaderboard;

	/// <summary>
	/// The board currently shown; Reload re-requests it after the social or time-span toggles
	/// change.
	/// </summary>
	private EvaluatedLeaderboard DisplayingLeaderboard;

	private EvaluatedLeaderboard TopAnglerLeaderboard;

	private EvaluatedLeaderboard FishCountLeaderboard;

	private SaveGame SaveGame;

	private bool Initialized;

	public void Initialize(SaveGame saveGame, Lake lake = null)
	{
		Initialized = true;
		SaveGame = saveGame;
		EvaluatedActionDatabase allActions = TackleBox.Instance.AllActions;
		TopAnglerLeaderboard = allActions.GetLeaderboards(GameLeaderboards.LeaderboardType.TournamentPoints, lake).FirstOrDefault();
		FishCountLeaderboard = allActions.GetLeaderboards(GameLeaderboards.LeaderboardType.FishCount, lake).FirstOrDefault();
		List<EvaluatedLeaderboard> leaderboards = allActions.GetLeaderboards(GameLeaderboards.LeaderboardType.FishWeight, lake);
		// Three cells per row, rounded up: 7 fish-weight boards need 3 rows.
		int rowCount = Mathf.CeilToInt((float)leaderboards.Count / CellsPerRow);
		int childCount = FishSelector.transform.childCount;
		// The first row is the template for clones, so FishSelector must hold at least one row.
		GameObject original = FishSelector.transform.GetChild(0).gameObject;
		// Only runs when there are too few rows; surplus rows are hidden by the next loop instead.
		for (int i = childCount; i < rowCount; i++)
		{
			GameObject row = UnityEngine.Object.Instantiate(original);
			row.transform.SetParent(original.transform.parent, worldPositionStays: false);
		}
		for (int j = rowCount; j < childCount; j++)
		{
			FishSelector.transform.GetChild(j).gameObject.SetActive(value: false);
		}
		// Cells come back in hierarchy order, including those in hidden rows, so boards fill cells
		// left to right and any cells left over are hidden below.
		IEnumerator<LeaderboardsDialogFishCell> enumerator = FishSelector.GetComponentsInChildren<LeaderboardsDialogFishCell>(includeInactive: true).AsEnumerable().GetEnumerator();
		foreach (EvaluatedLeaderboard item in leaderboards)
		{
			enumerator.MoveNext();
			enumerator.Current.Initialize(item);
		}
		while (enumerator.MoveNext())
		{
			enumerator.Current.gameObject.SetActive(value: false);
		}
		LoadTopAnglerScores(isOn: true);
	}

	public void Reload(bool isOn)
	{
		// A toggle's change callback fires when it turns off as well as on; only the newly
		// selected toggle triggers a load.
		if (isOn)
		{
			LoadScores(DisplayingLeaderboard);
		}
	}

	public void LoadTopAnglerScores(bool isOn)
	{
		if (isOn)
		{
			LoadScores(TopAnglerLeaderboard);
		}
	}

	public void LoadMostFishScores(bool isOn)
	{
		if (isOn)
		{
			LoadScores(FishCountLeaderboard);
		}
	}

	public void LoadFishWeightScores(LeaderboardsDialogFishCell cell)
	{
		LoadScores(cell.Leaderboard);
	}

	private void LoadScores(EvaluatedLeaderboard leaderboard)
	{
		// A lake may have no board of a given type, and FirstOrDefault then gives null, so the
		// request is skipped.
		if (leaderboard == null)
		{
			return;
		}
		LoadingIndicator.gameObject.SetActive(value: true);
		EmptyIndicator.gameObject.SetActive(value: false);
		string leaderboardID = leaderboard.LeaderboardID;
		LoadingLeaderboard = leaderboard;
		Rungs.gameObject.SetActive(value: false);
		LeaderboardScope scope;
		// Points and fish-count boards are always overall, so the time-span selector is hidden for
		// them. Fish-weight boards read the toggles, and Daily wins if both are on.
		if (leaderboard == TopAnglerLeaderboard || leaderboard == FishCountLeaderboard)
		{
			TimeSpanSelector.gameObject.SetActive(value: false);
			scope = LeaderboardScope.Overall;
		}
		else
		{
			TimeSpanSelector.gameObject.SetActive(value: true);
			if (Daily.isOn)
			{
				scope = LeaderboardScope.Daily;
			}
			else if (Weekly.isOn)
			{
				scope = LeaderboardScope.Weekly;
			}
			else
			{
				scope = LeaderboardScope.Overall;
			}
		}
		LeaderboardsManager.LoadScores(leaderboardID, scope, SocialLeaderboard.isOn, TimeSpan.FromMinutes(1.0), delegate(List<LeaderboardScore> scores)
		{
			bool isCurrent = leaderboard == LoadingLeaderboard;
			// Runs only if no newer request replaced this one and the dialog has not been
			// destroyed, since Unity's object check makes a destroyed component test false.
			if (!(!isCurrent || !this))
			{
				LoadingIndicator.gameObject.SetActive(value: false);
				DisplayingLeaderboard = leaderboard;
				LoadingLeaderboard = null;
				if (scores == null || scores.Count == 0)
				{
					// Rungs stay hidden from the start of the load, so only the empty indicator
					// shows.
					EmptyIndicator.gameObject.SetActive(value: true);
					return;
				}
				Rungs.gameObject.SetActive(value: true);
				LeaderboardsDialogRow[] rows = Rungs.GetComponentsInChildren<LeaderboardsDialogRow>(includeInactive: true);
				int i;
				for (i = 0; i < scores.Count; i++)
				{
					LeaderboardsDialogRow row;
					if (i < rows.Length)
					{
						row = rows[i];
					}
					else
					{
						// Extra rows are cloned from the first, which must exist: with 5 rows and
						// 8 scores, 3 clones are added.
						row = UnityEngine.Object.Instantiate(rows[0]);
						row.transform.SetParent(rows[0].transform.parent, worldPositionStays: false);
					}
					row.Initialize(scores[i], leaderboard.Type);
				}
				// Surplus rows are destroyed, not hidden: 5 rows and 3 scores leave 3 rows for
				// later loads.
				for (; i < rows.Length; i++)
				{
					UnityEngine.Object.Destroy(rows[i].gameObject);
				}
			}
		});
	}

	public void ShowPlayerCard(LeaderboardsDialogRow row)
	{
		if (string.IsNullOrEmpty(row.CurrentScore.PlayerID))
		{
			return;
		}
		PrefabDialogMessage waitMessage = new PrefabDialogMessage("WaitDialog", delegate(GameObject loadedObject)
		{
			WaitDialog waitDialog = loadedObject.GetComponent<WaitDialog>();
			waitDialog.TitleText = null;
			waitDialog.Message = "Loading Player Profile...";
		});
		// Set when the wait dialog's result callback runs; a profile arriving after that is
		// ignored.
		bool canceled = false;
		MessageQueue.GameMessages.QueueMessage(waitMessage, delegate
		{
			canceled = true;
		});
		SaveGame.TeamPlay.Session.PlayerFactory.GetFromGameServices(row.CurrentScore.PlayerID, delegate(Response<Rebar.Sauron.TeamPlay.Player> result, Rebar.Sauron.TeamPlay.Player player)
		{
			if (!canceled)
			{
				MessageQueue.GameMessages.Remove(waitMessage, DialogResult.Dismissed);
				if (player == null)
				{
					MessageQueue.GameMessages.QueueAlert("Sorry, this player has not shared their profile.", "Player Not Found");
					Debug.Log("Couldn't find player with ID " + row.CurrentScore.PlayerID + ". " + ((result != null && result.Error != null) ? result.Error.Detail : "(No error returned)"));
				}
				else
				{
					MessageQueue.GameMessages.QueueMessage(new PrefabDialogMessage("PlayerCard", delegate(GameObject dialog)
					{
						dialog.GetComponent<PlayerCardDialog>().Initialize(player, false);
					}));
				}
			}
		});
	}

	public void ShowNativeView()
	{
		LeaderboardsManager.ShowLeaderboards();
	}
}
