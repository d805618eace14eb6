/// <summary>
/// Receives either the loaded native ad or a failure message string.
/// </summary>
public interface IInMobiNativeAdListener
{
	void OnNativeRequestSucceeded(IInMobiNativeAd ad);

	void OnNativeRequestFailed(string failure);
}
