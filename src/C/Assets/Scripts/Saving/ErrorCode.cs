/*
 * Error codes for the saving code; None is another name for NoError, value zero.
 */
namespace Rebar.Saving
{
	public enum ErrorCode
	{
		NoError,
		None = NoError,
		NoData,
		IncomprehensibleData,
		BadChecksum,
		DeserializationError,
		ValidationError,
		IncompatibleData,
		ForbiddenData,
		InvalidUser,
	}
}
