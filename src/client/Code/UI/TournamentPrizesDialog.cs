/*
 * Shows tournament prizes: the first winnings group fills the FirstPlace row, and each later group
 * fills OtherPlaces or a clone of it.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar.Sauron.TeamPlay;

public class TournamentPrizesDialog : Dialog
{
	public TournamentPrizeRow FirstPlace;
	public TournamentPrizeRow OtherPlaces;
	
	public void Initialize(AldedexTournament tournament)
	{
		var prizeWinnings = tournament.Winnings;
		
		// With no winnings, both rows are hidden.
		if (prizeWinnings.Length == 0) {
			FirstPlace.gameObject.SetActive(false);
			OtherPlaces.gameObject.SetActive(false);
		} else {
			FirstPlace.Initialize(prizeWinnings[0]);
			
			if (prizeWinnings.Length == 1) {
				OtherPlaces.gameObject.SetActive(false);
			} else {
				for (int prizeIndex = 1; prizeIndex < prizeWinnings.Length; prizeIndex++)
				{
					TournamentPrizeRow row;
					// Index 1 reuses the template; each later group gets a clone placed beside it
					// under the same parent.
					if (prizeIndex == 1) {
						row = OtherPlaces;
					} else {
						row = Instantiate(OtherPlaces);
						row.transform.SetParent(OtherPlaces.transform.parent, false);
					}
					
					row.Initialize(prizeWinnings[prizeIndex]);
				}
			}
		}
	}
}
