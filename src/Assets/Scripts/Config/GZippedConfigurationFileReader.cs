/*
 * Lets another configuration reader handle gzip-compressed files by decompressing the input first
 * and passing every other call straight through.
 */
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Config
{
	public class GZippedConfigurationFileReader : IConfigurationFileReader
	{
		private IConfigurationFileReader WrappedReader;

		public GZippedConfigurationFileReader(IConfigurationFileReader wrapped)
		{
			WrappedReader = wrapped;
		}

		public void AddDataToHash(byte[] data, IConfigurationFileValidator validator)
		{
			WrappedReader.AddDataToHash(data, validator);
		}

		public byte[] GetData(byte[] input, IConfigurationFileValidator validator, out int signatureStart)
		{
			// signatureStart is an offset into the decompressed bytes.
			return WrappedReader.GetData(GZipUtil.Decompress(input), validator, out signatureStart);
		}

		public Dictionary<string, object> ReadDictionary(byte[] data)
		{
			return WrappedReader.ReadDictionary(data);
		}

		public string FileExtension
		{
			// With the JSON reader wrapped, this gives "json.gz".
			get { return WrappedReader.FileExtension + ".gz"; }
		}
	}
}
