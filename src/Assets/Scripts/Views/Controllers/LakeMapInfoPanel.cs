using UnityEngine;
using System.Linq;

using UnityEngine.UI;

/// <summary>
/// This is the controller for the Lake Map panel to the right of the screenshot view
/// </summary>
public class LakeMapInfoPanel : MonoBehaviour {

	private LakeMapController Owner;
	public Button GoFishButton;
	public Text LocationName;
	public Text[] FishNames;
	public Image[] FishIcons;
	public ChallengeDisplayer ChallengeDisplayer;
	public Text GoButtonTitle;

	public bool DownloadRequired { get; set; }

	/// <summary>
	/// Initialize this instance with the location info when the player
	/// taps one of the spots on the lake map.
	/// </summary>
	public void Initialize(LakeMapController owner, LakeLocation location)
	{
		this.Owner = owner;
		var saveGame = owner.SaveGame;

		LocationName.text = location.Name;
		
		var fish = (from id in location.GetFishInLocation() select TackleBox.Instance.Fish.Get(id)).ToArray();
		var count = Mathf.Min(FishNames.Length, fish.Length);
		var i = 0;
		
		for (; i < count; ++i) {
			FishNames[i].gameObject.SetActive(true);
			FishNames[i].text = fish[i].Name;
			FishIcons[i].gameObject.SetActive(true);
			FishIcons[i].overrideSprite = null;
			fish[i].LoadOverrideIcon(FishIcons[i]);
		}
		for (; i < FishNames.Length; i++) {
			FishNames[i].gameObject.SetActive(false);
			FishIcons[i].gameObject.SetActive(false);
		}

        if (owner.ActiveTournament != null) {
            ChallengeDisplayer.SetActiveTournament(owner.ActiveTournament);
        } else {
            var challenge = saveGame.Challenges.SelectActiveChallenge(location, false);
            ChallengeDisplayer.SetChallengeLocation(location, challenge, saveGame);
        }

		var locationStatus = saveGame.Lakes.GetLocationStatus(location);
		if (locationStatus != LakeData.LocationStatus.Locked) {
			GoButtonTitle.text = DownloadRequired ? "Download" : "Go Fish";
			GoFishButton.interactable = true;
        } else {
            GoButtonTitle.text = "Locked";
			GoFishButton.interactable = false;
		}
	}

	/// <summary>
	/// Goes to the associated location when the GoFishButton is tapped
	/// </summary>
	public void GoFish()
	{
		Owner.GoToLocation();
	}
}
