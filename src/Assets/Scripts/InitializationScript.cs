/*
 * Runs the game's one-time start-up when Start fires, unless InitializeOnAwake is off and
 * Initialize is called by hand. The static flag makes only the first call in the process do
 * anything, whichever instance makes it.
 */
using Rebar.Saving;
using Rebar.Util.DesignConsole;
using UnityEngine;

namespace Rebar.Util
{
	public class InitializationScript : MonoBehaviour
	{
		public bool InitializeOnAwake = true;
		public string ContentBucket = "aldedex";

		private static bool initialized;

		private void Start()
		{
			if (InitializeOnAwake)
			{
				Initialize();
			}
		}

		public void Initialize()
		{
			if (initialized)
			{
				return;
			}
			initialized = true;
			Metadata.DeviceNameAtLaunch = SystemInfo.deviceName;

			ThreadingUtil threading = ThreadingUtil.Instance;
			Aragog aragog = Aragog.Instance;

			EvaluatorVariablesInitialization.StaticInitialization();
			AwardDataParser.Instance = new AldedexAwardDataParser();
			TackleBox tackleBox = TackleBox.Instance;

			CurrencyManager.Initialize();
			InventoryManager.Initialize();
			UserFunnel.Initialize();
			RemoteBundleManager.Instance.DefaultBucket = ContentBucket;
			LakeDownloadManager.Initialize();
			AldedexLocalNotifications.Initialize();

			new AldedexSaveManager();
			AldedexSaveManager.Instance.IdentityProvider = IdentityProviderFacebook.Instance;

			GameObject designConsole = new GameObject("DesignConsole", typeof(DesignConsoleToggler));
			// DontDestroyOnLoad keeps the design console toggler alive across scene loads.
			DontDestroyOnLoad(designConsole);

			// Lets other components on this GameObject run their own DoInitialization after the
			// managers above are set up; DontRequireReceiver means no error when none has it.
			SendMessage("DoInitialization", SendMessageOptions.DontRequireReceiver);
		}
	}
}
