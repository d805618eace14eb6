/*
 * When responses get logged: never, only on error, or always.
 */
namespace Amazon
{
	public enum ResponseLoggingOption
	{
		Never = 0,
		OnError = 1,
		Always = 2
	}
}
