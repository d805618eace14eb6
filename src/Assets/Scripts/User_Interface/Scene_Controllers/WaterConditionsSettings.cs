/*
 * Activates only the objects listed for the given water condition and deactivates every other
 * entry's objects, skipping missing ones; an object listed twice ends in its last entry's state.
 */
using System;
using UnityEngine;

public class WaterConditionsSettings : MonoBehaviour
{
	[Serializable]
	public class Settings
	{
		public WaterConditionType WaterCondition;
		public GameObject[] Objects;
	}

	public Settings[] AllSettings;

	public void EnableSettings(WaterConditionType waterCondition)
	{
		foreach (Settings settings in AllSettings)
		{
			bool active = settings.WaterCondition == waterCondition;
			foreach (GameObject o in settings.Objects)
			{
				if (o) o.SetActive(active);
			}
		}
	}
}
