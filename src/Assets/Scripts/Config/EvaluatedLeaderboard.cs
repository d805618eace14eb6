/*
 * Submits a score to a platform leaderboard when the action's expression evaluates non-zero and
 * the player is logged in. The constructor prefers the Android leaderboard ID and falls back to
 * the general one; a leading '#' keeps the board listed but blocks submission. Submitting
 * evaluates the score expression and attaches lure, line and a submission counter as metadata. For
 * lake-specific weight boards, it then reloads weekly scores to find this entry and broadcast its
 * rank.
 */
using Rebar;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using System.Collections.Generic;
using UnityEngine;

public class EvaluatedLeaderboard : EvaluatedAction {
    public const string HighScorePostedNotification = "EvaluatedLeaderboardHighScorePosted";
    public const string RankKey = "rank";

    public readonly string LeaderboardID;
    public readonly EvaluatorExpression Score;
    public readonly GameLeaderboards.LeaderboardType Type;
    public readonly bool CanSubmitScores;
    public readonly string Location;
    public readonly string Fish;
    public readonly bool ChecksForHighScores;

    public EvaluatedLeaderboard(Dictionary<string, object> dict, int sortOrder) : base(dict, sortOrder) {
        LeaderboardID = dict.Get("leaderboardID-Android", string.Empty);
        if (string.IsNullOrEmpty(LeaderboardID)) {
            LeaderboardID = dict.Get("leaderboardID", string.Empty);
        }
        // "#abc" becomes "abc", and the board stays enabled but cannot submit; a bare "#" fails
        // the length test and is disabled below.
        if (Enabled && !string.IsNullOrEmpty(LeaderboardID) && LeaderboardID[0] == '#' && LeaderboardID.Length > 1) {
            LeaderboardID = LeaderboardID.Substring(1);
            CanSubmitScores = false;
        } else {
            Enabled &= !string.IsNullOrEmpty(LeaderboardID) && LeaderboardID[0] != '#';
            CanSubmitScores = Enabled;
        }

        string scoreExpression = dict.Get("score", string.Empty);
        Score = ExpressionParser.ParseInfixToExpression(scoreExpression, true);
        // CanSubmitScores may already be true here, but the base EvaluateAction still refuses once
        // Enabled is false.
        if (Score == null || Score.IsConstant) {
            UnityEngine.Debug.LogWarning("Constant score for leaderboard " + LeaderboardID + ". Disabling.");
            Enabled = false;
        }

        string leaderboardType = dict.Get("leaderboardType", "topAngler");
        switch (leaderboardType) {
            case "topAngler":
                Type = GameLeaderboards.LeaderboardType.TournamentPoints;
                break;
            case "fishCaught":
                Type = GameLeaderboards.LeaderboardType.FishCount;
                break;
            case "largestFish":
                Type = GameLeaderboards.LeaderboardType.FishWeight;
                break;
            // Unknown types fall back to FishCount; a missing key defaults to topAngler, which
            // maps to TournamentPoints.
            default:
                Type = GameLeaderboards.LeaderboardType.FishCount;
                UnityEngine.Debug.LogWarning("Unknown leaderboard type: " + leaderboardType);
                break;
        }

        Location = dict.Get("location", "global");

        if (Type == GameLeaderboards.LeaderboardType.FishWeight) {
            Fish = dict.Get<string, string, object>("fish", null);
        } else {
            Fish = null;
        }

        ChecksForHighScores = Type == GameLeaderboards.LeaderboardType.FishWeight && Location != "global";
    }

    public bool Global {
        get { return Location == "global"; }
    }
    

    public override bool EvaluateAction(SaveGame game, EvaluatorVariables context) {
        // Short-circuiting means the expression is evaluated and the score posted only when
        // submission is allowed and the player is logged in.
        return CanSubmitScores && GameServices.IsLoggedIn() && base.EvaluateAction(game, context);
    }

    protected override string GetDefaultID(Dictionary<string, object> dict) {
        // Unlike the constructor, the general ID is preferred here, then Android, then iOS, and
        // null is returned when none is present.
        if (dict.ContainsKey("leaderboardID")) {
            return dict.Get("leaderboardID", string.Empty);
        } else if (dict.ContainsKey("leaderboardID-Android")) {
            return dict.Get("leaderboardID-Android", string.Empty);
        } else if (dict.ContainsKey("leaderboardID-iOS")) {
            return dict.Get("leaderboardID-iOS", string.Empty);
        }
        return null;
    }

    protected override void ActivateAction(SaveGame saveGame, EvaluatorVariables context) {
        double finalScore = Score.GetValue(context);

        Game game = Game.GameFromContext(context);
        GameLeaderboards.ScoreMetadata metadata;
        // Without a game in the context, the metadata is empty and the saved submission counter is
        // not advanced.
        if (game != null) {
            Lure lure = game.Player.FinalLure;
            FishingLine line = game.Player.SelectedLine;
            PlayerData playerData = saveGame.GameData.Player;
            // The pre-increment stores the bumped counter in the save data before it is used, so
            // the first submission carries 1.
            metadata = new GameLeaderboards.ScoreMetadata(lure, line, ++playerData.TotalLeaderboardScoresSubmitted);
        } else {
            metadata = new GameLeaderboards.ScoreMetadata(null, null, 0);
        }

        // The cast truncates toward zero, so 12.9 is submitted as 12.
        long score = (long)finalScore;
        LeaderboardsManager.SubmitScore(LeaderboardID, score, metadata.ToRaw(), 
            ChecksForHighScores ? FinishedSubmit(score, metadata) : null);
    }

    private System.Action<bool> FinishedSubmit(long score, GameLeaderboards.ScoreMetadata metadata) {
        // After a successful submit, the weekly scores are reloaded and the first entry is taken
        // that has this player's ID, a score context equal to this submission's raw metadata, and
        // a rank of 1 or more. Its rank is posted under RankKey; a failed submit or an empty
        // result posts nothing.
        return success => {
            if (success) {
                LeaderboardsManager.LoadScores(LeaderboardID, LeaderboardScope.Weekly, false,
                    System.TimeSpan.FromMinutes(1), newScores => {
                    if (newScores != null && newScores.Count > 0) {
                        string playerID = GameServices.PlayerID;
                        string raw = metadata.ToRaw();
                        foreach (LeaderboardScore newScore in newScores) {
                            if (newScore.PlayerID == playerID && newScore.GetScoreContext() == raw && newScore.Rank >= 1) {
                                NotificationCenter.DefaultCenter.PostNotification(HighScorePostedNotification,
                                    this, new Dictionary<string, object>{{ RankKey, (int)newScore.Rank }});
                                break;
                            }
                        }
                    }
                });
            }
        };
    }
}
