/*
 * Runs one session-control exchange as a coroutine. It first checks, within a time limit, that the
 * engine server's host resolves. It then builds a request body from an uncompressed header
 * followed by gzipped data: a timestamp, the request parameters and a terminating zero byte. After
 * the request completes, ParseResponse reads coded, length-prefixed segments into a result
 * dictionary. Failures at each stage are appended under ErrorKey by AddError rather than stopping
 * the coroutine. The dictionary is then posted as a SessionControlResponseNotification.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using UnityEngine;
using Rebar;
using Rebar.Util;
using Rebar.Sauron.Util;

using Object = System.Object;
using InvalidDataException = System.IO.InvalidDataException;
using Exception = System.Exception;

namespace Rebar.Sauron {


public class SauronClient {

	public const string ErrorBadResponse = "Bad response code: ";
	public const string ErrorNoConnection = "No Connection";
	public const string ErrorClient = "Client Error: ";

	/// <summary>
	/// The DNS check resolves the host of Engine.ServerUrl, not serverURL, which is where the
	/// request goes.
	/// </summary>
	private static string hostName { get { return new Uri(Engine.ServerUrl).Host; } }
	private const string serverURL = "https://session.example/sessionControl";
	private const long dnsTestMillis = 2000;

	/// <summary>
	/// Codes that open each response segment; 0 ends the response and carries no length.
	/// </summary>
	private const int responseCodeEnd = 0;
	private const int responseCodeError = 1;
	private const int responseCodeUserID = 2;
	private const int responseCodeAppInstanceID = 3;
	private const int responseCodeAppConfig = 4;
	private const int responseCodeCurrentTime = 5;
	private const int responseCodeAnalyticsUnavailable = 6;
	private const int responseCodeSNSResult = 7;
	
	/// <summary>
	/// Runs a lookup on its own thread and stores the result under a private lock, so TestDNS can
	/// read it after a bounded join. A failed lookup leaves the entry null.
	/// </summary>
	private class DNSResolver {
		public DNSResolver(string domain) {
			this.domain = domain;
		}
		
		public static void Run(object dnsResolverAsObject) {
			DNSResolver dnsResolver = dnsResolverAsObject as DNSResolver;
			try {
				IPHostEntry result = Dns.GetHostEntry(dnsResolver.domain);
				
				dnsResolver.Set(result);
			} catch (Exception) {
			}
		}
		
		public void Set(IPHostEntry entry) {
			lock(lockObject) {
				hostEntry = entry;
			}
		}
		public IPHostEntry Get() {
			IPHostEntry result;
			lock(lockObject) {
				result = hostEntry;
			}
			return result;
		}
		
		private string domain;
		private IPHostEntry hostEntry = null;
		private object lockObject = new object();
	}

	public SauronClient() {
	}

	public virtual IEnumerator Send(float timeout) {
		Dictionary<string, object> result = new Dictionary<string, object>();
		Sauron.Instance.LogVerbose("Client sending information to server.");

		// If the host does not resolve within 2000 ms, only ErrorNoConnection is recorded and no
		// request is made.
		if (!TestDNS(hostName, dnsTestMillis)) {
			Sauron.Instance.LogError("Unable to resolve host name. Not even attempting to go to server.");
			AddError(result, ErrorNoConnection);
		} else {
			// First build the base input.
			byte[] baseOutputAsBytes = null;
			try {
				using(MemoryStream baseOutput = new MemoryStream()) {
				// The header is written straight to baseOutput before the gzip stream wraps it, so
				// only what follows is compressed.
				Sauron.WriteSauronHeader(baseOutput);
				using(GZipOutputStream zipStream = new GZipOutputStream(baseOutput)) {
				using (ExtendedDataOutputStream output = new ExtendedDataOutputStream(zipStream)) {
					output.WriteLong(TimeManager.CurrentTimeMillis());
					RequestParameters.Instance.WriteParametersToStream(output, true /* requestAppConfig */, true /* addPushParameters */);
	
					// END
					output.WriteByte(0);
					// Close is called before ToArray so the compressed data is complete when the
					// bytes are copied; MemoryStream.ToArray still works after the stream is
					// closed.
					output.Close();
					baseOutputAsBytes = baseOutput.ToArray();
				}
				}
				}
			} catch (Exception ex) {
				if (ex is IOException || ex is WebException) {
					Sauron.Instance.LogError("Probably a connection error trying to communicate with server: " + ex);
					AddError(result, ErrorNoConnection);
				} else {
					Sauron.Instance.LogError("Error trying to communicate with server: " + ex);
					AddError(result, ErrorClient + ex);
				}
			}

			// Null means building the body failed and an error is already recorded.
			if (baseOutputAsBytes != null) {
				SauronRequest sauronRequest = new SauronRequest(null, serverURL, baseOutputAsBytes, null);
				
				DateTime beforeRequest = DateTime.Now;
				
				yield return sauronRequest.MakeRequest(true, timeout);
				
				DateTime afterRequest = DateTime.Now;
				
				try {
					if (!sauronRequest.Done) {
						AddError(result, ErrorNoConnection);
					} else if (!String.IsNullOrEmpty(sauronRequest.Error)) {
						string error = "Request Error downloading App Config: " + sauronRequest.Error;
						AddError(result, error);
					} else {
						// it is the clients responsibility to determine that the call it made took a reasonable amount of time.
						bool timestampReliable = (afterRequest - beforeRequest).TotalSeconds < 20; // 20 seconds seems WAY out of bounds
						// responseTime is elapsed realtime taken after the response, paired with
						// the server timestamp in ParseResponse.
						ParseResponse(new ExtendedDataInputStream(new MemoryStream(sauronRequest.Bytes)), result, TimeManager.GetElapsedRealtime(), timestampReliable);
					}
				} catch (Exception ex) {
					if (ex is IOException || ex is WebException) {
						Sauron.Instance.LogError("Probably a connection error trying to communicate with server: " + ex);
						AddError(result, ErrorNoConnection);
					} else {
						Sauron.Instance.LogError("Error trying to communicate with server: " + ex);
						AddError(result, ErrorClient + ex);
					}
				}
			} 
		}

		NotificationCenter.DefaultCenter.PostNotification(new Notification("SessionControlResponseNotification", null, result));
		
		// Logs the received config's ID, or "none", and the accumulated error, or an empty string.
		Debug.Log(string.Format("Client disconnected, appConfigID = {0} error = {1}",
			result.Get<AppConfig, string, object>("AppConfigKey", null) == null ? "none" : result.Get<AppConfig, string, object>("AppConfigKey", null).appConfigID.ToString(),
			result.Get<string, string, object>("ErrorKey", string.Empty)));
	}

	/// <summary>
	/// Reads at most 100 entries, each made of a code byte, an int length and a segment of that
	/// length. BeginSegment and EndSegment bound the reads to each segment. A SegmentException
	/// records an error and parsing goes on with the next entry. Unknown codes are skipped whole,
	/// so new codes do not break parsing.
	/// </summary>
	private void ParseResponse(ExtendedDataInputStream input, Dictionary<string, object> result, long responseTime, bool timestampReliable = true) {
		for(int entries = 0; entries < 100; entries++) {
			byte code = input.ReadByte();
			if (code == responseCodeEnd) {
				// We just read 0 for the END response
				return;
			}
			int len = input.ReadInt();

			input.BeginSegment(len);
			try {
				switch(code) {
				case responseCodeError:
					string error = input.ReadUTF();
					AddError(result, error);
					input.EndSegment();
					break;
				case responseCodeUserID:
					ulong userID = input.ReadUnsignedLong();
					input.EndSegment();
					// Dictionary.Add throws on a duplicate key. That exception is not a
					// SegmentException, so it leaves this method and Send records it as a client
					// error.
					result.Add("UserIDKey", userID);
					break;
				case responseCodeAppInstanceID:
					ulong appInstanceID = input.ReadUnsignedLong();
					input.EndSegment();
					result.Add("AppInstanceIDKey", appInstanceID);
					break;
				case responseCodeAppConfig:
					long id = input.ReadUnsignedInt();
					// The config payload is everything left in the segment after the id.
					byte[] serializedForm = new byte[input.GetSegmentLengthRemaining()];
					input.ReadFully(serializedForm);
					input.EndSegment();
					
					// only created for receipt of responses
					AppConfig appConfig = new AppConfig(id, serializedForm);
					result.Add("AppConfigKey", appConfig);
					break;
				case responseCodeCurrentTime:
					long timestamp = input.ReadLong();
					input.EndSegment();
					// The server time is applied only when Send measured a round trip under 20 s.
					// The unit-test hook always passes true.
					if (timestampReliable) {
						TimeManager.Instance.SetReceivedTimestampFromServer(timestamp, responseTime, "analytics");
					}
					break;
				case responseCodeAnalyticsUnavailable:
					input.ReadInt(); // the size
					input.EndSegment();
					Sauron.Instance.LogWarning("Received analytics unavailable, but we were not expecting this.");
					break;
				case responseCodeSNSResult:
						string result_str = input.ReadUTF();
						input.EndSegment();
						result.Add("SNSResultKey", result_str);
						break;
				default:
					input.SkipToEndOfSegment();
					input.EndSegment();
					break;
				}
			} catch (SegmentException segEx) {
				Sauron.Instance.LogError("Error reading response: " + code + " with error: " + segEx);
				AddError(result, "Error reading response: " + code);
			}
		}
		// Reached only after 100 entries with no end code. Send catches this as a client error.
		throw new Exception("More than 100 responses");
	}
	
	/// <summary>
	/// Joins errors with CRLF, so "No Connection" followed by "Client Error: x" becomes "No
	/// Connection\r\nClient Error: x".
	/// </summary>
	private static void AddError(Dictionary<string, object> result, string error) {
		string existingError = result.Get<string, string, object>("ErrorKey", null);
		if (existingError != null) {
			result.Put("ErrorKey", existingError + "\r\n" + error);
		} else {
			result.Put("ErrorKey", error);
		}
	}
	
	private static bool TestDNS(string hostname, long millisToWait) {
		try {
			DNSResolver dnsResolver = new DNSResolver(hostname);
			Thread thread = new Thread(new ParameterizedThreadStart(DNSResolver.Run));
			thread.Start(dnsResolver);
			// Waits at most millisToWait. The lookup thread keeps running after a timeout, but its
			// late result is never read because Get is called only once.
			thread.Join((int)millisToWait);
			
			IPHostEntry result = dnsResolver.Get();
			return result != null;
		} catch (Exception) {
			return false;
		}
	}

	/// <summary>
	/// Test hook that feeds a canned response through ParseResponse with a chosen response time and
	/// discards the result.
	/// </summary>
	internal void UnitTestFakeServerSendWithTimestamp(ExtendedDataInputStream fakeServerResponse, long fakeResponseTime) {
		Dictionary<string, object> ignoredResult = new Dictionary<string, object>();
		ParseResponse(fakeServerResponse, ignoredResult, fakeResponseTime);
	}
}
	
}
