/*
 * Fills one prize row: the title is the group's display text with words upper-cased, and each
 * prize gets one Text, reusing existing Text children, cloning the first for extras and hiding
 * leftovers.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar.Saving;

public class TournamentPrizeRow : MonoBehaviour
{
	public Text Title;
	public GameObject PrizeContainer;
	
	public void Initialize(TeamPlayPrizeGroup teamPlayPrizeGroup)
	{
		string prizeTitle = teamPlayPrizeGroup.Display;
		
		// Upper-case every word that doesn't start with a number
		var titleWords = prizeTitle.Split(' ');
		for (int wordIndex = 0; wordIndex < titleWords.Length; wordIndex++) {
			// The length check skips the empty pieces that consecutive spaces produce in Split.
			if (titleWords[wordIndex].Length > 0 && !char.IsNumber(titleWords[wordIndex][0])) {
				titleWords[wordIndex] = titleWords[wordIndex].ToUpper();
			}
		}
		prizeTitle = string.Join(" ", titleWords);
		
		Title.text = prizeTitle;
		
		Text[] prizeRows = PrizeContainer.GetComponentsInChildren<Text>();
		
		int rowIndex = 0;
		while (rowIndex < teamPlayPrizeGroup.Prizes.Count) {
			var prize = teamPlayPrizeGroup.Prizes[rowIndex];
			
			Text row;
			if (rowIndex < prizeRows.Length) {
				row = prizeRows[rowIndex];
			} else {
				// At least one Text must exist under PrizeContainer; clones go under the same
				// parent with their layout kept.
				row = Instantiate(prizeRows[0]);
				row.transform.SetParent(prizeRows[0].transform.parent, false);
			}
			
			row.text = prize.GetDisplayString();
			rowIndex++;
		}
		
		// Example: three Texts and one prize hides the last two.
		while (rowIndex < prizeRows.Length) {
			prizeRows[rowIndex].gameObject.SetActive(false);
			rowIndex++;
		}
	}
}
