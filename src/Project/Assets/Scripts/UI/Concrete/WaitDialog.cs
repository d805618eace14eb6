/*
 * Shows or hides the second button and turns Escape closing on or off together, as one cancel
 * setting.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaitDialog : Dialog
{
	public bool CancelButtonVisible
	{
		get
		{
			return Buttons[1].gameObject.activeSelf;
		}
		set
		{
			Buttons[1].gameObject.SetActive(value);
			CanCloseWithEscape = value;
		}
	}
}
