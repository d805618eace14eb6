/*
 * Reads UTF-8 JSON configuration files whose final SignatureLength bytes hold the signature, and
 * hashes everything before those bytes.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Config
{
	public class JSONConfigurationFileReader : IConfigurationFileReader
	{
		public byte[] GetData(byte[] input, IConfigurationFileValidator validator, out int signatureStart)
		{
			// With a 1000-byte file and a 256-byte signature, the signature starts at 744 and
			// bytes 0–743 are hashed.
			signatureStart = input.Length - validator.SignatureLength;
			return input;
		}

		public void AddDataToHash(byte[] data, IConfigurationFileValidator validator)
		{
			int dataSize = data.Length - validator.SignatureLength;
			validator.AddData(data, 0, dataSize, true);
		}

		public Dictionary<string, object> ReadDictionary(byte[] data)
		{
			var jsonString = Encoding.UTF8.GetString(data);
			var obj = JSONObject.Parse(jsonString);
			if (obj == null)
			{
				return null;
			}

			return obj.ToDictionary();
		}

		public string FileExtension
		{
			get { return "json"; }
		}
	}
}
