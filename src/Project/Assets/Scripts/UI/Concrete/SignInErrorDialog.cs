/*
 * Exposes the profile name, the last sync time and the second button's label as properties backed
 * by UI text.
 */
using System;
using UnityEngine.UI;

public class SignInErrorDialog : Dialog
{
	public Text CurrentProfileNameTextBox;

	public Text LastSyncedTextBox;

	private DateTime lastSynced;

	public string ProfileName
	{
		get
		{
			return CurrentProfileNameTextBox.text;
		}
		set
		{
			CurrentProfileNameTextBox.text = value;
		}
	}

	public DateTime LastSynced
	{
		get
		{
			return lastSynced;
		}
		set
		{
			lastSynced = value;
			// A default DateTime has year 1, so any year below 2 reads as never; other times use
			// the short "g" format.
			LastSyncedTextBox.text = ((lastSynced.Year >= 2) ? ("Last synced: " + lastSynced.ToString("g")) : "Last synced: never");
		}
	}

	public string DontLoginOptionTitle
	{
		get
		{
			return Buttons[1].GetComponentInChildren<Text>().text;
		}
		set
		{
			Buttons[1].GetComponentInChildren<Text>().text = value;
		}
	}
}
