/// <summary>
/// Why a fishing attempt ended; None, value zero, means no reason.
/// </summary>
public enum GameFishingEndReason
{
	None,
	ResetAfterCast,
	ResetDuringJig,
	ReeledIn,
	LineCut,
	LineSnapped,
	FishCaught
}
