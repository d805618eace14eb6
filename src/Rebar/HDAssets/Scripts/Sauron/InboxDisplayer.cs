/*
 * Shows the inbox messages that InboxManager reports as available, with one child object per
 * message under MessageContainer. ShowMessageList first shows every message at once, using a
 * placeholder while its bundle is missing, then downloads the missing bundles one by one and swaps
 * in the real content. The displayers array is indexed like messages and is filled and cleared by
 * MessageDisplayed and MessageHidden. loadingMessageList and reloadMessageList make a refresh that
 * arrives mid-load stop the current pass and run again once it ends.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Rebar.Util;
using ICSharpCode.SharpZipLib.GZip;

namespace Rebar.Sauron
{
	public class InboxDisplayer : MonoBehaviour
	{
		public const string ContactPressedNotification = "InboxDisplayerContactPressed";

		public GameObject MessageContainer;
		public Renderer MessageLayerBase;

		public GameObject LoadingNoActionPrefab;
		public GameObject LoadingActionPrefab;
		public GameObject NoActionPrefab;
		public GameObject ActionPrefab;
		
		public GameObject PushNotificationsOn;
		public GameObject PushNotificationsOff;

		private List<InboxMessage> messages;
		private InboxMessageDisplayer[] displayers;
		private bool loadingMessageList;
		private bool reloadMessageList;

		/// <summary>
		/// Missing inspector fields fall back to this object and its Renderer.
		/// </summary>
		private void Awake()
		{
			if (MessageContainer == null)
			{
				MessageContainer = gameObject;
			}
			if (MessageLayerBase == null)
			{
				MessageLayerBase = MessageContainer.GetComponent<Renderer>();
				if (MessageLayerBase == null)
				{
					Debug.LogWarning("No inbox display layer specified. Messages may be layered incorrectly.");
				}
			}
		}

		// Use this for initialization
		void Start() 
		{
			RefreshMessageList();
			
			// Rebuilds the list whenever InboxManager.Instance posts that its messages were
			// reloaded.
			NotificationCenter.DefaultCenter.AddObserver(note => 
			{
				RefreshMessageList();
			}, InboxManager.InboxMessagesLoadedNotification, InboxManager.Instance, false);
			
			PushNotificationsOn.SetActive(PushManager.Instance.ArePushesEnabled());
			PushNotificationsOff.SetActive(!PushManager.Instance.ArePushesEnabled());
		}
		
		private void OnDestroy()
		{
			NotificationCenter.DefaultCenter.RemoveObserver(this);
		}

		public void TogglePushNotifications(bool isOn)
		{
			PushManager.Instance.SetPushesEnabled(isOn);
			
			// The state is read back from the manager rather than taken from isOn, so the toggles
			// show what was actually applied.
			PushNotificationsOn.SetActive(PushManager.Instance.ArePushesEnabled());
			PushNotificationsOff.SetActive(!PushManager.Instance.ArePushesEnabled());
		}

		public void OpenURL(string URL)
		{
			Application.OpenURL(URL);	
		}

		private void Contact()
		{
			NotificationCenter.DefaultCenter.PostNotification(ContactPressedNotification, this);
			CrashHandler.Instance.ShowFeedback();
		}

		private void RefreshMessageList()
		{
			// A refresh during loading only sets a flag; ShowMessageList stops downloading at its
			// next check and calls this method again when it ends.
			if (loadingMessageList)
			{
				reloadMessageList = true;
				return;
			}
			
			reloadMessageList = false;
			loadingMessageList = true;
			
			// Old entries are dismissed before the arrays are replaced, since the new array no
			// longer refers to them.
			if (displayers != null)
			{
				for (int i = 0; i < displayers.Length; i++)
				{
					if (displayers[i] != null)
					{
						displayers[i].DismissMessage();
					}
				}
			}
			
			messages = InboxManager.Instance.GetAvailableMessages();
			displayers = new InboxMessageDisplayer[messages.Count];
			
			StartCoroutine(ShowMessageList());
		}
		
		private IEnumerator ShowMessageList()
		{
			// Show all headers
			int messageIndex = 0;
			bool[] needToDownload = new bool[messages.Count];
			foreach (InboxMessage message in messages)
			{
				// Example: a message with content that is not cached gets a loading placeholder
				// and is queued for download, one with no content gets a plain placeholder, and a
				// cached one is built right away.
				needToDownload[messageIndex] = message.HasContent && !message.IsContentDownloaded;
				if (!message.HasContent || needToDownload[messageIndex])
				{
					ShowPlaceholder(message, messageIndex, message.HasContent);
				}
				else
				{
					GetContentSimpleDelegate downloadDelegate = new GetContentSimpleDelegate();
					IEnumerator downloader = message.DownloadContent(downloadDelegate);
					// This method will never yield anything
					while (downloader.MoveNext()) {}
					SetupDownloadedMessage(message, downloadDelegate, messageIndex);
				}
				
				++messageIndex;
			}
			
			// Then download all actual messages
			messageIndex = 0;
			foreach (InboxMessage message in messages)
			{
				// Checked before each download, so a pending refresh waits at most for the
				// download already running.
				if (reloadMessageList)
				{
					break;
				}
				
				if (needToDownload[messageIndex])
				{
					GetContentSimpleDelegate downloadDelegate = new GetContentSimpleDelegate();
					
					yield return StartCoroutine(message.DownloadContent(downloadDelegate));
					
					SetupDownloadedMessage(message, downloadDelegate, messageIndex);
				}
				
				++messageIndex;
			}
			
			// Cleared before the reload check so that the recursive RefreshMessageList call can
			// start a new pass.
			loadingMessageList = false;
			if (reloadMessageList)
			{
				RefreshMessageList();
			}
		}
		
		private void SetupDownloadedMessage(InboxMessage message, GetContentSimpleDelegate downloadDelegate, int messageIndex)
		{
			if (downloadDelegate.Error != null)
			{
				Debug.LogError(downloadDelegate.Error);
				if(displayers[messageIndex] != null)
				{
					displayers[messageIndex].DismissMessage();
				}
			}
			else if (downloadDelegate.DownloadedBundle != null && downloadDelegate.DownloadedBundle.mainAsset is GameObject)
			{
				GameObject contentObj = Instantiate(downloadDelegate.DownloadedBundle.mainAsset) as GameObject;
				
				// Get message header object from content and display it
				ShowMessage(message, contentObj, messageIndex);
			}
			// If neither branch left a displayer in this slot, a non-loading placeholder is shown
			// so the message stays listed.
			if (displayers[messageIndex] == null)
			{
				ShowPlaceholder(message, messageIndex, false);
			}
		}

		private void ShowPlaceholder(InboxMessage message, int messageIndex, bool loading)
		{
			// Picks one of four prefabs; for example, loading true with an empty AppAction gives
			// LoadingNoActionPrefab.
			bool hasAction = !string.IsNullOrEmpty(message.AppAction);
			
			// We need to show a placeholder while we wait
			GameObject placeholderPrefab = 
				loading 
				? (!hasAction ? LoadingNoActionPrefab : LoadingActionPrefab) 
				: (!hasAction ? NoActionPrefab : ActionPrefab);
				
			GameObject placeholder = Instantiate(placeholderPrefab) as GameObject;
			
			ShowMessage(message, placeholder, messageIndex);
		}
		
		private void ShowMessage(InboxMessage message, GameObject messageGO, int index)
		{
			if (messageGO != null)
			{
				// Passing false keeps the object's local position, rotation and scale relative to
				// the container.
				messageGO.transform.SetParent(MessageContainer.transform, false);
				
				// Setup the content
				InboxMessageDisplayer disp = messageGO.GetComponent<InboxMessageDisplayer>();
				if(disp != null)
				{
					disp.SetInboxMessage(message);
					disp.DisplayInInbox(this);
				}
				else
				{
					Debug.Log("Inbox message " + message.Title + "(" + message.ID + ") does not contain displayer!");
				}
			}
			else
			{
				Debug.Log("Inbox message " + message.Title + "(" + message.ID + ") does not include a valid message GameObject!");
			}
		}

		public void Close()
		{
			Destroy(gameObject);
		}
		
		// Update is called once per frame
		void Update() 
		{
			if (Input.GetKeyUp(KeyCode.Escape) && SauronBehaviour.EscapePressedCanContinue())
			{
				Close();
			}
		}

		public void MessageDisplayed(InboxMessageDisplayer displayer)
		{
			int index = messages.IndexOf(displayer.Message);
			// A new displayer for the same message replaces the older one and dismisses it.
			if (displayers[index] != null)
			{
				displayers[index].DismissMessage();
			}
			displayers[index] = displayer;
			
			displayer.Message.IsRead = true;
		}
		
		public void MessageHidden(InboxMessageDisplayer displayer)
		{
			int index = messages.IndexOf(displayer.Message);
			// Clears the slot only if this displayer still owns it, so a replaced displayer that
			// hides late does not remove its successor.
			if (displayers[index] == displayer)
			{
				displayers[index] = null;
			}
		}
	}
}
