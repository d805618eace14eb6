/*
 * Checks a configuration file's signature, taking data in chunks until the final one.
 */
namespace Rebar.Config
{
	public interface IConfigurationFileValidator
	{
		bool Validate(IConfigurationFileReader reader, byte[] data, int signatureStart);

		void AddData(byte[] data, int start, int length, bool final);

		int SignatureLength { get; }
	}
}
