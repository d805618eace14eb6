/*
 * Plays button press and release sounds for a UI Selectable, and triggers a haptic effect on
 * release.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIButtonAudioTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
    /// <summary>
    /// Set on pointer down from the button's interactable state and cleared after a click, so a
    /// release sound only follows a press that began on an interactable button.
    /// </summary>
    private bool CanPlay = false;
    public ButtonType Type = ButtonType.Normal;

    public void OnPointerDown(PointerEventData eventData)
    {
        CanPlay = GetComponent<UnityEngine.UI.Selectable>().IsInteractable();
        if (CanPlay)
        {
            // Silent buttons match no case and play nothing.
            switch (Type)
            {
                case ButtonType.LakeIcon:
                case ButtonType.Normal:
                    SoundManager.PlaySound(SoundEffect.UIButtonDown);
                    break;
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (CanPlay)
        {
            switch (Type)
            {
                case ButtonType.LakeIcon:
                case ButtonType.Normal:
                    SoundManager.PlaySound(SoundEffect.UIButtonUp);
                    TouchSense.instance.playBuiltinEffect(1);
                    break;
            }
            CanPlay = false;
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
    }

    public enum ButtonType
    {
        Silent = 0,
        Normal = 1,
        LakeIcon = 2
    }
}
