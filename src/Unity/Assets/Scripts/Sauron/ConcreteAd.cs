/*
 * Downloads a per-ad-point list of house ads through the ContentListDownloader base, keeps it on
 * disk and loads one ad's asset bundle on request. RequestAd refreshes the list first when needed.
 * ContentLoadComplete or DownloadCanceled then calls FindAndDownloadAd, whose download delegate
 * reports back through OnAdLoadSucceeded or OnAdLoadFailed. The refreshingList and loadingAd flags
 * keep one list refresh and one ad load in flight at a time. Show instantiates the loaded bundle's
 * main asset or reactivates the existing object, and CloseAd destroys that object and unloads the
 * bundle, with events raised around each step.
 */
using System;
using System.IO;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Sauron
{
    /// <summary>
    /// Handles loading and displaying house ads.
    /// </summary>
    public class ConcreteAd : ContentListDownloader<ConcreteAdContent>
	{
		/// <summary>
		/// URL for the house ad servlet.
		/// </summary>
		const string ConcreteAdURL = "https://sauron.example/ad";
        
        /// <summary>
        /// ID of the last ad displayed, so we can avoid showing the same add twice in a row
        /// </summary>
        int lastAd;

		public ConcreteAd(string adPoint, bool refreshAutomatically)
		{
			AdPointName = adPoint;
			shouldRefreshAutomatically = refreshAutomatically;
            // No time limit by default for either the list refresh or the ad download.
            RequestTimeout = Mathf.Infinity;
			
			// The cached list is read first, so a refresh starts only when that list is empty or
			// automatic refresh is on.
			LoadContentListFromDisk();
			if (ContentList.Count == 0 || shouldRefreshAutomatically)
			{
				RefreshContentList();
			}

		}

		public event EventHandler<AdLoadEventArgs> AdLoadSucceeded;
		public event EventHandler<AdLoadEventArgs> AdLoadFailed;
		public event EventHandler<EventArgs> WillShow;
		public event EventHandler<EventArgs> DidShow;
		public event EventHandler<EventArgs> WillClose;
		public event EventHandler<EventArgs> DidClose;
		public event EventHandler<AdClickedEventArgs> AdClicked;
        
        public string AdPointName { get; private set; }
		public string CurrentAd
		{
			get
			{
				if (currentAdContent != null)
				{
					return currentAdContent.RCI.ContentName;
				}
				else
				{
					return null;
				}
			}
		}

        public int CurrentAdID
        {
            get
            {
                return currentAdContent != null ? currentAdContent.ID : 0;
            }
        }

        public float RequestTimeout { get; set; } // time to wait in seconds, for full content list refresh and for ad download
        
        public void RefreshContentTokens()
		{
			refreshAllTokens = true;
		}
		
		public void RefreshContentList()
		{
			// Repeated calls during a download start no second one. ContentLoadComplete or
			// DownloadCanceled clears the flag.
			if (refreshingList)
			{
				return;
			}
			refreshingList = true;
            ThreadingUtil.Instance.RunLater(DoDownload(RequestTimeout), 0f);
		}
		
		protected override void DownloadCanceled (string error)
		{
			refreshingList = false;
			if (loadingAd)
			{
				// A failed list refresh makes a pending request fall back to ads whose content is
				// already on disk. If none qualifies, the request fails with the cancel error.
				bool found = FindAndDownloadAd(false);
				if (!found)
				{
					OnAdLoadFailed(error, false);
				}
			}
		}
		
		protected override void WriteCustomJSONData (JSONObject sourceObject)
		{
			// Persisted with the list so the lastAdID request parameter survives restarts;
			// ContentLoadComplete reads it back.
			sourceObject["lastAd"] = new JSONValue(lastAd);
		}
		
		protected override void ContentLoadComplete (JSONObject sourceObject, bool downloaded)
		{
			refreshingList = false;
			// A list read from disk rather than downloaded marks every bundle token to be expired
			// on the next FindAndDownloadAd.
			if (shouldRefreshAutomatically && !downloaded)
			{
				RefreshContentTokens();
			}
			if (loadingAd)
			{
				FindAndDownloadAd(true);
			}
			if (sourceObject.ContainsKey("lastAd"))
			{
                lastAd = (int)sourceObject.GetNumber("lastAd");
			}
		}

		public void RequestAd()
		{
			if (loadingAd)
			{
				return;
			}
			// Set before the refresh check, so a request made during a refresh is served when
			// ContentLoadComplete sees loadingAd.
			loadingAd = true;
			
			if (refreshingList)
			{
				return;
			}
			
			if (ContentList.Count == 0 || shouldRefreshAutomatically)
			{
				RefreshContentList();
			}
			else
			{
				FindAndDownloadAd(true);
			}
		}
		
		/// <summary>
		/// Each step checks for null, so calling this with nothing loaded does nothing.
		/// </summary>
		public void UnloadAd() 
		{
			if(activeAdObject != null)
			{
				UnityEngine.Object.Destroy(activeAdObject);
				activeAdObject = null;
			}
			
			if (currentAdContent != null)
			{
				RemoteBundleManager.Instance.Unload(currentAdContent.BundleToken, true);
				currentAdContent = null;
			}
		}

		private ConcreteAdContent loadingAdContent;
		private ConcreteAdContent currentAdContent;
		private AssetBundle loadedAdBundle;
		private GameObject activeAdObject;
		
		private bool shouldRefreshAutomatically;
		private bool refreshingList;
		private bool loadingAd;
		
		private bool refreshAllTokens;
		
		private bool FindAndDownloadAd (bool isOnline)
		{
			if (downloadDelegate == null) downloadDelegate = new ConcreteAdDownloadDelegate(this);
			if (refreshAllTokens)
			{
				foreach (ConcreteAdContent ad in ContentList)
				{
					if (ad.BundleToken != null)
					{
						ad.BundleToken.ExpireToken();
					}
				}
				refreshAllTokens = false;
			}
			
			// Find the first ad that can be downloaded
			foreach (ConcreteAdContent ad in ContentList)
			{
                // The first ad in list order that has content and can show is chosen. Offline,
                // only ads with content already downloaded qualify. For example, offline with [A
                // not downloaded, B downloaded], B is picked.
                if (ad.HasContent && ad.CanShow && (isOnline || ad.IsContentDownloaded))
				{
					loadingAdContent = ad;
                    ThreadingUtil.Instance.RunLater(ad.DownloadContent(downloadDelegate, RequestTimeout), 0f);
					return true;
				}
			}
			
			if (isOnline)
			{
				// Only an online search fails here; the offline caller in DownloadCanceled reports
				// its own error.
				OnAdLoadFailed("No available ad inventory", true);
			}
			return false;
		}
		
		private void OnAdLoadSucceeded()
		{
			// The previous ad is unloaded unless the new ad has the same bundle token, in which
			// case its object and bundle are kept for Show to reuse.
			if (currentAdContent == null || !currentAdContent.BundleToken.Equals(loadingAdContent.BundleToken))
			{
				UnloadAd();
			}
			currentAdContent = loadingAdContent;
			loadingAdContent = null;
			
			loadingAd = false;
			
			if (AdLoadSucceeded != null)
			{
				AdLoadSucceeded(this, new AdLoadEventArgs(null, true));
			}
		}
		
		private void OnAdLoadFailed(string error, bool loadSuccessful)
		{
			loadingAd = false;
			
			if (AdLoadFailed != null)
			{
				AdLoadFailed(this, new AdLoadEventArgs(error, loadSuccessful));
			}
		}
		
		public void Show(Vector2 position, int baseLayerOrder, string sortingLayer, int layer, Transform parent)
		{
			if (WillShow != null)
			{
				WillShow(this, new EventArgs());
			}
			if (activeAdObject != null)
			{
				activeAdObject.SetActive(true);
                SetupAd(position, 0,sortingLayer, layer, parent);
			}
			else
			{
                // Recorded and saved only when a new object is created, so the next list request
                // sends this ad's ID.
                lastAd = currentAdContent.ID;
                SaveContentList();

                // Needs a completed load, because loadedAdBundle and currentAdContent are set
                // through the download delegate.
                activeAdObject = UnityEngine.Object.Instantiate(loadedAdBundle.mainAsset) as GameObject;
                ConcreteAdDisplayer ad = activeAdObject.GetComponent<ConcreteAdDisplayer>();
                if (ad != null)
                {
                    ad.SetConcreteAd(this);
                }
                SetupAd(position, baseLayerOrder, sortingLayer, layer, parent);

			}	
		}

        void SetupAd(Vector2 position, int baseLayerOrder, string sortingLayer, int layer, Transform parent)
        {
            activeAdObject.transform.parent = parent;
            activeAdObject.transform.position = position;
            
            // A null sorting layer or a negative layer leaves the object's existing values
            // unchanged.
            if (sortingLayer != null) 
            {
                activeAdObject.SetSortingLayerRecursively(sortingLayer);
            }
            if (layer >= 0)
            {
                activeAdObject.SetLayerRecursively(layer);
            }

            activeAdObject.AdjustSortingOrderRecursively(baseLayerOrder);
            
            if (DidShow != null)
            {
                DidShow(this, new EventArgs());
            }
        }
		
		/// <summary>
		/// Only deactivates the object; the object and bundle stay for a later Show.
		/// </summary>
		public void Hide() 
		{
			if(activeAdObject != null)
			{
				activeAdObject.SetActive(false);
			}
		}
		
		/// <summary>
		/// WillClose is raised before the object and bundle are released, and DidClose after.
		/// </summary>
		public void CloseAd ()
		{
            if (WillClose != null)
            {
                WillClose(this, new EventArgs());
            }
            
            UnloadAd();
			
            if (DidClose != null)
            {
                DidClose(this, new EventArgs());
            }
		}
		
		public void OnAdClicked(String action)
		{
			if (AdClicked != null)
			{
				AdClicked(this, new AdClickedEventArgs(action));
			}
		}
        
        /// <summary>
        /// Written as alternating key and value strings.
        /// </summary>
        protected override void WriteCustomRequestParameters (ExtendedDataOutputStream stream)
        {
            stream.WriteUTF("adPoint");
            stream.WriteUTF(AdPointName);
            stream.WriteUTF("lastAdID");
            stream.WriteUTF(lastAd.ToString());
        }
        

		protected override ConcreteAdContent GenerateContent (JSONObject obj, out string error)
		{			
			return ConcreteAdContent.GenerateConcreteAd(obj, out error);
		}
        
        protected override string GetContentRequestURL ()
        {
            return ConcreteAdURL;
        }
        
        protected override string GetContentTag ()
        {
            return "ads";
        }

		protected override string GetContentPath ()
		{
			// For example, ad point "Main" gives PersistentDataPath/ConcreteAds/Main.json.
			return System.IO.Path.Combine(System.IO.Path.Combine(ApplicationUtils.PersistentDataPath, "ConcreteAds"), AdPointName+".json");
		}
		
		// Bundle load delegate
		private IGetContentDelegate downloadDelegate;
		
		/// <summary>
		/// Routes bundle-download results back to the owning ConcreteAd. It is created once, on the
		/// first FindAndDownloadAd, and then reused.
		/// </summary>
		private class ConcreteAdDownloadDelegate : IGetContentDelegate
		{
			private ConcreteAd Parent;
			public ConcreteAdDownloadDelegate(ConcreteAd parent)
			{
				Parent = parent;
			}
			
			public void ContentRetrieved (AssetBundle bundle, RemoteContentToken cacheToken)
			{
				Parent.loadedAdBundle = bundle;
				
				Parent.OnAdLoadSucceeded();
			}
			
			public void ContentNotRetrieved (string error)
			{
				Parent.OnAdLoadFailed(error, false);
        }
        
        public void Progress (float percent, int totalSizeInBytes) {
            
        }
        
        /// <summary>
        /// Always true, so a download is never stopped from here.
        /// </summary>
        public bool ShouldContinue (float timeSinceLastUpdate) {
            return true;
        }
		}

		/// <summary>
		/// LoadSuccessful is true on success and on the no-inventory failure, where the list loaded
		/// but no ad qualified. It is false on other failures. Error is null on success.
		/// </summary>
		public class AdLoadEventArgs : EventArgs
		{
			public readonly String Error;
			public Boolean LoadSuccessful;
			
			internal AdLoadEventArgs(String error, Boolean loadSuccessful)
			{
				Error = error;
				LoadSuccessful = loadSuccessful;
			}
		}
		
		public class AdClickedEventArgs : EventArgs
		{
			public readonly String ButtonAction;
			
			public AdClickedEventArgs(String action)
			{
				ButtonAction = action;
			}
		}
	}
}
