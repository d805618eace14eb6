// Stand-in for the Unity engine: WWW and WWWForm, real HTTP requests (through HttpClient) to the server stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static partial class Engine
	{
		static readonly string[] serverHosts = { "session.example", "sauron.example", "content.example", "config.example", "aldedex.teamplay.valdarel.com" };

		/// <summary>
		/// Unity's WWW can reach any host, but here only files, loopback and the listed or .example
		/// hosts pass, and those hosts are rewritten to the scheme, host and port of ServerUrl.
		/// </summary>
		public static bool TryMapUrl(string url, out Uri mapped, out string error)
		{
			mapped = null;
			error = null;
			if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri)) {
				error = "Invalid URL: " + url;
				return false;
			}
			if (uri.IsFile || uri.IsLoopback) {
				mapped = uri;
				return true;
			}
			string host = uri.Host.ToLowerInvariant();
			if (Array.IndexOf(serverHosts, host) >= 0 || host == "example" || host.EndsWith(".example", StringComparison.Ordinal)) {
				Uri server = new Uri(ServerUrl);
				UriBuilder builder = new UriBuilder(uri) { Scheme = server.Scheme, Host = server.Host, Port = server.Port };
				mapped = builder.Uri;
				return true;
			}
			error = "Cannot connect to " + uri.Host + ": only the server stand-in is reachable";
			return false;
		}
	}

	public partial class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { Timeout = TimeSpan.FromSeconds(30) };

		readonly string m_Url;
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		internal Task task;
		byte[] resultBytes;
		string resultError;
		Dictionary<string, string> resultHeaders;
		byte[] m_Bytes = new byte[0];
		string m_Error;
		Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		bool m_IsDone;
		int cacheVersion = -1;
		AssetBundle m_AssetBundle;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_Url = url;
			if (!Engine.TryMapUrl(url, out Uri mapped, out string error)) {
				resultError = error;
			}
			else {
				Uri original = new Uri(url);
				task = Task.Run(() => Send(original, mapped, postData, headers));
			}
			Engine.AddRequest(this);
		}

		async Task Send(Uri original, Uri mapped, byte[] postData, Dictionary<string, string> headers)
		{
			try {
				if (mapped.IsFile) {
					resultBytes = await File.ReadAllBytesAsync(mapped.LocalPath, cancel.Token);
					resultHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					return;
				}
				using (HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, mapped)) {
					if (postData != null) {
						request.Content = new ByteArrayContent(postData);
						request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
					}
					if (headers != null) {
						foreach (KeyValuePair<string, string> header in headers) {
							if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase) && request.Content != null) {
								request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(header.Value);
							}
							else if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null) {
								request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
							}
						}
					}
					if (mapped.Host != original.Host) {
						request.Headers.TryAddWithoutValidation("X-Forwarded-Host", original.Authority);
					}
					using (HttpResponseMessage response = await client.SendAsync(request, cancel.Token)) {
						Dictionary<string, string> received = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
						received["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
						foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers) {
							received[header.Key] = string.Join(", ", header.Value);
						}
						foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers) {
							received[header.Key] = string.Join(", ", header.Value);
						}
						resultBytes = await response.Content.ReadAsByteArrayAsync(cancel.Token);
						resultHeaders = received;
						if (!response.IsSuccessStatusCode) {
							resultError = (int)response.StatusCode + " " + response.ReasonPhrase;
						}
					}
				}
			}
			catch (OperationCanceledException) when (cancel.IsCancellationRequested) {
				resultError = "Request aborted";
			}
			catch (Exception e) {
				resultError = e is HttpRequestException && e.InnerException != null ? e.InnerException.Message : e.Message;
			}
		}

		internal void Finish()
		{
			m_Bytes = resultBytes ?? new byte[0];
			m_Error = resultError;
			if (resultHeaders != null) {
				m_Headers = resultHeaders;
			}
			m_IsDone = true;
			if (cacheVersion >= 0 && string.IsNullOrEmpty(m_Error)) {
				Caching.Remember(m_Url, cacheVersion);
			}
		}

		public override bool keepWaiting { get { return !m_IsDone; } }

		public string url { get { return m_Url; } }
		public bool isDone { get { return m_IsDone; } }
		/// <summary>
		/// Jumps from 0 to 1 on completion, while Unity reports partial progress during the
		/// download.
		/// </summary>
		public float progress { get { return m_IsDone ? 1f : 0f; } }
		public string error { get { return m_Error; } }
		public byte[] bytes { get { return m_Bytes; } }
		public Dictionary<string, string> responseHeaders { get { return m_Headers; } }

		public string text
		{
			get {
				if (!m_IsDone) {
					return "";
				}
				int start = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_Bytes, start, m_Bytes.Length - start);
			}
		}

		public void Dispose()
		{
			cancel.Cancel();
			Engine.RemoveRequest(this);
		}

		/// <summary>
		/// Always downloads, unlike Unity, which serves a cached copy of that version; the version
		/// is remembered only after Finish with no error, and crc is ignored.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url) { cacheVersion = version }; }
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) { return new WWW(url) { cacheVersion = version }; }
	}

	public sealed class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
		}

		public byte[] data
		{
			get {
				StringBuilder body = new StringBuilder();
				foreach (KeyValuePair<string, string> entry in fields) {
					if (body.Length > 0) {
						body.Append('&');
					}
					body.Append(Uri.EscapeDataString(entry.Key)).Append('=').Append(Uri.EscapeDataString(entry.Value));
				}
				return Encoding.UTF8.GetBytes(body.ToString());
			}
		}
	}
}

namespace UnityEngine
{
	public partial class WWW
	{
		/// <summary>
		/// Ignores the downloaded bytes and passes only url, whereas Unity decodes the image data.
		/// </summary>
		public Texture2D texture { get { return (Texture2D)Resources.Blank(typeof(Texture2D), url); } }
		public AssetBundle assetBundle
		{
			get {
				if (m_AssetBundle == null && isDone && string.IsNullOrEmpty(error) && bytes.Length > 0) {
					m_AssetBundle = new AssetBundle(bytes);
				}
				return m_AssetBundle;
			}
		}
		/// <summary>
		/// Hash and crc are ignored, and nothing is remembered in Caching.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, Hash128 hash) { return new WWW(url); }
		public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc) { return new WWW(url); }
	}
}
