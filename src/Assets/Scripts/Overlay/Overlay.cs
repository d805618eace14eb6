/*
 * Keeps one overlay (HUD, bottom bar, quest notifier) alive across scene loads and draws its
 * canvases through a dedicated orthographic camera. The first instance to start becomes the
 * singleton and survives loads. Copies arriving with later scenes destroy themselves, hand their
 * Owner scene controller to the survivor and make it rerun NewScene. Overlay scenes such as the
 * shop load additively through LoadOverlay, which first pushes the owner and HUD/bottom bar
 * states. DismissOverlay pops those states and restores the camera and background scene, so each
 * load should be paired with a dismiss.
 */
using UnityEngine;
using System.Collections.Generic;
using Rebar.Sauron;
using Rebar.Config;
using Rebar.Util;

public class Overlay : MonoBehaviour
{
	/// <summary>
	/// Holds the first overlay to be enabled or started; copies that come later forward to it.
	/// </summary>
	private static Overlay Instance = null;
	public static Overlay ActiveOverlay
	{
		get{return Instance;}
	}

	public SceneController Owner;

	public HUDController HUD;
	public BottomBar BottomBar;
    public QuestNotification QuestNotifier;
	
	private ShopController ActiveShop = null;
	private Game CurrentGame;
	
	public Camera OverlayCamera;
	
	private List<OverlayState> PushedStates = null;
	
	private void OnEnable()
	{
		// OnEnable runs before Start, so the singleton is claimed before other scripts' Start
		// methods read ActiveOverlay.
		if (Instance == null)
		{
			Instance = this;
		}
	}
	
	public void SetupForOverlayCamera(params Canvas[] canvases)
	{
		foreach (Canvas c in canvases)
		{
			c.renderMode = RenderMode.ScreenSpaceCamera;
			c.worldCamera = OverlayCamera;
			// Twelve units sits inside the camera's 1–20 clip range set up in Start.
			c.planeDistance = 12;
		}
	}
	
	private void NewScene()
	{
		gameObject.SetActive(true);
		
		BottomBar.NewScene();
		HUD.NewScene();
		SetupAudioListener();
		
		var ev = UnityEngine.EventSystems.EventSystem.current;
		if (ev != null)
		{
			// Scales the drag threshold with screen density, so 192 dpi gives 192/96*10 = 20
			// pixels; an existing larger threshold is never lowered.
			ev.pixelDragThreshold = Mathf.Max(ev.pixelDragThreshold, (int)(Screen.dpi / 96f * 10f));
		}
	}
	
	public void SetupAudioListener()
	{
		if (OverlayCamera)
		{
			// The overlay's listener is on only when the main camera lacks one, so it does not add
			// a second listener next to the scene's.
			OverlayCamera.GetComponent<AudioListener>().enabled = 
				(Camera.main == null || Camera.main.GetComponent<AudioListener>() == null);
		}
	}

	// Use this for initialization
	void Start ()
	{
		// Instance may already be this from OnEnable, which still counts as the first instance.
		if (Instance == null || Instance == this)
		{
			Instance = this;
			DontDestroyOnLoad(gameObject);
			
			//Canvases on the overlay render on top of a camera dedicated to the overlay,
			//but don't rely on the camera existing in the first place.
			//Canvases should always try to reference their overlay camera before using the camera.main object.
			if (!OverlayCamera)
			{
				GameObject obj = new GameObject("Overlay Camera");
				AudioListener l = obj.AddComponent<AudioListener>();
				l.enabled = false;
				
				OverlayCamera = obj.AddComponent<Camera>();
				// A depth-only clear draws the overlay over the scene render without erasing it,
				// and depth 10 renders after lower-depth cameras.
				OverlayCamera.clearFlags = CameraClearFlags.Depth;
				OverlayCamera.depth = 10;
				OverlayCamera.nearClipPlane = 1;
				OverlayCamera.farClipPlane = 20;
				// Renders only the overlay's own layer.
				OverlayCamera.cullingMask = 1 << gameObject.layer;
				OverlayCamera.orthographic = true;
				OverlayCamera.orthographicSize = 8;
				OverlayCamera.transform.SetSiblingIndex(transform.GetSiblingIndex());
				
				
			}
			DontDestroyOnLoad(OverlayCamera.gameObject);
			SetupForOverlayCamera(GetComponent<Canvas>());
			BroadcastMessage("InitializeOverlay", SendMessageOptions.DontRequireReceiver);
			
			AdvertisingEvents.Instance.AppAction += HandleAppAction;
			
			NewScene();
		}
		else
		{
			// A duplicate from a newly loaded scene passes that scene's Owner to the surviving
			// overlay before going away.
			Destroy(gameObject);
			Instance.Owner = Owner;
			Instance.NewScene();
		}
		
		MessageQueue.DialogRoot = Instance.gameObject;
		
		// Overlay scene controllers keep the previous game, so a shop opened over a lake still
		// gets that lake's Game.
		if (Owner is LakeController)
		{
			Instance.CurrentGame = (Owner as LakeController).Game;
		}
		else if (!(Owner is OverlaySceneController))
		{
			Instance.CurrentGame = null;
		}
	}

	void HandleAppAction (object sender, AdvertisingEvents.AdvertisingAppEventArgs e)
	{
		// A "ViewShop" ad action opens the shop at the store item named by ActionInfo and stays
		// unhandled when no such item exists.
		if (e.ActionType == "ViewShop")
		{
			StoreItem item = TackleBox.Instance.Store.Get(e.ActionInfo);
			if (item != null)
			{
				DisplayShop(e.SourceObject.ToString(), item);
				e.Handled = true;
			}
		}
	}

	//Generic back buttons call this.
	public void PressedBack()
	{
		//Overlays receive an escape press to act as a back signal.
		Owner.EscapePressed();
	}
	
	public void PressedShop()
	{
		DisplayShop("ShopButton", null);
	}

	public void DisplayShop(string source, StoreItem toDisplay = null)
	{
		// Only one shop scene is loaded at a time; while one is open it just switches the shown
		// item.
		if (ActiveShop == null)
		{
			LoadOverlay("ShopHome", "ShopSceneLoaded", ShopController.Settings(CurrentGame, source, toDisplay),
				(controller) => {ActiveShop = controller as ShopController;}
				);
		}
		else
		{
			ActiveShop.ShowItem(toDisplay);
		}
	}
	
	public void LoadOverlay(string sceneName, string notificationName, Dictionary<string, object> userInfo = null, System.Action<OverlaySceneController> onLoaded = null)
	{
		// Pushing before the load lets the matching DismissOverlay pop back to the current owner.
		PushState();
		// The callback is registered before LoadLevelAdditive so it catches the notification the
		// loaded scene sends.
		SceneLoadHelper.RunOnLoad(notificationName, (Notification note) =>
		{
			//The scene behind the overlay has its content hidden while the overlay scene is loading.
			//We don't want a loading screen to conflict with the overlay gui.
			Owner.SetSceneContentVisible(false);
			OverlaySceneController controller = note.Sender as OverlaySceneController;
			if (controller.OverlayShouldClearContext)
			{
				// Opaque overlays clear to a solid color that hides the scene; DismissOverlay
				// resets this to Depth.
				OverlayCamera.clearFlags = CameraClearFlags.SolidColor;
			}
			controller.LoadScene(Owner.SaveGame, userInfo);
			if (onLoaded != null)
			{
				onLoaded(controller);
			}
		});
		
		Application.LoadLevelAdditive(sceneName);
	}
	
	public void DismissOverlay(GameObject overlay)
	{
		PopState();
		OverlayCamera.clearFlags = CameraClearFlags.Depth;
		Owner.SetSceneContentVisible(true);
		Destroy(overlay);
		SetupAudioListener();
	}
	
	public void PushState()
	{
		if (PushedStates == null)
		{
			PushedStates = new List<OverlayState>();	
		}
		
		// PushedStates is used as a stack of owners, while the HUD and bottom bar push their own
		// states in step.
		PushedStates.Push(new OverlayState(this));
		
		HUD.PushState();
		BottomBar.PushState();
	}
	
	public void PopState()
	{
		// Popping with nothing pushed does nothing, and the HUD and bottom bar are left alone.
		if (PushedStates == null || PushedStates.Count == 0)
		{
			return;	
		}
		
		OverlayState popped = PushedStates.Pop();
		
		popped.Restore(this);
		
		if (PushedStates.Count == 0)
		{
			PushedStates = null;	
		}
		
		HUD.PopState();
		BottomBar.PopState();
	}

	/// <summary>
	/// Snapshot of the owner at push time; Restore also resets CurrentGame to match it.
	/// </summary>
	struct OverlayState
	{
		SceneController Owner;

		public OverlayState(Overlay overlay)
		{
			Owner = overlay.Owner;
		}
		
		public void Restore(Overlay overlay)
		{
			overlay.Owner = Owner;
			if (Owner is LakeController)
			{
				Instance.CurrentGame = (Owner as LakeController).Game;
			}
			else if (!(Owner is ShopController))
			{
				Instance.CurrentGame = null;
			}
		}
	}
}
