/*
 * Shows a static ad whose exit buttons and Escape closing stay disabled for two seconds after
 * Start, until a delayed EnableExit call turns them on. It appears without animation, closes by
 * being destroyed immediately, and forwards named actions to the advertising events.
 */
using Rebar.Sauron;
using UnityEngine;
using UnityEngine.UI;

public class StaticAdDialog : Dialog
{
	public Button[] ExitButtons;

	private bool CanExit;

	protected override void Start()
	{
		base.Start();
		CanCloseWithEscape = false;
		Button[] exitButtons = ExitButtons;
		foreach (Button button in exitButtons)
		{
			button.interactable = false;
		}
		Invoke("EnableExit", 2f);
	}

	private void EnableExit()
	{
		Button[] exitButtons = ExitButtons;
		foreach (Button button in exitButtons)
		{
			button.interactable = true;
			CanCloseWithEscape = true;
		}
	}

	protected override void AnimateIn()
	{
	}

	protected override void AnimateOutAndDestroy()
	{
		Object.Destroy(base.gameObject);
	}

	public void ActivateAction(string action)
	{
		AdvertisingEvents.Instance.ActivateAdvertisingAction(this, action);
	}
}
