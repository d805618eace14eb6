/*
 * Callback that receives one result object for a response type.
 */
namespace Amazon.CognitoIdentity
{
	public delegate void AmazonCognitoIdentityCallback<TResponse>(AmazonCognitoIdentityResult<TResponse> result);
}
