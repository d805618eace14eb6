/*
 * Fills a player profile card with level ring and border color, title, name and face, tournament
 * stats, sponsor logos and top catches. The face starts as a generic sprite for the character and
 * skin. A Facebook or game-services avatar may replace it later, and HasLoadedAvatar keeps the
 * generic from overwriting a loaded one. Sponsor and catch rows reuse existing children, cloning
 * the first when more are needed and hiding the rest. Editing is offered only for the local player
 * when editable is set.
 */
using UnityEngine;
using System.Linq;
using Rebar.Sauron.TeamPlay;

public class PlayerCardDialog : Dialog
{
	[System.Serializable]
	public class CharacterSpriteEntry
	{
		public PlayerData.PlayerCharacterType Character;
		public PlayerData.PlayerSkinColor SkinColor;
		public Sprite Sprite;
	}
	
	public int MaxFishCount = 5;
	public UnityEngine.UI.Text Name;
	public LevelCircle Level;
	public UnityEngine.UI.Text TournamentsEntered;
	public UnityEngine.UI.Text TournamentsPlaced;
	public UnityEngine.UI.Text TournamentsWon;
	public UnityEngine.UI.Text TournamentPoints;
	public UnityEngine.UI.Image PlayerFace;

	public Transform SponsorLogos;
	public Transform TopCatches;
	public UnityEngine.UI.Image Border;
	public Color[] BorderLevelColors;
	public CharacterSpriteEntry[] GenericCharacterSprites;
	public GameObject EditButton;
	
	private bool IsLocalPlayer;
	private bool HasLoadedAvatar = false;

	public void Initialize(Rebar.Sauron.TeamPlay.Player player, bool editable = false)
	{
		int level = AldedexPlayer.GetLevel(player);
		float levelProgress = RaputationCalculator.CurrentLevelProgressForExperience(AldedexPlayer.GetExperience(player));
		
		// Colors cycle every five levels: level 7 gives (7-1)%5 = 1, and level 0 clamps to index
		// 0, so at least five colors are needed.
		Border.color = BorderLevelColors[Mathf.Max(0, level - 1) % 5];
		
		Level.LevelDisplay.text = level.ToString();
		Level.SetFill(levelProgress);
		
		Title.text = AldedexPlayer.GetTitle(player);
		
		SetCharacterInfo(AldedexPlayer.GetCharacter(player), AldedexPlayer.GetSkin(player), player.Name);
		
		IsLocalPlayer = player is LocalPlayer;
        EditButton.gameObject.SetActive(IsLocalPlayer && editable);

		if (IsLocalPlayer)
        {
            // The local player gets a Facebook avatar first, else a game-services avatar if logged
            // in.
            if (Rebar.Saving.IdentityProviderFacebook.Instance.Authenticated)
            {
                AldedexPlayer.FetchFacebookAvatar(player, PlayerFace);
            }
            else if (Rebar.GameServices.IsLoggedIn())
            {
                Rebar.GameServices.LoadPlayerAvatar(SetPlayerFace);
            }
        }
        else if (player.DisplaySocialImage && player.SocialNetworkIDCount > 0)
        {
			// Other players' images show only when they allow it and have network IDs, with
			// Facebook checked before Google+.
			if (player.HasSocialNetwork(SocialNetwork.Facebook))
			{
				AldedexPlayer.FetchFacebookAvatar(player, PlayerFace);
			}
			else if (player.HasSocialNetwork(SocialNetwork.GooglePlus))
			{
				Rebar.GameServices.LoadAvatar(player.GetSocialNetworkID(SocialNetwork.GooglePlus), SetPlayerFace);
			}
        }
        
		//Tournament stats
		int entered = AldedexPlayer.GetTournamentsEntered(player);
		TournamentsEntered.text = entered.ToString();
		float percentPlaced;
		// Zero tournaments entered skips the division and shows "0".
		if (entered != 0)
		{
			percentPlaced = (float)AldedexPlayer.GetTournamentsPlaced(player) / entered;
		}
		else
		{
			percentPlaced = 0;
		}
		if (percentPlaced <= 0)
		{
			TournamentsPlaced.text = "0";
		}
		else if (percentPlaced > 0 && percentPlaced < 0.01)
		{
			// A nonzero share under 1%, such as 1 placed of 200 = 0.005, would round to zero under
			// P0, so it reads "< 1%".
			TournamentsPlaced.text = "< 1%";
		}
		else
		{
			// P0 shows a whole percentage: 3 placed of 8 gives 0.375, shown as about 38%.
			TournamentsPlaced.text = percentPlaced.ToString("P0");
		}
		TournamentsWon.text = AldedexPlayer.GetTournamentsWon(player).ToString();
		
		TournamentPoints.text = string.Concat(new object[]{"<color=white>`</color>", AldedexPlayer.GetTournamentPoints(player)});

		///Sponsors' logos.
		UnityEngine.UI.Image[] existingLogos = SponsorLogos.GetComponentsInChildren<UnityEngine.UI.Image>(true);
		// Every owned sponsorship is listed in SortOrder; the effect component greys out those the
		// player doesn't endorse.
		var orderedSponsors = TackleBox.Instance.Inventory.GetItems<Sponsorship>().OrderBy((e) => {return e.SortOrder;}).ToArray();
		Sponsorship[] endorsedSponsors = AldedexPlayer.GetSponsors(player).ToArray();
		int index = 0;
		foreach (var s in orderedSponsors)
		{
			UnityEngine.UI.Image img;
			if (index >= existingLogos.Length)
			{
				// Cloning needs at least one existing logo to act as the template.
				img = Instantiate(existingLogos[0]) as UnityEngine.UI.Image;
				img.transform.SetParent(SponsorLogos, false);
			}
			else
			{
				img = existingLogos[index];
			}
			img.gameObject.SetActive(false);
			s.LoadIcon(img, true);
			
			bool endorsed = System.Array.IndexOf(endorsedSponsors, s) >= 0;
			img.GetComponent<SaturationBrightnessContrast>().enabled = !endorsed;

			index++;
		}
		// Hides pooled logos left over beyond the sponsor count.
		for (;index < existingLogos.Length; index++)
		{
			existingLogos[index].gameObject.SetActive(false);
		}

		///Most valuable fish...
		index = 0;
		// Each catch is paired with its reference fish's weight for that catch and sorted heaviest
		// first; the loop stops after MaxFishCount rows.
		foreach (var fe in AldedexPlayer.GetFish(player).Select((e) => {return new {Fish = e.ReferenceFish, Name = e.ReferenceFish.Name, Weight = e.ReferenceFish.Weight[e]};}).OrderByDescending((e) => {return e.Weight;}))
		{
			Transform e;
			if (index >= TopCatches.childCount)
			{
				e = Instantiate(TopCatches.GetChild(0)) as Transform;
				e.SetParent(TopCatches, false);
			}
			else
			{
				e = TopCatches.GetChild(index);
			}
			fe.Fish.LoadOverrideIcon(e.GetComponentInChildren<UnityEngine.UI.Image>());
			
			UnityEngine.UI.Text[] texts = e.GetComponentsInChildren<UnityEngine.UI.Text>();
			// A row's first Text holds the name and its second the weight.
			texts[0].text = fe.Name;
			texts[1].text = Units.GetWeightString(fe.Weight, 2u, 2u, true);
			
			index++;
			
			if (index >= MaxFishCount)
			{
				break;
			}
		}
		// With no fish, the first row reads "None" and index becomes 1, so only that row stays
		// visible.
		if (index == 0)
		{
			var texts = TopCatches.GetChild(0).GetComponentsInChildren<UnityEngine.UI.Text>();
			texts[0].text = "None";
			texts[1].text = string.Empty;
			index = 1;
		}
		//Disable remaining fish entries.
		for (;index < TopCatches.childCount; index++)
		{
			TopCatches.GetChild(index).gameObject.SetActive(false);
		}
	}
	//Character sprite helpers
    private void SetCharacterInfo(PlayerData.PlayerCharacterType character, PlayerData.PlayerSkinColor skin, string name)
    {
        this.Name.text = name;
        if (!HasLoadedAvatar)
        {
        	//Don't override the player face with a generic if the player's avatar has already been loaded.
	        var entry = GenericCharacterSprites.FirstOrDefault(e => e.Character == character && e.SkinColor == skin);
	        if(entry != null)
	        {
	            PlayerFace.sprite = entry.Sprite;
	        }
       }
    }

    private void SetPlayerFace(Texture2D tex)
    {
    	// A null texture keeps the current face.
    	if (tex != null)
    	{
    		Sprite newAvatar = Sprite.Create(
    			tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
    		PlayerFace.sprite = newAvatar;
    		HasLoadedAvatar = true;
    	}
    }
    
    public void DisplayNextLevelInfo()
    {
    	if (IsLocalPlayer)
    	{
    		LevelUpDialog.DisplayNextLevelInfo(AldedexSaveManager.Instance.CurrentSaveGame);
    	}
    }

	public void EditPlayer()
    {
        // The new dialog is parented to the overlay rather than to this card, which is dismissed
        // at once without waiting for the prefab load.
        var loadPrefabCallback = new Rebar.Util.PrefabLoader.LoadCallback<GameObject>(loadedPrefab =>
        {
            var inst = Instantiate<GameObject>(loadedPrefab);
            var dialog = inst.GetComponent<CharacterAppearanceDialog>();
            dialog.transform.SetParent(Overlay.ActiveOverlay.transform, false);
        });
        
        Rebar.Util.PrefabLoader.Load("CharacterAppearanceDialog", loadPrefabCallback, false);
        
        Dismiss();
    }
}
