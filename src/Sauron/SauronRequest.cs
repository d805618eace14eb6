/*
 * Performs one HTTP request as a Unity coroutine, or answers it from a TestServer when one is
 * given. MakeRequest adds the stored cookies to the headers and waits for the WWW download or the
 * timeout. Finish then records the result, keeps any Set-Cookie values and optionally gunzips the
 * body. The cookie dictionary is static and shared by all requests under cookieLock. LoadCookies
 * replaces it from the file that KeepCookies rewrites after each change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Sauron.Util {

public class SauronRequest : IDisposable {
	private const string CookiesFileName = "SauronCookies.txt";

	private static readonly object cookieLock = new object();
	/// <summary>
	/// Maps cookie name to value for every request. LoadCookies replaces the whole dictionary.
	/// </summary>
	private static Dictionary<string, string> cookies = new Dictionary<string, string>();

	private TestServer testServer;
	private string url;
	private byte[] postData;
	private Dictionary<string, string> headers;
	private WWW www;

	public SauronRequest(TestServer testServer, string url, byte[] postData) : this(testServer, url, postData, null) {
	}

	public SauronRequest(TestServer testServer, string url, byte[] postData, Dictionary<string, string> headers) {
		this.testServer = testServer;
		this.url = url;
		this.postData = postData;
		this.headers = headers;
	}

	public bool Done { get; private set; }
	public string Error { get; private set; }
	public byte[] Bytes { get; private set; }

	public string Text {
		get { return Bytes == null ? null : Encoding.UTF8.GetString(Bytes); }
	}

	public IEnumerator MakeRequest(bool gzippedResponse, float timeoutSeconds) {
		Dictionary<string, string> requestHeaders = RequestHeaders();
		if (testServer != null) {
			// With a test server no network request is made, and the coroutine ends on its first
			// step.
			TestResponse response = testServer.PrepareResponse(url, postData, requestHeaders);
			Finish(response.Bytes, response.Error, response.ResponseHeaders, gzippedResponse);
			yield break;
		}

		www = new WWW(url, postData, requestHeaders);
		Stopwatch elapsed = Stopwatch.StartNew();
		// Polls once per step, and the timeout is measured in real time from the moment the
		// request was created.
		while (!www.isDone && elapsed.Elapsed.TotalSeconds < timeoutSeconds) {
			yield return null;
		}
		// On timeout, or on a transport error without a STATUS header, Done stays false and Bytes
		// stays null. An HTTP error reply with a status still goes through Finish, so its body and
		// cookies are kept.
		if (!www.isDone) {
			Error = "Timed out after " + timeoutSeconds + " seconds";
		} else if (!string.IsNullOrEmpty(www.error) && !www.responseHeaders.ContainsKey("STATUS")) {
			Error = www.error;
		} else {
			Finish(www.bytes, www.error, www.responseHeaders, gzippedResponse);
		}
	}

	private void Finish(byte[] bytes, string error, Dictionary<string, string> responseHeaders, bool gzippedResponse) {
		Done = true;
		Error = error;
		// A null body becomes an empty array, so Bytes is never null once Done is true.
		Bytes = bytes ?? new byte[0];
		KeepCookies(responseHeaders);
		// Only an error-free body is decompressed. If decompression fails, Bytes keeps the
		// compressed bytes and Error is set.
		if (gzippedResponse && string.IsNullOrEmpty(error)) {
			try {
				Bytes = GZipUtil.Decompress(Bytes);
			} catch (Exception e) {
				Error = "Bad compressed response: " + e.Message;
			}
		}
	}

	private Dictionary<string, string> RequestHeaders() {
		Dictionary<string, string> requestHeaders = headers == null ? new Dictionary<string, string>() : new Dictionary<string, string>(headers);
		lock (cookieLock) {
			// A Cookie header supplied by the caller is left as it is, and stored cookies are not
			// added to it.
			if (cookies.Count > 0 && !requestHeaders.ContainsKey("Cookie")) {
				List<string> pairs = new List<string>();
				foreach (KeyValuePair<string, string> cookie in cookies) {
					pairs.Add(cookie.Key + "=" + cookie.Value);
				}
				// Cookies a=1 and b=2 give the header value "a=1; b=2".
				requestHeaders["Cookie"] = string.Join("; ", pairs.ToArray());
			}
		}
		return requestHeaders;
	}

	private static void KeepCookies(Dictionary<string, string> responseHeaders) {
		string setCookie = null;
		if (responseHeaders != null) {
			foreach (KeyValuePair<string, string> header in responseHeaders) {
				if (string.Equals(header.Key, "Set-Cookie", StringComparison.OrdinalIgnoreCase)) {
					// If several header names match ignoring case, the last one iterated is used.
					setCookie = header.Value;
				}
			}
		}
		if (string.IsNullOrEmpty(setCookie)) {
			return;
		}
		lock (cookieLock) {
			// Splits several cookies joined by commas and keeps only the name=value before the
			// first semicolon, which drops attributes such as Path. A part with no name or with a
			// space is skipped, such as the text after the comma inside an Expires date.
			foreach (string part in setCookie.Split(',')) {
				string pair = part.Split(';')[0].Trim();
				int equals = pair.IndexOf('=');
				if (equals > 0 && pair.IndexOf(' ') < 0) {
					cookies[pair.Substring(0, equals)] = pair.Substring(equals + 1);
				}
			}
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> cookie in cookies) {
				lines.Add(cookie.Key + "=" + cookie.Value);
			}
			// The file is rewritten inside the lock with every cookie, one name=value per line,
			// which is the format LoadCookies reads.
			SaveUtil.WriteAllBytes(CookiesFilePath(), Encoding.UTF8.GetBytes(string.Join("\n", lines.ToArray())));
		}
	}

	public static void LoadCookies() {
		string path = CookiesFilePath();
		Dictionary<string, string> loaded = new Dictionary<string, string>();
		if (File.Exists(path)) {
			// Lines with no '=' or starting with '=' are skipped.
			foreach (string line in File.ReadAllLines(path)) {
				int equals = line.IndexOf('=');
				if (equals > 0) {
					loaded[line.Substring(0, equals)] = line.Substring(equals + 1);
				}
			}
		}
		lock (cookieLock) {
			// The loaded dictionary is swapped in whole, so no request sees a partly loaded set.
			cookies = loaded;
		}
	}

	private static string CookiesFilePath() {
		return Path.Combine(SaveUtil.PersistentDataPath(), CookiesFileName);
	}

	public void Dispose() {
		if (www != null) {
			www.Dispose();
			www = null;
		}
	}
}

}
