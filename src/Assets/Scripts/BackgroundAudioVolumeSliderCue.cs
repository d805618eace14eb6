/*
 * While the pointer is held down, switches music to the Fishing situation and enables every
 * AudioSource on this object. On release it switches to MainMenu and disables them again, whatever
 * situation was active before the press.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BackgroundAudioVolumeSliderCue : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	public void OnPointerDown(PointerEventData eventData)
	{
		MusicManager.CurrentSituation = MusicSituation.Fishing;
		foreach (var source in GetComponents<AudioSource>())
		{
			source.enabled = true;
		}
	}
	
	public void OnPointerUp(PointerEventData eventData)
	{
		MusicManager.CurrentSituation = MusicSituation.MainMenu;
		foreach (var source in GetComponents<AudioSource>())
		{
			source.enabled = false;
		}
	}
}
