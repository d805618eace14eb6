/*
 * Reads configuration files of one extension, extracting their data and signature position and
 * feeding bytes to a validator's hash.
 */
using System.Collections.Generic;

namespace Rebar.Config
{
	public interface IConfigurationFileReader
	{
		void AddDataToHash(byte[] data, IConfigurationFileValidator validator);

		byte[] GetData(byte[] input, IConfigurationFileValidator validator, out int signatureStart);

		Dictionary<string, object> ReadDictionary(byte[] data);

		string FileExtension { get; }
	}
}
