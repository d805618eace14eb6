/*
 * Represents one downloadable entry whose remote content identifier is read from JSON. Its
 * cached-bundle token is looked up at construction and later updated by MergeWith and by finished
 * downloads. DownloadContent wraps the caller's delegate in a proxy so that a retrieved bundle's
 * token is stored on the item before the caller hears of it.
 */
using System;
using System.Collections;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Sauron
{
	public class ContentListItem
	{
		/// <summary>
		/// Not set here; subclasses assign it, and ContentListDownloader matches items across
		/// downloads by it.
		/// </summary>
		public int ID { get; protected set; }
		public RemoteContentIdentifier RCI { get; private set; }
		public RemoteContentToken BundleToken { get; private set; }

		public ContentListItem(Rebar.Util.JSONObject obj)
		{
			RCI = new RemoteContentIdentifier(obj);
			BundleToken = RemoteBundleManager.Instance.GetTokenForContent(RCI);
		}

		public virtual void MergeWith(ContentListItem other)
		{
			if (RCI.Equals(other.RCI))
			{
				// Copies the cache token only when both items name the same content, so an item
				// whose identifier changed keeps its own token.
				BundleToken = other.BundleToken;
			}
		}

		public override String ToString()
		{
			return ToJSON().ToString();
		}

		/// <summary>
		/// Writes only the identifier's fields; a subclass can pass its own object in or add to the
		/// result.
		/// </summary>
		public virtual Rebar.Util.JSONObject ToJSON(Rebar.Util.JSONObject obj = null)
		{
			if(obj == null)
				obj = new Rebar.Util.JSONObject();
			
			obj = RCI.ToJSON(obj);

			return obj;
		}

		// Download an object

		private class GetContentDelegateProxy : Rebar.Util.IGetContentDelegate
		{
			private ContentListItem parent;
			private Rebar.Util.IGetContentDelegate target;

			public GetContentDelegateProxy(ContentListItem parent, Rebar.Util.IGetContentDelegate target)
			{
				this.parent = parent;
				this.target = target;
			}
			
			public void ContentRetrieved(AssetBundle bundle, RemoteContentToken cacheToken)
			{
				parent.BundleToken = cacheToken;
				target.ContentRetrieved(bundle, cacheToken);
			}
			
			public void ContentNotRetrieved(String error)
			{
				target.ContentNotRetrieved(error);
			}

			public void Progress(float percent, int totalSizeInBytes)
			{
				target.Progress(percent, totalSizeInBytes);
			}

			/// <summary>
			/// Answers true here and does not forward to the target.
			/// </summary>
			public bool ShouldContinue(float timeSinceLastUpdate)
			{
				return true;
			}
		}

		public IEnumerator DownloadContent(Rebar.Util.IGetContentDelegate downloadDelegate, float timeout = float.PositiveInfinity)
		{
			downloadDelegate = new GetContentDelegateProxy(this, downloadDelegate);

			// An unexpired token lets the bundle be fetched by token; otherwise the content is
			// requested by identifier. Only the enumerator is returned, and nothing runs until the
			// caller iterates it.
			if (BundleToken != null && !BundleToken.IsExpired)
			{
				return RemoteBundleManager.Instance.DownloadBundle(RCI, BundleToken, downloadDelegate, timeout);
			}
			else
			{
				return RemoteBundleManager.Instance.GetContentCoroutine(RCI, downloadDelegate, timeout);
			}
		}

		public bool HasContent
		{
			get
			{
				return RCI.HasContent;
			}
		}
		
		public bool IsContentDownloaded
		{
			get 
			{
				return RemoteBundleManager.Instance.IsCached(RCI);
			}
		}
	}
}
