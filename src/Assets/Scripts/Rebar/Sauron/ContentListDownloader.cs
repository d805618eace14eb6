/*
 * Keeps a list of content items that is loaded from a JSON file, refreshed from a server and
 * written back to the same file. A subclass supplies the request URL, the JSON key holding the
 * item array, the file path and the per-item parser. It may also add request fields, add extra
 * saved JSON, and react to a finished load or a cancel. DoDownload posts a gzip-compressed
 * request, parses the reply through GenerateContentList, hands the new items to MergeContent,
 * saves, then calls ContentLoadComplete; each failure calls DownloadCanceled instead. ContentList
 * is the state that loading, merging, saving and subclasses all read or replace.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.GZip;

namespace Rebar.Sauron
{
	public abstract class ContentListDownloader<TContent>
	where TContent : ContentListItem
	{
		// Abstract methods
		protected abstract TContent GenerateContent(Rebar.Util.JSONObject obj, out String error);
		protected abstract String GetContentRequestURL();
		protected abstract String GetContentTag();
		protected abstract String GetContentPath();

		public ContentListDownloader()
		{
			ContentList = new List<TContent>();
		}

		// Content list
		protected List<TContent> ContentList { get; private set; }

		// Overridable methods
		protected virtual void WriteCustomRequestParameters(Rebar.Util.ExtendedDataOutputStream stream) { }
		protected virtual void WriteCustomJSONData(Rebar.Util.JSONObject sourceObject) { }
		protected virtual void DownloadCanceled(String error) { }
		protected virtual void ContentLoadComplete(Rebar.Util.JSONObject sourceObject, bool downloaded) { }

		// Load messages off disk
		protected void LoadContentListFromDisk()
		{
			String path = GetContentPath();
			// A missing file leaves ContentList unchanged and does not call ContentLoadComplete.
			if (File.Exists(path))
			{
				String json = File.ReadAllText(path);
				// Unparsable text becomes an empty object, so the tag check fails and the current
				// list is kept, yet ContentLoadComplete still runs.
				Rebar.Util.JSONObject messageObject = Rebar.Util.JSONObject.Parse(json) ?? new Rebar.Util.JSONObject();

				if (messageObject.ContainsKey(GetContentTag()))
				{
					Rebar.Util.JSONArray array = messageObject.GetArray(GetContentTag());
					ContentList = GenerateContentList(array);
				}

				ContentLoadComplete(messageObject, false);
			}
		}

		// Save messages to disk
		public void SaveContentList()
		{
			Rebar.Util.JSONObject sourceObject = new Rebar.Util.JSONObject();
			Rebar.Util.JSONArray jsonArray = new Rebar.Util.JSONArray();
			foreach (TContent listItem in ContentList)
			{
				jsonArray.Add((Rebar.Util.JSONValue)listItem.ToJSON());
			}

			sourceObject[GetContentTag()] = new Rebar.Util.JSONValue(jsonArray);
			WriteCustomJSONData(sourceObject);

			String path = GetContentPath();
			DirectoryInfo info = new DirectoryInfo(Path.GetDirectoryName(path));
			info.Create();

			File.WriteAllText(path, sourceObject.ToString());
		}

		// Load and generate messages
		protected List<TContent> GenerateContentList(Rebar.Util.JSONArray objs)
		{
			if (objs != null)
			{
				List<TContent> messages = new List<TContent>(objs.Length);
				foreach (Rebar.Util.JSONValue obj in objs)
				{
					string error;
					TContent item = GenerateContent(obj.Obj, out error);
					// Items that report an error are logged and dropped, while the rest of the
					// array is still processed.
					if (!string.IsNullOrEmpty(error))
					{
						UnityEngine.Debug.LogError("Error parsing conditional content: " + error);
					}
					else if (item != null)
					{
						messages.Add(item);
					}
				}
				
				// Sorts only when TContent implements IComparable<TContent>; otherwise the order
				// of the array is kept.
				if (typeof(IComparable<TContent>).IsAssignableFrom(typeof(TContent)))
				{
					messages.Sort();
				}
				
				return messages;
			}
			else
			{
				return new List<TContent>(0);
			}
		}

		// Download list from server
		protected IEnumerator DoDownload(float timeout = 15)
		{
			// The header is written straight to the memory stream before the gzip wrapper exists,
			// so it sits uncompressed in front of the compressed body.
			MemoryStream baseOutput = new MemoryStream();
			Sauron.WriteSauronHeader(baseOutput);
			GZipOutputStream zipStream = new GZipOutputStream(baseOutput);
			Rebar.Util.ExtendedDataOutputStream output = new Rebar.Util.ExtendedDataOutputStream(zipStream);
			
			// Write unique stuff
			WriteCustomRequestParameters(output);
			
			RequestParameters.Instance.WriteParametersToStream(output, false, false);
			
			output.Close();
			
			WWW request = new WWW(GetContentRequestURL(), baseOutput.ToArray());
			// Polls once per frame and subtracts the frame time, so with the default 15 seconds at
			// 60 frames per second it gives up after about 900 frames. The request is left
			// unfinished when the loop breaks.
			while (!request.isDone)
			{
				timeout -= Time.deltaTime;
				if (timeout < 0)
					break;
				yield return null;
			}
			
			// Failures are checked in this order: timeout, transport error, unparsable text, an
			// "error" key in the reply, then a missing content tag. Each reports through
			// DownloadCanceled and ends the coroutine without touching ContentList.
			if (!request.isDone)
			{
				String error = "Timeout while requesting content list for " + request.url;
				Debug.Log(error);
				DownloadCanceled(error);
				yield break;
			}
			
			if (!string.IsNullOrEmpty(request.error))
			{
				String error = "Failed to request content list: " + request.error;
				Debug.LogError(error);
				DownloadCanceled(error);
				yield break;
			}
			
			Rebar.Util.JSONObject result = Rebar.Util.JSONObject.Parse(request.text);
			if (result == null)
			{
				String error = "Invalid response while requesting content list";
				Debug.LogError(error);
				DownloadCanceled(error);
				yield break;
			}
			
			if (result.ContainsKey("error"))
			{
				string error = "Error requesting content list: " + result.GetString("error");
				Debug.LogError(error);
				DownloadCanceled(error);
				yield break;
			}
			
			String contentTag = GetContentTag();
			
			if (!result.ContainsKey(contentTag))
			{
				String error = "Response did not contain content list";
				Debug.LogError(error);
				DownloadCanceled(error);
				yield break;
			}
			
			// Generate messages and merge them with those from disk
			List<TContent> tmpContent = GenerateContentList(result.GetArray(contentTag));
			MergeContent(tmpContent);
			
			// Write JSON with merged content to disk
			SaveContentList();
			
			ContentLoadComplete(result, true);
		}

		// Combine the pre-downloaded, but non-expired, content with the content just downloaded
		private void MergeContent(List<TContent> newContent)
		{
			// Example: old items have IDs 1 and 2, and new items have IDs 2 and 3. Tokens still
			// named by a new item are spared and the rest are deleted. Then old item 2 is found by
			// ID and merged into new item 2, while item 3 starts fresh.
			ContentComparerByID equalityComparer = new ContentComparerByID();
			HashSet<TContent> oldMessageSet = new HashSet<TContent>(ContentList, equalityComparer);
			HashSet<TContent> messageSet = new HashSet<TContent>(newContent, equalityComparer);
			
			// Find content which we no longer need to store
			HashSet<Rebar.Util.RemoteContentToken> bundleTokensToDelete = new HashSet<Rebar.Util.RemoteContentToken>();
			foreach (TContent message in ContentList)
			{
				Rebar.Util.RemoteContentToken token = Rebar.Util.RemoteBundleManager.Instance.GetTokenForContent(message.RCI);
				if (token != null)
				{
					bundleTokensToDelete.Add(token);
				}
			}
			// ... And verify that we aren't still using it
			foreach (TContent message in newContent)
			{
				Rebar.Util.RemoteContentToken token = Rebar.Util.RemoteBundleManager.Instance.GetTokenForContent(message.RCI);
				if (token != null)
				{
					bundleTokensToDelete.Remove(token);
				}
			}
			// Delete the ones we can
			foreach (Rebar.Util.RemoteContentToken token in bundleTokensToDelete)
			{
				Rebar.Util.RemoteBundleManager.Instance.Delete(token, false);
			}
			
			// Find content which we had stored previously
			oldMessageSet.IntersectWith(messageSet);
			// IntersectWith keeps the old objects, so a lookup with a new item returns the old
			// item that has the same ID.
			Dictionary<TContent, TContent> lookup = new Dictionary<TContent, TContent>(equalityComparer);
			foreach (TContent message in oldMessageSet)
			{
				lookup[message] = message;
			}
			
			// And copy the data we had left in memory into the new ones
			foreach (TContent message in newContent)
			{
				TContent other;
				if (lookup.TryGetValue(message, out other))
				{
					// The cached bundle is marked in use only when the identifier is unchanged;
					// MergeWith makes the same check before copying the token.
					if (other.RCI.Equals(message.RCI))
					{
						Rebar.Util.RemoteBundleManager.Instance.Use(other.RCI);
					}
					
					message.MergeWith(other);
				}
			}
			
			// Finally, save our new list
			ContentList = newContent;
		}

		private class ContentComparerByID : IEqualityComparer<TContent>
		{
			public ContentComparerByID()
			{
			}
			
			public bool Equals(TContent a, TContent b)
			{
				return a.ID == b.ID;
			}
			public int GetHashCode(TContent obj)
			{
				return obj.ID.GetHashCode();
			}
		}
	}
}
