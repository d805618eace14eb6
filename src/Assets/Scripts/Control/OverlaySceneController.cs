/*
 * Pressing Escape dismisses this controller's game object from the active overlay.
 */
using UnityEngine;

public abstract class OverlaySceneController : SceneController
{
    public abstract bool OverlayShouldClearContext { get; }

    public override void EscapePressed()
    {
        Overlay.ActiveOverlay.DismissOverlay(gameObject);
    }
}
