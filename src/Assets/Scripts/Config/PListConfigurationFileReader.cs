/*
 * Reads property-list configuration files whose signature sits inside the file. The second half of
 * the last 8 bytes is a big-endian offset where the signature ends. The signature fills the
 * SignatureLength bytes before that offset and is left out of the hash.
 */
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Config
{
	public class PListConfigurationFileReader : IConfigurationFileReader
	{
		private static int GetSignatureEnd(byte[] data)
		{
			int startOffset = data.Length - 8;
			int startOfSignature = data[startOffset+4] << 24 | data[startOffset+5] << 16 | data[startOffset+6] << 8 | data[startOffset+7];
			return startOfSignature;
		}

		public byte[] GetData(byte[] input, IConfigurationFileValidator validator, out int signatureStart)
		{
			signatureStart = GetSignatureEnd(input) - validator.SignatureLength;
			return input;
		}

		public void AddDataToHash(byte[] data, IConfigurationFileValidator validator)
		{
			int dataSize = GetSignatureEnd(data);
			// With offset 700 and a 256-byte signature, bytes 0–443 and 700 to the end are hashed.
			int dataBegin = dataSize - validator.SignatureLength;
			validator.AddData(data, 0, dataBegin, false);
			validator.AddData(data, dataSize, data.Length - dataSize, true);
		}

		public Dictionary<string, object> ReadDictionary(byte[] data)
		{
			var pl = new PropertyList(data, 0, data.Length);
			return pl.RootObject as Dictionary<string, object>;
		}

		public string FileExtension
		{
			get { return "plist"; }
		}
	}
}
