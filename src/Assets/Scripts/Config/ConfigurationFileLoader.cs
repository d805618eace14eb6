/*
 * Loads a configuration file of type T from a cached copy under the persistent data path, else
 * from a built-in resource, then downloads a newer revision when the app dictionary's
 * "configuration" entry names one. Cached and downloaded bytes must pass the reader's signature
 * check with the SHA-512 validator; the built-in resource is read without one. Every load goes
 * through SetInstance, which swaps in the new instance and posts ConfigFileLoaded.
 * InitializeConfigurationFile starts this and subscribes to the app configuration notification, so
 * each later app configuration triggers the revision check again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Config
{
	public class ConfigurationFileLoader<T> where T : ConfigurationFile
	{
		public delegate T ConfigurationFileCreator(Dictionary<string, object> root);

		public delegate void MessageDisplayer(string message, string title, string ok, string cancel, Action<bool> onClose);

		public const string ConfigFileLoadedNotification = "ConfigFileLoaded";

		private readonly string tag;
		private readonly IConfigurationFileReader reader;
		private readonly IConfigurationFileValidator validator = new SHA512ConfigurationFileValidator();
		/// <summary>
		/// Both URL formats take the revision as their first format argument.
		/// </summary>
		private readonly string remoteURLFormat;
		private readonly string homeRemoteURLFormat;
		private readonly ConfigurationFileCreator creator;
		private readonly MessageDisplayer messageDisplayer;
		/// <summary>
		/// Keeps repeated initialization from subscribing the observer twice.
		/// </summary>
		private bool observingAppConfig;
		/// <summary>
		/// The revision being downloaded, or -1 when idle; it keeps the revision check from
		/// starting the same download twice.
		/// </summary>
		private int downloadingRevision = -1;

		public ConfigurationFileLoader(string tag, IConfigurationFileReader reader, string remoteURLFormat, string homeRemoteURLFormat, ConfigurationFileCreator creator, MessageDisplayer messageDisplayer)
		{
			this.tag = tag;
			this.reader = reader;
			this.remoteURLFormat = remoteURLFormat;
			this.homeRemoteURLFormat = homeRemoteURLFormat;
			this.creator = creator;
			this.messageDisplayer = messageDisplayer;
		}

		public T Instance { get; private set; }

		public string DefaultURL
		{
			get { return remoteURLFormat; }
		}

		public string TestURL
		{
			get { return homeRemoteURLFormat; }
		}

		private string CachedFilePath
		{
			// With tag "X" and file extension "y", the cache is "X.y" in the persistent data path.
			get { return Path.Combine(ApplicationUtils.PersistentDataPath, tag + "." + reader.FileExtension); }
		}

		public void InitializeConfigurationFile()
		{
			if (!observingAppConfig)
			{
				observingAppConfig = true;
				NotificationCenter.DefaultCenter.AddObserver(AppConfigLoaded, Rebar.Sauron.Sauron.ConfigurationLoadedNotification);
			}
			// Cached copy first, built-in fallback, then the revision check compares against
			// whichever was loaded.
			if (!LoadCachedFile())
			{
				LoadBuiltinFile();
			}
			CheckAppConfigRevision();
		}

		/// <summary>
		/// Deleting the cache keeps the next initialization from loading the old download instead
		/// of the built-in file.
		/// </summary>
		public void ReloadBuiltinConfig()
		{
			if (File.Exists(CachedFilePath))
			{
				File.Delete(CachedFilePath);
			}
			LoadBuiltinFile();
		}

		public void DownloadCurrentRevisionAgain()
		{
			int revision;
			string url;
			if (GetAppConfigRevision(out revision, out url))
			{
				// A URL from the app configuration wins over the format; errors are shown to the
				// player.
				StartDownload(url ?? string.Format(remoteURLFormat, revision), revision, true);
			}
			else
			{
				ShowMessage("The current " + tag + " revision is not known.", "Download Failed");
			}
		}

		public void DownloadTestData(int revision, bool test)
		{
			// The test flag picks the home URL format.
			StartDownload(string.Format(test ? homeRemoteURLFormat : remoteURLFormat, revision), revision, true);
		}

		private void AppConfigLoaded(Notification note)
		{
			CheckAppConfigRevision();
		}

		private void CheckAppConfigRevision()
		{
			int revision;
			string url;
			if (!GetAppConfigRevision(out revision, out url))
			{
				return;
			}
			// With no instance the loaded revision is -1, so any valid revision downloads. With 4
			// loaded and 5 announced, 5 downloads unless 5 is already downloading; with 4 or lower
			// announced, nothing happens.
			int loadedRevision = Instance != null ? Instance.Revision : -1;
			if (revision > loadedRevision && revision != downloadingRevision)
			{
				StartDownload(url ?? string.Format(remoteURLFormat, revision), revision, false);
			}
		}

		/// <summary>
		/// Fails without a Sauron instance, without a configuration dictionary, or when the
		/// revision is missing or negative. An empty URL becomes null so callers fall back to the
		/// format.
		/// </summary>
		private static bool GetAppConfigRevision(out int revision, out string url)
		{
			revision = -1;
			url = null;
			var sauron = Rebar.Sauron.Sauron.Instance;
			if (sauron == null)
			{
				return false;
			}
			var config = sauron.GetAppDictionary().Get<Dictionary<string, object>, string, object>("configuration", null);
			if (config == null)
			{
				return false;
			}
			revision = config.GetValueType<int>("revision", -1);
			url = config.Get("url", (string)null);
			if (string.IsNullOrEmpty(url))
			{
				url = null;
			}
			return revision >= 0;
		}

		private void StartDownload(string url, int revision, bool showErrors)
		{
			downloadingRevision = revision;
			// The download runs as a coroutine with no delay.
			ThreadingUtil.Instance.RunLater(Download(url, revision, showErrors), 0f);
		}

		private IEnumerator Download(string url, int revision, bool showErrors)
		{
			var request = new WWW(url);
			// Polls once per frame until the request finishes.
			while (!request.isDone)
			{
				yield return null;
			}
			// Cleared before the error check, so a failed revision can be tried again at the next
			// revision check.
			downloadingRevision = -1;
			if (!string.IsNullOrEmpty(request.error))
			{
				Debug.LogWarning("Failed to download " + tag + " revision " + revision + " from " + url + ": " + request.error);
				if (showErrors)
				{
					ShowMessage("Failed to download " + tag + " revision " + revision + ": " + request.error, "Download Failed");
				}
				yield break;
			}
			if (!LoadDownloadedFile(request.bytes) && showErrors)
			{
				ShowMessage("The downloaded " + tag + " revision " + revision + " is not valid and was not loaded.", "Download Failed");
			}
		}

		public bool LoadDownloadedFile(byte[] downloaded)
		{
			// Only bytes that validate are written to the cache, signature included, so a later
			// LoadCachedFile can validate them again.
			var root = ReadValidated(downloaded);
			if (root == null)
			{
				Debug.LogError("Refused a downloaded " + tag + " that is not valid");
				return false;
			}
			SaveUtil.WriteAllBytes(CachedFilePath, downloaded);
			SetInstance(root);
			return true;
		}

		private bool LoadCachedFile()
		{
			string path = CachedFilePath;
			if (!File.Exists(path))
			{
				return false;
			}
			var root = ReadValidated(File.ReadAllBytes(path));
			if (root == null)
			{
				Debug.LogWarning("The cached " + tag + " is not valid; deleting it");
				// An invalid cached copy is deleted so later starts fall back to the built-in file
				// at once.
				File.Delete(path);
				return false;
			}
			SetInstance(root);
			return true;
		}

		private void LoadBuiltinFile()
		{
			var asset = Resources.Load(tag) as TextAsset;
			if (asset == null)
			{
				Debug.LogError("No built in " + tag + " file");
				// With no built-in resource, the creator receives a null root.
				SetInstance(null);
				return;
			}
			var root = reader.ReadDictionary(asset.bytes);
			// The text asset is unloaded once its bytes are parsed.
			Resources.UnloadAsset(asset);
			SetInstance(root);
		}

		private Dictionary<string, object> ReadValidated(byte[] file)
		{
			try
			{
				int signatureStart;
				// The reader splits the file and reports where the signature starts; a negative
				// start or a failed check rejects it.
				byte[] data = reader.GetData(file, validator, out signatureStart);
				if (signatureStart < 0 || !validator.Validate(reader, data, signatureStart))
				{
					return null;
				}
				// Only the bytes before the signature are parsed: with a start of 100, bytes 0 to
				// 99.
				byte[] content = new byte[signatureStart];
				Array.Copy(data, content, signatureStart);
				return reader.ReadDictionary(content);
			}
			catch (Exception e)
			{
				Debug.LogWarning("Could not validate " + tag + ": " + e.Message);
				return null;
			}
		}

		private void SetInstance(Dictionary<string, object> root)
		{
			// The new instance is created before the old one is unloaded, so if the creator
			// throws, the old instance stays in place.
			T newInstance = creator(root);
			T oldInstance = Instance;
			if (oldInstance != null)
			{
				oldInstance.Unload();
			}
			Instance = newInstance;
			// The global instance is replaced only when it pointed at this loader's old instance,
			// or both were null.
			if (ConfigurationFile.Instance == oldInstance)
			{
				ConfigurationFile.Instance = newInstance;
			}
			newInstance.Load();
			// Observers are told only after the new instance has loaded.
			NotificationCenter.DefaultCenter.PostNotification(ConfigFileLoadedNotification, this);
		}

		private void ShowMessage(string message, string title)
		{
			if (messageDisplayer != null)
			{
				// Shows an OK-only message with no cancel and ignores the close result; without a
				// displayer nothing is shown.
				messageDisplayer(message, title, "OK", null, ok => { });
			}
		}
	}
}
