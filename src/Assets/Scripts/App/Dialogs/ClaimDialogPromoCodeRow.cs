/*
 * Fills a claim-dialog row for one transaction, in either money-tree payout mode or promo-code
 * item mode, and claims it when the player confirms. Setup stores the transaction and mode, then
 * sets the row's text, icon or currency amount. Claim reads the same stored transaction and mode,
 * so Setup has to run first. Claim stops early when a currency the transaction awards is already
 * maxed out; otherwise it updates the save and plays the award sound.
 */
using UnityEngine;
using Rebar.Util;
using Rebar.Config;
using Rebar.Saving;
using Rebar;
using UI = UnityEngine.UI;

public class ClaimDialogPromoCodeRow : GenericClaimDialogRow {

    private TransactionData Tx;
    private bool ForWithdrawal;
    public UI.Text Title;
	public UI.Text Contents;
    public UI.Text ClaimTitle;
    public UI.Image InventoryIcon;
    public UI.Text TrustFundAmount;
	
	public GameObject Setup(SaveGame saveGame, TransactionData transaction, bool forWithdrawal)
	{
        this.Tx = transaction;
        this.ForWithdrawal = forWithdrawal;

        Setup(saveGame);

        Title.text = forWithdrawal ? "Money Tree Payout" : "Promo Code Item";
        ClaimTitle.text = forWithdrawal ? "Collect" : "Claim";
	    var contents = Tx.Contents;

	    Contents.text = contents.GetList(" ");

        // Both are hidden first so that at most one of them ends up visible: the icon or the
        // currency amount.
        InventoryIcon.gameObject.SetActive(false);
        TrustFundAmount.gameObject.SetActive(false);
        var isAny = false;
        // Only the first item found in the TackleBox inventory sets the icon; item IDs it can't
        // resolve are skipped.
        foreach (var item in contents.GetInventory())
        {
            var invItem = TackleBox.Instance.Inventory.Get(item.ItemID);
            if (invItem != null)
            {
                isAny = true;
                invItem.LoadIcon(InventoryIcon, true);
                break;
            }
        }
        if (!isAny)
        {
            if (forWithdrawal)
            {
                // Enum order decides which currency is shown. It is the first type with a positive
                // amount withdrawable at GameTime.Now, and other currencies are not displayed.
                foreach(var type in (CurrencyType[])System.Enum.GetValues(typeof(CurrencyType)))
                {
                    var amt = transaction.GetWithdrawableCurrency(GameTime.Now, type);
                    if (amt > 0)
                    {
                        TrustFundAmount.gameObject.SetActive(true);
                        TrustFundAmount.text = type.ToString(amt, true);
                        break;
                    }
                }
            }
        }

	    gameObject.SetActive(true);
		return gameObject;
	}

    private int BasicCurrencyAward
    {
        get
        {
            // In withdrawal mode this counts only what can be withdrawn now; in claim mode it
            // counts the transaction's full Basic amount.
            return ForWithdrawal ? Tx.GetWithdrawableCurrency(GameTime.Now, CurrencyType.Basic) : Tx.GetCurrency(CurrencyType.Basic);
        }
    }

    private int PremiumCurrencyAward
    {
        get
        {
            return ForWithdrawal ? Tx.GetWithdrawableCurrency(GameTime.Now, CurrencyType.Premium) : Tx.GetCurrency(CurrencyType.Premium);
        }
    }

    public void Claim()
    {
        var adjective = ForWithdrawal ? "to collect from your money tree" : "for this";
        // Basic is checked before Premium, so if both are maxed only the Basic dialog appears and
        // nothing is claimed.
        if (BasicCurrencyAward > 0 && this.SaveGame.Currency.Basic.MaxedOut)
        {
            StandardDialog.ShowCurrencyMaxedOut(CurrencyType.Basic, adjective);
        }
        else if (PremiumCurrencyAward > 0 && this.SaveGame.Currency.Premium.MaxedOut)
        {
            StandardDialog.ShowCurrencyMaxedOut(CurrencyType.Premium, adjective);
        }
        else
        {
            if (ForWithdrawal)
                this.SaveGame.Transactions.WithdrawForTransaction(Tx, GameTime.Now);
            else
                this.SaveGame.Transactions.ClaimTransaction(Tx);

            // Runs only after the save has been updated, so the base handler sees the claimed
            // state.
            Claimed(this.SaveGame);

            AwardSoundManager.PlaySoundForClaimingAward(Tx.Contents);
            GetComponent<Animator>().SetTrigger("Disappear");
        }

    }

}
