/// <summary>
/// Deferred purchase outcomes: success, failure or cancellation, with Success as zero.
/// </summary>
public enum PurchaseResultDeferredState
{
	Success,
	Failure,
	Cancel
}
