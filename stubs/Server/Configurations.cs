// Stands in for the game's servers: the configuration files (the tacklebox and its revisions) that the game downloads, signed as its loader checks them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;

namespace AldedexServer {

public sealed class Configurations {
	public const int SignatureLength = 256;

	private readonly Dictionary<string, SortedDictionary<int, byte[]>> files = new Dictionary<string, SortedDictionary<int, byte[]>>();
	private readonly RSA signingKey;

	public Configurations(string dataFolder, string builtInFolder) {
		signingKey = LoadSigningKey(dataFolder);
		if (builtInFolder != null && Directory.Exists(builtInFolder)) {
			foreach (string file in Directory.GetFiles(builtInFolder)) {
				string name = Path.GetFileName(file).ToLowerInvariant();
				if (name.StartsWith("tacklebox") && !name.EndsWith(".meta")) {
					AddBuiltIn("tacklebox", File.ReadAllBytes(file));
				}
			}
		}
		string uploaded = Path.Combine(dataFolder, "configuration");
		if (Directory.Exists(uploaded)) {
			foreach (string file in Directory.GetFiles(uploaded, "* *.json")) {
				string[] parts = Path.GetFileNameWithoutExtension(file).Split(' ');
				if (parts.Length == 2 && int.TryParse(parts[1], out int revision)) {
					Add(parts[0], revision, File.ReadAllBytes(file));
				}
			}
		}
	}

	public int LatestRevision(string tag) {
		SortedDictionary<int, byte[]> revisions;
		if (!files.TryGetValue(tag, out revisions) || revisions.Count == 0) {
			return 0;
		}
		int latest = 0;
		foreach (int revision in revisions.Keys) {
			latest = revision;
		}
		return latest;
	}

	public static string FileName(string tag, int revision) {
		return tag + " " + revision + ".json.gz";
	}

	// "tacklebox 12.json.gz" -> the gzipped JSON with its signature after it, or null.
	public byte[] Download(string fileName) {
		const string suffix = ".json.gz";
		if (!fileName.EndsWith(suffix)) {
			return null;
		}
		string[] parts = fileName.Substring(0, fileName.Length - suffix.Length).Split(' ');
		SortedDictionary<int, byte[]> revisions;
		byte[] json;
		if (parts.Length != 2 || !int.TryParse(parts[1], out int revision) || !files.TryGetValue(parts[0], out revisions) || !revisions.TryGetValue(revision, out json)) {
			return null;
		}
		byte[] signature = signingKey.SignData(json, HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1);
		byte[] signed = new byte[json.Length + signature.Length];
		Array.Copy(json, signed, json.Length);
		Array.Copy(signature, 0, signed, json.Length, signature.Length);
		return Gzip.Compress(signed);
	}

	private void AddBuiltIn(string tag, byte[] bytes) {
		if (Gzip.IsGzip(bytes)) {
			bytes = Gzip.Decompress(bytes);
		}
		int? revision = ReadRevision(bytes, bytes.Length);
		if (revision == null && bytes.Length > SignatureLength) {
			Array.Resize(ref bytes, bytes.Length - SignatureLength);
			revision = ReadRevision(bytes, bytes.Length);
		}
		if (revision != null) {
			Add(tag, revision.Value, bytes);
		}
	}

	private void Add(string tag, int revision, byte[] json) {
		if (!files.ContainsKey(tag)) {
			files[tag] = new SortedDictionary<int, byte[]>();
		}
		files[tag][revision] = json;
	}

	private static int? ReadRevision(byte[] json, int length) {
		try {
			using (JsonDocument document = JsonDocument.Parse(new ReadOnlyMemory<byte>(json, 0, length))) {
				JsonElement revision;
				if (document.RootElement.ValueKind == JsonValueKind.Object && document.RootElement.TryGetProperty("revision", out revision) && revision.TryGetInt32(out int value)) {
					return value;
				}
				return 0;
			}
		} catch (JsonException) {
			return null;
		}
	}

	private static RSA LoadSigningKey(string dataFolder) {
		string file = Path.Combine(dataFolder, "config-signing-key.pem");
		RSA rsa = RSA.Create();
		if (File.Exists(file)) {
			rsa.ImportFromPem(File.ReadAllText(file));
		} else {
			rsa.KeySize = 2048;
			File.WriteAllText(file, rsa.ExportRSAPrivateKeyPem());
		}
		return rsa;
	}
}

}
