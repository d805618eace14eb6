/*
 * Defines the error codes an identity provider reports and turns each into a message shown to the
 * user. The values 1 to 7 match the range IdentityProvider.GetErrorFromErrorCode casts from native
 * integer codes, so they must stay contiguous and in this order.
 */
namespace Rebar.Identity
{
	public enum IdentityProviderError
	{
		ConfigurationError = 1,
		UserCanceled = 2,
		NetworkError = 3,
		UsageError = 4,
		InternalError = 5,
		AuthenticationError = 6,
		InvalidStateError = 7,
	}
	
	public static class IdentityProviderErrorMethods
	{
		public static string GetErrorMessage(this IdentityProviderError error)
		{
			switch (error)
			{
				case IdentityProviderError.ConfigurationError:
					return "The application is configured incorrectly. Please contact technical support at support@gamestudio.example and describe the circumstances that lead to this error.";
				case IdentityProviderError.UserCanceled:
					return "The operation was canceled by the user.";
				case IdentityProviderError.NetworkError:
					return "A network operation failed. Please check your internet connection and try again later.";
				case IdentityProviderError.UsageError:
					return "The operation failed due to a program error. Please contact technical support at support@gamestudio.example and describe the circumstances that lead to this error.";
				case IdentityProviderError.InternalError:
					return "An internal error occurred. Please try again. If you continue to experience problems, restart the application and/or your device and try again.";
				case IdentityProviderError.AuthenticationError:
					return "An authentication error occurred. Please try signing in again.";
				case IdentityProviderError.InvalidStateError:
					return "A method was called in an invalid state. Please contact technical support at support@gamestudio.example and describe the circumstances that lead to this error.";
				default:
					// Reached for a value outside the defined members, such as one cast from an
					// integer; the value's name or number is embedded in the message.
					return "An unknown error (" + error + ") has occurred.";
			}
		}
	}
}
