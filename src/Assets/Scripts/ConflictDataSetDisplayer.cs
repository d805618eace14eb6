/*
 * Shows one save's player name, level and save date in three text labels; passing null blanks all
 * three instead of reading the save.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConflictDataSetDisplayer : MonoBehaviour {
	public Text PlayerName;
	public Text Level;
	public Text SaveDate;

	public void DisplaySaveGame(MainData data) {
		if(data == null) {
			PlayerName.text = string.Empty;
			Level.text = string.Empty;
			SaveDate.text = string.Empty;
			return;
		}

		PlayerName.text = data.GameData.Player.PlayerName;
		Level.text = data.GameData.Player.Level.ToString();
		SaveDate.text = data.Metadata.SaveDate.ToString();
	}
}
