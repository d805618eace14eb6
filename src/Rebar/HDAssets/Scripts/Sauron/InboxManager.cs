using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.GZip;

namespace Rebar.Sauron
{
	public class InboxManager : ContentListDownloader<InboxMessage>
	{
		public const string InboxMessagesLoadedNotification = "InboxManagerMessagesReloaded";

		private const string InboxRequestURL = "https://sauron.example/inbox";
		
		private bool checkingForMail;

		// This is meant to either be accessed after setting the Aragog settings, or from a monobehaviour instance. 
		// Accessing this singleton any other way is discouraged as the settings may not be set up correctly as Aragog clears out these fields
		private static InboxManager instance = new InboxManager();
		public static InboxManager Instance
		{
			get { return instance; }
		}

		// Constructor
		private InboxManager()
		{
			// Save/load messages on pause/resume
			Rebar.Util.Aragog.Instance.OnPause += SaveContentList;
			Rebar.Util.Aragog.Instance.OnResume += CheckForMailNow;
			LoadContentListFromDisk();
		}

		// Content generation methods
		protected override InboxMessage GenerateContent(Rebar.Util.JSONObject obj, out String error)
		{
			return InboxMessage.GenerateMessage(obj, out error);
		}

		protected override String GetContentRequestURL()
		{
			return InboxRequestURL;
		}

		protected override String GetContentTag()
		{
			return "messages";
		}

		protected override String GetContentPath()
		{
			return Path.Combine(Rebar.Util.ApplicationUtils.PersistentDataPath, "inbox.json");
		}

		// Check for new messages using Download method
		public void CheckForMailNow()
		{
			if (checkingForMail)
			{
				return;
			}
			
			checkingForMail = true;
			Rebar.Util.ThreadingUtil.Instance.RunLater(DoDownload(), 0);;
		}

		protected override void DownloadCanceled(String error)
		{
			checkingForMail = false;
		}

		protected override void ContentLoadComplete(Rebar.Util.JSONObject sourceObject, bool downloaded)
		{
			if (downloaded)
			{
				checkingForMail = false;
				Rebar.Util.NotificationCenter.DefaultCenter.PostNotification(InboxMessagesLoadedNotification, this);
			}
			else
			{
				foreach(InboxMessage message in ContentList)
				{
					if (message.BundleToken != null)
					{
						// Expire tokens loaded off disk, since we don't know who actually needs them anymore
						message.BundleToken.ExpireToken();
					}
				}
			}
		}

		public List<InboxMessage> GetAvailableMessages()
		{
			List<InboxMessage> available = new List<InboxMessage>(ContentList.Count);
			foreach (InboxMessage message in ContentList)
			{
				if (message.IsAvailable)
				{
					available.Add(message);
				}
			}
			
			return available;
		}
		
		public int CountUnreadMessages()
		{
			int count = 0;
			foreach (InboxMessage message in ContentList)
			{
				if (message.IsAvailable && !message.IsRead)
				{
					++count;
				}
			}
			return count;
		}
	}
}
