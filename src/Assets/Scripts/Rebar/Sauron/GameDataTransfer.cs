/*
 * Uploads a byte blob to a server and fetches one back by key, each transfer running as a
 * coroutine handed to ThreadingUtil. Both directions build the request body the same way: an
 * uncompressed Sauron header, then a GZip-compressed stream of UTF key/value pairs followed by the
 * shared request parameters. An upload adds the length-prefixed data and reads a JSON reply. A
 * download walks typed response objects until it reaches an error or the game data. Results reach
 * the caller only through the callback, as an Error whose type is NoError on success.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Rebar.Util;
using Rebar.Sauron.Util;
using ICSharpCode.SharpZipLib.GZip;
using System.IO;

namespace Rebar.Sauron
{
	public class GameDataTransfer
	{
		/// <summary>
		/// Outcome handed to callbacks: NetworkError when the request itself reports an error,
		/// ServerError when the reply is unreadable, reports an error or lacks the data.
		/// </summary>
		public struct Error
		{
			public enum Type
			{
				NoError,
				NetworkError,
				ServerError
			}
			
			public readonly Type ErrorType;
			public readonly string Detail;
			
			public Error(Type type, string detail)
			{
				ErrorType = type;
				Detail = detail;
			}
			
			public static Error NoError
			{
				get { return new Error(Type.NoError, null); }
			}
		}
		
		private const string UploadURL = "https://sauron.example/uploadGameData";
		private const string DownloadURL = "https://sauron.example/downloadGameData";
		
		/// <summary>
		/// Response object type that carries the downloaded blob; type 1 is handled as a server
		/// error message.
		/// </summary>
		private const byte ResponseTypeGameData = 2;
		
		public GameDataTransfer()
		{
		}
		
		
		
		private static GameDataTransfer instance = new GameDataTransfer();
		public static GameDataTransfer Instance
		{
			get { return instance; }
		}
		
		// Sending data to the server
		public void TransferToServer(byte[] data, bool dontReplaceData, bool shortExpirationDate, bool sendRecoveryLink, Action<Error> callback = null)
		{
			// The outcome is reported only through callback; a null callback means failures are
			// just logged.
			ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(DoTransferToServer(data, dontReplaceData, shortExpirationDate, sendRecoveryLink, callback)), 0);
		}
		
		private IEnumerator DoTransferToServer(byte[] data, bool dontReplaceData, bool shortExpirationDate, bool sendRecoveryLink, Action<Error> callback)
		{
			MemoryStream baseOutput = new MemoryStream();
			// The header goes onto the base stream before the GZip wrapper is created, so only
			// what follows it is compressed.
			Sauron.WriteSauronHeader(baseOutput);
			
			GZipOutputStream zipStream = new GZipOutputStream(baseOutput);
			ExtendedDataOutputStream output = new ExtendedDataOutputStream(zipStream);
			
			// Each flag is sent as its name followed by "true", and is left out entirely when
			// false.
			if (dontReplaceData)
			{
				output.WriteUTF("dontReplaceData");
				output.WriteUTF("true");
			}
			
			if (shortExpirationDate)
			{
				output.WriteUTF("shortExpirationDate");
				output.WriteUTF("true");
			}
			
			if (sendRecoveryLink)
			{
				output.WriteUTF("sendRecoveryLink");
				output.WriteUTF("true");
			}
			
			RequestParameters.Instance.WriteParametersToStream(output, false, false);
			
			// The length prefix comes before the raw bytes; for a 300-byte blob, 300 is written
			// and then the 300 bytes.
			output.WriteInt(data.Length);
			output.Write(data);
			
			// Closing finishes the GZip stream; ToArray must come after this, or the body would
			// lack the compressed trailer.
			output.Close();
			
			using (SauronRequest request = new SauronRequest(null, UploadURL, baseOutput.ToArray(), null))
			{
				yield return request.MakeRequest(false, 15);
				
				if (!string.IsNullOrEmpty(request.Error))
				{
					string error = "Failed to transfer game data to the server: " + request.Error;
					Debug.LogError(error);
					if (callback != null) callback(new Error(Error.Type.NetworkError, error));
					yield break;
				}
				
				// A reply that does not parse as JSON is a ServerError; a parsed reply counts as
				// success unless it has an "error" key.
				JSONObject result = JSONObject.Parse(request.Text);
				if (result == null)
				{
					string error = "Invalid response while transferring game data to the server";
					Debug.LogError(error);
					if (callback != null) callback(new Error(Error.Type.ServerError, error));
					yield break;
				}
				
				if (result.ContainsKey("error"))
				{
					string error = "Error transferring game data to the server: " + result.GetString("error");
					Debug.LogError(error);
					if (callback != null) callback(new Error(Error.Type.ServerError, error));
					yield break;
				}
			}
			
			// Reached only on success, after the request has been disposed.
			if (callback != null) callback(Error.NoError);
		}
		
		// Getting data from the server
		public void TransferFromServer(string gameDataKey, Action<byte[], Error> callback)
		{
			ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(DoTransferFromServer(gameDataKey, callback)), 0);
		}
		
		private IEnumerator DoTransferFromServer(string gameDataKey, Action<byte[], Error> callback)
		{
			MemoryStream baseOutput = new MemoryStream();
			Sauron.WriteSauronHeader(baseOutput);
			
			GZipOutputStream zipStream = new GZipOutputStream(baseOutput);
			ExtendedDataOutputStream output = new ExtendedDataOutputStream(zipStream);
			
			output.WriteUTF("gameDataKey");
			output.WriteUTF(gameDataKey);
			
			RequestParameters.Instance.WriteParametersToStream(output, false, false);
			
			output.Close();
			
			using (SauronRequest request = new SauronRequest(null, DownloadURL, baseOutput.ToArray(), null))
			{
				yield return request.MakeRequest(false, 15);
				
				if (!string.IsNullOrEmpty(request.Error))
				{
					string error = "Failed to transfer game data from the server: " + request.Error;
					Debug.LogError(error);
					if (callback != null) callback(null, new Error(Error.Type.NetworkError, error));
					yield break;
				}
				
				// Objects are read in order: unknown types are logged and skipped, and the first
				// error or game-data object ends the coroutine.
				foreach (ResponseObject response in ResponseObject.ReadResponseObjects(request.Bytes))
				{
					switch (response.Type)
					{
					case 1:
						string error = "Server returned error: " + response.PayloadAsString;
						Debug.LogError(error);
						if (callback != null) callback(null, new Error(Error.Type.ServerError, error));
						yield break;
						
					case ResponseTypeGameData:
						if (callback != null) callback(response.Payload, Error.NoError);
						yield break;
					
					default:
						Debug.Log("Skipping unknown object type " + response.Type + " of length " + response.Length);
						break;
					}
				}
				
				// Reached when no error or game-data object was found, including when the response
				// holds no objects at all.
				string missingDataError = "Invalid response while transferring game data from the server";
				Debug.LogError(missingDataError);
				if (callback != null) callback(null, new Error(Error.Type.ServerError, missingDataError));
			}
		}
	}
}
