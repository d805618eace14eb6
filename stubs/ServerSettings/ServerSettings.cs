// Stand-in for the game servers' deployment settings: the app-config key that the client (SauronBehaviour.encryptionKey) and the server stand-in (stubs/Server) share, from ALDEDEX_SERVER_KEY.
using System;

namespace AldedexServer {

public static class SharedSettings {
	public const string DefaultEncryptionKey = "aldedex-standin";

	public static string EncryptionKey {
		get {
			string key = Environment.GetEnvironmentVariable("ALDEDEX_SERVER_KEY");
			return string.IsNullOrEmpty(key) ? DefaultEncryptionKey : key;
		}
	}
}

}
