/*
 * A splash screen that waits one frame, runs InitializationScript, then holds for
 * MinimumSplashDisplayTime. After that it opens the save's first scene, or queues an alert when no
 * save is loaded. Awake turns off the script's own awake initialization so it runs only from the
 * coroutine, and hides the overlay.
 */
using System.Collections;
using Rebar.Util;
using UnityEngine;

public class GameSplashSceneController : MonoBehaviour
{
    public InitializationScript		InitializationScript;
    public float					MinimumSplashDisplayTime;
    public GameObject				LoadingIndicator;

    private void Awake()
    {
        InitializationScript.InitializeOnAwake = false;
        if (Overlay.ActiveOverlay != null) {
            Overlay.ActiveOverlay.gameObject.SetActive(false);
        }
    }

	// Use this for initialization
	void Start ()
    {
        StartCoroutine(StartInitializationAfterDisplayingAFrame());
    }

    void Update()
    {
        // The indicator stays visible until a message queue becomes active.
        LoadingIndicator.SetActive(MessageQueue.ActiveQueue == null);
    }

    IEnumerator StartInitializationAfterDisplayingAFrame()
    {
        // Lets one frame render before initialization starts.
        yield return null;
        if (InitializationScript) InitializationScript.Initialize();
        UserFunnel.LoadingScreenShown();
        if (MinimumSplashDisplayTime > 0f)
        {
            yield return new WaitForSeconds(MinimumSplashDisplayTime);
        }
        else
        {
            // With no minimum time, it still waits a single frame.
            yield return null;
        }
        if (AldedexSaveManager.Instance == null || AldedexSaveManager.Instance.CurrentSaveGame == null) {
            // An empty temporary cache path is treated as an inaccessible file system and gets its
            // own alert text.
            if (string.IsNullOrEmpty(Application.temporaryCachePath)) {
                MessageQueue.GameMessages.QueueAlert("File system could not be accessed. Please consider uninstalling and restarting the device.", "Initialization Error");
            } else {
                MessageQueue.GameMessages.QueueAlert("No data could be loaded. Please consider restarting the device.", "Initialization Error");
            }
        } else {
            AldedexSaveManager.Instance.CurrentSaveGame.Prefs.GotoFirstScene();
        }
	}
}
