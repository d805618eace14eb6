using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using AldedexServer;
using Rebar.Sauron;
using Rebar.Util;

// A test's own app config, encoded as the server stand-in sends it (binary plist, gzipped to whole AES blocks,
// encrypted with the shared key), handed to Sauron as a session response carrying it.
public static class AppConfigFile
{
	public static void Post(Dictionary<string, object> config)
	{
		byte[] encrypted = EncryptionUtil.EncryptData(Gzip.CompressToBlockMultiple(BinaryPlist.Write(Plist(config)), 16), SharedSettings.EncryptionKey, PaddingMode.None);
		var info = new Dictionary<string, object> { { Sauron.AppConfigKey, new AppConfig(1, encrypted) } };
		NotificationCenter.DefaultCenter.PostNotification(new Notification(Sauron.SessionControlResponseNotification, null, info));
	}

	// The server's plist form: dictionaries as lists of pairs, integers as long.
	static object Plist(object value)
	{
		if (value is IDictionary<string, object> dict) {
			return dict.Select(pair => new KeyValuePair<string, object>(pair.Key, Plist(pair.Value))).ToList();
		}
		if (value is int number) {
			return (long)number;
		}
		return value;
	}
}
