/*
 * Renders one leaderboard score row: a rank background, rank, name, an avatar that loads
 * asynchronously, and a score whose layout depends on the leaderboard type. The row owns its
 * current score, disposing the previous one when reinitialized and the last one when destroyed.
 * Fish-weight boards show a weight, a unit label and a lure icon from the score's metadata; count
 * and points boards use a single text.
 */
using Rebar;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardsDialogRow : MonoBehaviour
{
	public GameObject FirstPlaceBack;

	public GameObject OtherPlacesBack;

	public Text Rank;

	public Image Profile;

	public Text Name;

	public GameObject SingleRowContainer;

	public Text SingleRowScore;

	public GameObject WeightContainer;

	public Text WeightScore;

	public Image LureIcon;

	public Text WeightUnit;

	public LeaderboardScore CurrentScore;

	public void Initialize(LeaderboardScore score, GameLeaderboards.LeaderboardType type)
	{
		// Rows can be reused, so the score kept from an earlier Initialize is disposed before it
		// is replaced.
		if (CurrentScore != null)
		{
			CurrentScore.Dispose();
		}
		CurrentScore = score;
		FirstPlaceBack.SetActive(score.Rank == 1.0);
		OtherPlacesBack.SetActive(score.Rank != 1.0);
		Rank.text = score.DisplayRank;
		Name.text = score.DisplayName;
		// Cleared first so a reused row does not show the previous avatar while the new one loads.
		Profile.overrideSprite = null;
		score.GetAvatar(delegate(Texture2D tex2D)
		{
			// The callback can arrive after the row is destroyed; Unity's bool check on the object
			// stops it from touching a destroyed component.
			if ((bool)this && tex2D != null)
			{
				Sprite overrideSprite = Sprite.Create(tex2D, new Rect(0f, 0f, tex2D.width, tex2D.height), new Vector2(0.5f, 0.5f));
				Profile.overrideSprite = overrideSprite;
			}
		});
		WeightContainer.SetActive(type == GameLeaderboards.LeaderboardType.FishWeight);
		SingleRowContainer.SetActive(type != GameLeaderboards.LeaderboardType.FishWeight);
		switch (type)
		{
		case GameLeaderboards.LeaderboardType.FishWeight:
		{
			uint weightDecimals = GameLeaderboards.GetWeightDecimals();
			WeightScore.text = Units.GetWeightString(GameLeaderboards.GetScoreAsWeightInPounds(score), weightDecimals, weightDecimals, includeUnit: false);
			ShowMetadata(score);
			WeightUnit.text = ((!Units.Imperial) ? "kg" : "lbs");
			break;
		}
		case GameLeaderboards.LeaderboardType.FishCount:
			SingleRowScore.text = score.Value.ToString("N0");
			break;
		case GameLeaderboards.LeaderboardType.TournamentPoints:
			SingleRowScore.text = "<color=white>`</color>" + ((int)score.Value).ToString("N0");
			break;
		}
	}

	private void ShowMetadata(LeaderboardScore score)
	{
		GameLeaderboards.ScoreMetadata scoreMetadata = new GameLeaderboards.ScoreMetadata(score);
		LureIcon.overrideSprite = null;
		if (scoreMetadata.Lure != null)
		{
			scoreMetadata.Lure.LoadOverrideIcon(LureIcon);
		}
	}

	private void OnDestroy()
	{
		if (CurrentScore != null)
		{
			CurrentScore.Dispose();
		}
	}
}
