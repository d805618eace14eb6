/*
 * A row for a tiered achievement that shows one tier and lets a claimable tier be claimed. Unlike
 * ClaimDialogRow, claiming leaves the row visible and only hides the button.
 */
using System.Linq;
using UnityEngine;
using Rebar.Saving;

using UI = UnityEngine.UI;

public class TieredAchievementRow : GenericClaimDialogRow
{
    public UI.Text Title;
    public UI.Text Description;
    public UI.Text Reward;
    public UI.Button ClaimButton;

    private UnclaimedAwardData Award;

    public void Setup(SaveGame saveGame, TieredAchievement achievement)
    {
        Setup(saveGame);
        int claimable = achievement.ClaimableIndex;
        // The tier is the claimable one, else the one in progress, else the last: with 5 actions
        // and both indexes -1, tier 4 is shown.
        int index = claimable >= 0 ? claimable : achievement.InProgressIndex;
        if (index < 0)
        {
            index = achievement.Actions.Length - 1;
        }
        var action = achievement.Actions[index];
        var metadata = achievement.Achievements[index];
        // Missing tier metadata falls back to the action ID as title.
        Title.text = metadata != null ? metadata.Name : action.ID;
        Description.text = metadata != null ? metadata.Description : string.Empty;
        // An award is looked up only for a claimable tier: the first unclaimed Achievement award
        // whose ID matches the action. If none matches, Award is null and the button stays hidden.
        Award = claimable >= 0 ? saveGame.GameData.UnclaimedAwards.FirstOrDefault(e => e.AwardType == UnclaimedAwardData.UnclaimedAwardType.Achievement && e.ID == action.ID) : null;
        var contents = Award != null ? saveGame.UnclaimedAwards.GetAward(Award) : null;
        Reward.text = contents != null ? contents.GetList(" ") : string.Empty;
        ClaimButton.gameObject.SetActive(Award != null);
        gameObject.SetActive(true);
    }

    public void Claim()
    {
        if (Award == null)
        {
            return;
        }
        var contents = SaveGame.UnclaimedAwards.Claim(Award);
        Award = null;
        ClaimButton.gameObject.SetActive(false);
        Claimed(SaveGame);
        if (contents != null)
        {
            AwardSoundManager.PlaySoundForClaimingAward(contents);
        }
    }
}
