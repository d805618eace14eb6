/// <summary>
/// Conditions under which a lake download may run.
/// </summary>
public enum LakeDownloadAllowance
{
	Never,
	WifiOnly,
	Always
}
