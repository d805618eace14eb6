/// <summary>
/// Tutorial steps numbered from 1 in declaration order, up to StartCastPhase at 21, so zero, the
/// enum default, matches no named step.
/// </summary>
public enum TutorialStep
{
	RewardReadyToClaim = 1,
	ClaimDialogDisplayed,
	RewardClaimed,
	ClaimDialogDismissed,
	EndClaimTutorial,
	TournamentListDisplayed,
	TournamentPosterDisplayed,
	LuresDisplayed,
	LinesDisplayed,
	RodsDisplayed,
	FundsDisplayed,
	LoadoutDisplayed,
	OpenLureFilter,
	ChooseLureFilter,
	FinishLureTutorial,
	ReeledIn,
	LiveWellViewed,
	ShopDisplayed,
	ChallengeCompleted,
	GlobeMapDisplayed,
	StartCastPhase
}
