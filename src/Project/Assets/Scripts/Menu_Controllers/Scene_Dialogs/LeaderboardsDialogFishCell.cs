/*
 * Shows one leaderboard's fish as an icon and a name, looked up through the tackle box; when the
 * lookup returns null, the icon and name are left unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardsDialogFishCell : MonoBehaviour
{
	public Image Icon;

	public Text Name;

	public EvaluatedLeaderboard Leaderboard;

	public void Initialize(EvaluatedLeaderboard leaderboard)
	{
		Leaderboard = leaderboard;
		Fish fish = TackleBox.Instance.Fish.Get(leaderboard.Fish);
		if (fish != null)
		{
			fish.LoadOverrideIcon(Icon);
			Name.text = fish.Name;
		}
	}

	public void CopyName(Text target)
	{
		target.text = Name.text;
	}
}
