using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security;
using System.Text;
using AldedexServer;
using ICSharpCode.SharpZipLib.GZip;
using Rebar.Sauron;
using Rebar.Util;

// A test's own app config, in the form the Sauron server sends it (an XML property list, gzipped to whole AES blocks,
// encrypted with the shared key), handed to Sauron as a session response carrying it.
public static class AppConfigFile
{
	public static void Post(Dictionary<string, object> config)
	{
		var info = new Dictionary<string, object> { { Sauron.AppConfigKey, new AppConfig(1, Encode(config)) } };
		NotificationCenter.DefaultCenter.PostNotification(new Notification(Sauron.SessionControlResponseNotification, null, info));
	}

	public static byte[] Encode(Dictionary<string, object> config)
	{
		StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\">");
		Write(xml, config);
		xml.Append("</plist>");
		return EncryptionUtil.EncryptData(GzipToBlocks(Encoding.UTF8.GetBytes(xml.ToString()), 16), SharedSettings.EncryptionKey, PaddingMode.None);
	}

	static void Write(StringBuilder xml, object value)
	{
		if (value is IDictionary<string, object> dict) {
			xml.Append("<dict>");
			foreach (var pair in dict) {
				xml.Append("<key>").Append(SecurityElement.Escape(pair.Key)).Append("</key>");
				Write(xml, pair.Value);
			}
			xml.Append("</dict>");
		} else if (value is bool b) {
			xml.Append(b ? "<true/>" : "<false/>");
		} else if (value is int || value is long) {
			xml.Append("<integer>").Append(Convert.ToInt64(value)).Append("</integer>");
		} else if (value is float || value is double) {
			xml.Append("<real>").Append(Convert.ToDouble(value).ToString(CultureInfo.InvariantCulture)).Append("</real>");
		} else if (value is IEnumerable list && !(value is string)) {
			xml.Append("<array>");
			foreach (object item in list) {
				Write(xml, item);
			}
			xml.Append("</array>");
		} else {
			xml.Append("<string>").Append(SecurityElement.Escape(value.ToString())).Append("</string>");
		}
	}

	// One gzip member filled out to a whole number of blocks with an FEXTRA field, so that the unpadded cipher takes it whole.
	static byte[] GzipToBlocks(byte[] data, int blockSize)
	{
		MemoryStream output = new MemoryStream();
		using (GZipOutputStream zip = new GZipOutputStream(output)) {
			zip.Write(data, 0, data.Length);
		}
		byte[] plain = output.ToArray();
		const int headerLength = 10;
		int extraLength = 4 + (blockSize - (plain.Length + 2 + 4) % blockSize) % blockSize;
		byte[] padded = new byte[plain.Length + 2 + extraLength];
		Array.Copy(plain, padded, headerLength);
		padded[3] |= 0x04;
		padded[headerLength] = (byte)extraLength;
		padded[headerLength + 1] = (byte)(extraLength >> 8);
		padded[headerLength + 2] = (byte)'A';
		padded[headerLength + 3] = (byte)'X';
		padded[headerLength + 4] = (byte)(extraLength - 4);
		padded[headerLength + 5] = (byte)((extraLength - 4) >> 8);
		Array.Copy(plain, headerLength, padded, headerLength + 2 + extraLength, plain.Length - headerLength);
		return padded;
	}
}
