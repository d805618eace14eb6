// Stands in for the game's servers: the content server's bundle tokens (POST /content) and the bundles they point at.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;

namespace AldedexServer {

// Bundles are files under <folder>/<bucket>/<content name>; the content name may hold slashes (lakes/v5/<lake>).
public sealed class ContentService {
	private readonly string folder;

	public ContentService(string folder) {
		this.folder = folder;
	}

	// Form fields bucketName, contentName (screenWidth, screenHeight, platform) -> {contentURL, contentVersion, contentCRC, contentSize} or {error}.
	public string Token(IDictionary<string, string> form, out string summary) {
		string bucket = form.TryGetValue("bucketName", out string b) ? b : null;
		string content = form.TryGetValue("contentName", out string c) ? c : null;
		if (string.IsNullOrEmpty(bucket) || string.IsNullOrEmpty(content)) {
			summary = "no bucket or content name";
			return SauronService.ErrorJson("bucketName and contentName are required");
		}
		string file = Find(bucket, content);
		if (file == null) {
			summary = "no content " + bucket + " " + content;
			return SauronService.ErrorJson("No content " + content + " in bucket " + bucket);
		}
		byte[] bytes = File.ReadAllBytes(file);
		uint crc = Crc32.Compute(bytes);
		summary = "token for " + bucket + " " + content;
		return new JsonObject {
			["contentURL"] = "https://content.example/bundles/" + Escape(bucket) + "/" + Escape(content),
			["contentVersion"] = (long)((crc & 0x7FFFFFFF) | 1),
			["contentCRC"] = (long)crc,
			["contentSize"] = (long)bytes.Length,
		}.ToJsonString();
	}

	// GET /bundles/<bucket>/<content name>
	public byte[] Bundle(string path) {
		int slash = path.IndexOf('/');
		if (slash <= 0) {
			return null;
		}
		string file = Find(path.Substring(0, slash), path.Substring(slash + 1));
		return file == null ? null : File.ReadAllBytes(file);
	}

	private string Find(string bucket, string content) {
		if (!IsSafe(bucket) || !IsSafe(content)) {
			return null;
		}
		string file = Path.Combine(folder, bucket, content);
		return File.Exists(file) ? file : null;
	}

	private static bool IsSafe(string name) {
		foreach (string part in name.Split('/')) {
			if (part.Length == 0 || part == "." || part == ".." || part.Contains('\\')) {
				return false;
			}
		}
		return true;
	}

	private static string Escape(string name) {
		List<string> parts = new List<string>();
		foreach (string part in name.Split('/')) {
			parts.Add(Uri.EscapeDataString(part));
		}
		return string.Join("/", parts);
	}
}

}
