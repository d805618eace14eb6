/*
 * A dialog row showing a lake challenge, a quest or an unclaimed award. Each Setup stores the save
 * game through the base, fills the texts and activates the row; only the award overload keeps an
 * Award and shows the claim button. Claim spends that award, then saves and notifies through
 * Claimed, plays the award sound and hides the row.
 */
using UnityEngine;
using Prime31;
using Rebar.Saving;

using UI = UnityEngine.UI;

public class ClaimDialogRow : GenericClaimDialogRow
{
    public UI.Text Title;
    public UI.Text Description;
    public UI.Text Reward;
    public UI.Button ClaimButton;

    protected UnclaimedAwardData Award;

    public GameObject Setup(SaveGame saveGame, LakeLocation location, ChallengeData challenge)
    {
        Setup(saveGame);
        // Clearing the award makes Claim return early, so a reused row set up for display cannot
        // claim an award from an earlier setup.
        Award = null;
        Title.text = location.Name + ": " + challenge.Title;
        Description.text = challenge.GetRemainingText(saveGame);
        Reward.text = challenge.Challenge.Awards.GetList(" ");
        ClaimButton.gameObject.SetActive(false);
        gameObject.SetActive(true);
        return gameObject;
    }

    public GameObject Setup(SaveGame saveGame, GPGQuest quest)
    {
        Setup(saveGame);
        Award = null;
        Title.text = quest.name;
        Description.text = quest.questDescription;
        Reward.text = string.Empty;
        ClaimButton.gameObject.SetActive(false);
        gameObject.SetActive(true);
        return gameObject;
    }

    public virtual GameObject Setup(SaveGame saveGame, UnclaimedAwardData award)
    {
        Setup(saveGame);
        Award = award;
        var challenge = award.GetChallenge();
        // An award without a challenge gets empty title and description.
        Title.text = challenge != null ? challenge.Name : string.Empty;
        Description.text = challenge != null ? challenge.Description : string.Empty;
        var contents = saveGame.UnclaimedAwards.GetAward(award);
        Reward.text = contents != null ? contents.GetList(" ") : string.Empty;
        ClaimButton.gameObject.SetActive(true);
        gameObject.SetActive(true);
        return gameObject;
    }

    public void Claim()
    {
        if (Award == null)
        {
            return;
        }
        // The award is claimed while the field still holds it, then cleared, so a second click
        // returns early.
        var contents = ClaimAward();
        Award = null;
        ClaimButton.gameObject.SetActive(false);
        // Saving and notifying come after the claim, so the saved data includes it.
        Claimed(SaveGame);
        if (contents != null)
        {
            AwardSoundManager.PlaySoundForClaimingAward(contents);
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The tournament row overrides this to pass its tournament along.
    /// </summary>
    protected virtual AwardData ClaimAward()
    {
        return SaveGame.UnclaimedAwards.Claim(Award);
    }
}
