/*
 * Base for per-scene controllers. On Awake it announces itself by notification, binds a save game,
 * records the last location and sets the music situation. Update turns an Escape key release into
 * EscapePressed only when nothing else should consume it. Subclasses supply the music situation
 * and notification name, and may override the escape, ticker and design console hooks.
 */
using UnityEngine;
using System.Collections.Generic;
using Rebar.Sauron;
using Rebar.Util;
using Rebar.Util.DesignConsole;

public abstract class SceneController : MonoBehaviour
{
    public const string GlobeMap = "GlobeMap";
    public const string GlobeMapSceneLoaded = GlobeMapController.LoadedNotification;

    private SaveGame saveGame = null;
    public SaveGame SaveGame
    {
        get
        {
            // Falls back to the current save game, with a warning, when read before Awake or
            // LoadScene has assigned one.
            if (saveGame == null)
            {
                Debug.LogWarning("Save game is being accessed before the scene is awoken. Returning the current save game, which may not be what you want.");
                saveGame = AldedexSaveManager.Instance.CurrentSaveGame;
            }
            return saveGame;
        }
        protected set
        {
            saveGame = value;
        }
    }

    public virtual void SetSceneContentVisible(bool visible) { }

    protected virtual void Awake()
    {
        NotificationCenter.DefaultCenter.PostNotification(NotificationName, this);

        // A save game already assigned through LoadScene or the setter is kept. Only a missing one
        // is replaced by the current save.
        if(saveGame == null)
        {
            saveGame = AldedexSaveManager.Instance.CurrentSaveGame;
        }
        saveGame.Prefs.SetLastLocation(this);

        MusicManager.CurrentSituation = MusicSituation;
    }

    public void GotoScene(string sceneName, string notificationName, Dictionary<string, object> userInfo = null)
    {
        SceneLoadHelper.LoadWithBusyIndicator(sceneName, notificationName, SaveGame, userInfo);
    }

    protected virtual void Update()
    {
        // Escape is ignored while a message queue, static dialog or tutorial is active, or when
        // SauronBehaviour reports that it cannot continue.
        if (Input.GetKeyUp(KeyCode.Escape) && MessageQueue.ActiveQueue == null && StaticDialog.ActiveStaticDialog == null && SaveGame.Tutorials.ActiveTutorial == null && SauronBehaviour.EscapePressedCanContinue())
        {
            EscapePressed();
        }
    }

    public virtual void EscapePressed() { }

    public virtual void LoadScene(SaveGame game, Dictionary<string, object> userInfo) { saveGame = game; }

    public virtual ITickerMessageSource GetTickerMessages() 
    {
        return new HintTickerMessageSource(); 
    }
    public virtual bool HasDesignScreen { get { return false; } }
    public virtual DesignConsoleScreen CreateDesignConsoleScreen() { return null; }

    public abstract MusicSituation MusicSituation { get; }
    protected abstract string NotificationName { get; }
}
