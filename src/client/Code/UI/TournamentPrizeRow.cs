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
		for (int ii = 0; ii < titleWords.Length; ii++) {
			if (titleWords[ii].Length > 0 && !char.IsNumber(titleWords[ii][0])) {
				titleWords[ii] = titleWords[ii].ToUpper();
			}
		}
		prizeTitle = string.Join(" ", titleWords);
		
		Title.text = prizeTitle;
		
		Text[] prizeRows = PrizeContainer.GetComponentsInChildren<Text>();
		
		int ii2 = 0;
		while (ii2 < teamPlayPrizeGroup.Prizes.Count) {
			var prize = teamPlayPrizeGroup.Prizes[ii2];
			
			Text row;
			if (ii2 < prizeRows.Length) {
				row = prizeRows[ii2];
			} else {
				row = Instantiate(prizeRows[0]);
				row.transform.SetParent(prizeRows[0].transform.parent, false);
			}
			
			row.text = prize.GetDisplayString();
			ii2++;
		}
		
		while (ii2 < prizeRows.Length) {
			prizeRows[ii2].gameObject.SetActive(false);
			ii2++;
		}
	}
}
