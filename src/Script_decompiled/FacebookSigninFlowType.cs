/// <summary>
/// Variants of the sign-in flow, from before the tutorial to full.
/// </summary>
public enum FacebookSigninFlowType
{
	BeforeTutorial,
	OnStart,
	Abbreviated,
	NoCancelConfirmation,
	Full
}
