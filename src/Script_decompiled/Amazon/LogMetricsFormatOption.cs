/*
 * Two metric log formats: Standard is zero and JSON is one.
 */
namespace Amazon
{
	public enum LogMetricsFormatOption
	{
		Standard = 0,
		JSON = 1
	}
}
