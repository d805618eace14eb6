/*
 * Level overlay with a text and a fill image clamped to 0–1.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelCircle : MonoBehaviour
{
	public Text LevelDisplay;
	public Image Fill;

	public void SetFill(float fill)
	{
		Fill.fillAmount = Mathf.Clamp01(fill);
	}
}
