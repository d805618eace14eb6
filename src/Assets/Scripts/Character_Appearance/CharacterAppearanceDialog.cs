/*
 * Lets the player edit the current save game's skin color, character, avatar sharing and name.
 * Start loads the saved values into the controls and subscribes to two notifications that destroy
 * the dialog; OnDestroy removes those observers. The toggle handlers write to the save data as
 * soon as they fire. Renaming takes two steps: EditName confirms the cost and checks the balance
 * before unlocking the field, then Yes validates the name, charges for it and stores it.
 */
using Rebar;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

public class CharacterAppearanceDialog : StaticDialog {
	private SaveGame SaveGame;
	public Toggle[] SkinColors, Characters;
	public InputField PlayerName;
	public GameObject EditNameButton;
	public Toggle ShareAvatar;
	
	protected override void Start() {
		SaveGame = AldedexSaveManager.Instance.CurrentSaveGame;
		
		// Toggle the correct skin color and character
		SkinColors[(int) SaveGame.GameData.Player.SkinColor].isOn = true;
		// Saved character values start at one, so value 1 selects Characters[0].
		Characters[(int)SaveGame.GameData.Player.Character-1].isOn = true;
		
		// Populate the inputfield and reset to non-editable
		PlayerName.text = SaveGame.GameData.Player.PlayerName;
		PlayerName.interactable = false;
		
		// Point the share avatar toggle to the correct place and only show for players logged in
		ShareAvatar.isOn = SaveGame.GameData.TeamPlay.ShareAvatar;
		// The sharing row is hidden when the identity ID is null or empty.
		ShareAvatar.transform.parent.gameObject.SetActive( !string.IsNullOrEmpty(SaveGame.Identity.ID) );
		
		base.Start();
		
		// Detect a new save game and close the dialog if it comes in
		NotificationCenter.DefaultCenter.AddObserver( new NotificationCenter.NotificationHandler( DestroyMe ), "SaveManagerDataWillReload" );
		
		// Detect a conflict scene and close the dialog if it comes in
		NotificationCenter.DefaultCenter.AddObserver( new NotificationCenter.NotificationHandler( DestroyMe ), "SaveManagerConflictSceneWillDisplay" );
	}
	
	void OnDestroy() {
		NotificationCenter.DefaultCenter.RemoveObserver( this );
	}
	
	private void DestroyMe(Notification note) {
		Destroy( gameObject );
	}

	public void SetSkinColor( int index ) {
		SaveGame.GameData.Player.SkinColor = (PlayerData.PlayerSkinColor) index;
	}
	
	public void SetCharacter( int value ) {
		SaveGame.GameData.Player.Character = (PlayerData.PlayerCharacterType) value;
	}

	public void SetShareAvatar( bool share ) {
		SaveGame.GameData.TeamPlay.ShareAvatar = share;
	}
	
	/// <summary>
	/// Cost comes from configured formulas given the rename count, with -1 meaning "not set". If
	/// both are unset it is 160 Premium; if only the basic cost is set, for example to 50, it is 50
	/// Basic; otherwise the premium cost wins.
	/// </summary>
	private void GetEditNameCost( out int price, out CurrencyType currency ) {
		EvaluatorVariables variables = new EvaluatorVariables();
		SaveGame.AddToContext( variables );
		variables["renameCount"] = (int)SaveGame.GameData.Player.RenameCount;
		int basicCost = TackleBox.Instance.GetIntValue("Rename.BasicCost",variables,-1);
		int premiumCost = TackleBox.Instance.GetIntValue("Rename.PremiumCost",variables,-1);
		if( basicCost < 0 && premiumCost < 0 ) {
			price = 160;
			currency = CurrencyType.Premium;
		}
		else if( premiumCost < 0 ) {
			price = basicCost;
			currency = CurrencyType.Basic;
		}
		else {
			price = premiumCost;
			currency = CurrencyType.Premium;
		}
	}

	public void EditName(){	
		CurrencyType editNameCurrency;
		int price;
		
		GetEditNameCost( out price, out editNameCurrency );
		string priceString;
		
		// A price of zero or less leaves out the cost text.
		if( price > 0 ) {
			priceString = " for " + editNameCurrency.ToString( price ) + "?";
		}
		else {
			priceString = "?";
		}
			
		MessageQueue.GameMessages.QueueMessage( new DialogMessage( "Do you want to change your name" + priceString, "Confirm", "Yes", "No", null, null ), (result) => {
			if( result.Result == DialogResult.Yes ) {
				int currencyBalance = SaveGame.Currency.GetCurrency( editNameCurrency ).Balance;
				// For example, a balance of 100 against a price of 160 reports a 60 shortfall and
				// closes the dialog.
				if( price > 0 && currencyBalance < price ) {
					new PurchaseResultError( editNameCurrency, price - currencyBalance, "changeName" ).HandlePurchaseResult( SaveGame );
					DialogFinished = true;
					Dismiss();
				}
				else {
					// No currency is spent here; the charge happens in Yes.
					EditNameButton.gameObject.SetActive(false);
					PlayerName.interactable = true;
					PlayerName.Select();
				}
			}
		});
	}
	
	public void SetPlayerName( string newName ) {
		// A rejected name reverts to the stored one.
		if( !SwearFilter.CheckIfAllowed( newName ) ) {
			PlayerName.text = SaveGame.GameData.Player.PlayerName;
			MessageQueue.SystemMessages.QueueAlert( "Please try again", "Invalid Name" );
		}
	}
	
	public void ValidateName() {
		// Ensure the new name is valid
		if( string.IsNullOrEmpty( PlayerName.text ) || !SwearFilter.CheckIfAllowed( PlayerName.text ) ) {
			PlayerName.text = SaveGame.GameData.Player.PlayerName;
		}
	}

	public override void Yes() {
		DialogFinished = true;
		
		ValidateName();
		
		// The comparison ignores case, so changing only letter case is neither charged nor saved.
		if( PlayerName.text.ToLowerInvariant() != SaveGame.GameData.Player.PlayerName.ToLowerInvariant() ) {
			int price;
			CurrencyType currency;
			
			GetEditNameCost( out price, out currency );
			// If Spend fails, the name stays unchanged but the dialog still closes. Raising
			// RenameCount feeds into the next cost lookup.
			if( price == 0 || SaveGame.Currency.GetCurrency( currency ).Spend( price, "changeName" ) ) {
				SaveGame.GameData.Player.RenameCount = (SecureValue)((int)SaveGame.GameData.Player.RenameCount + 1);
				SaveGame.GameData.Player.PlayerName = PlayerName.text;
				Overlay.ActiveOverlay.HUD.PlayerName.text = PlayerName.text;
			}
		}
		
		// This runs whether or not the name changed, which also covers avatar-sharing changes.
		SaveGame.TeamPlay.UpdateProfileIfNecessary();
		
		base.Yes();
	}
	
	protected override void AnimateOutAndDestroy() {
		base.AnimateOutAndDestroy();
		
		Overlay.ActiveOverlay.HUD.DisplayPlayerCard();
	}
}
