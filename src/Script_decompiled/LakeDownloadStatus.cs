/// <summary>
/// Lake download states; NotStarted is the zero default.
/// </summary>
public enum LakeDownloadStatus
{
	NotStarted,
	Downloading,
	Canceled,
	Success,
	Failed,
	NotDownloading
}
