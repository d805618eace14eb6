/*
 * Activates the ambient sounds and objects of the entry matching the given weather and deactivates
 * all others, skipping missing ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WeatherSettings : MonoBehaviour
{
	[Serializable]
	public class Settings
	{
		public WeatherType Weather;
		public GameObject AmbientSounds;
		public GameObject[] Objects;
	}

	public Settings[] AllSettings;

	public void EnableSettings(WeatherType weather)
	{
		foreach (Settings settings in AllSettings)
		{
			bool active = settings.Weather == weather;
			if (settings.AmbientSounds) settings.AmbientSounds.SetActive(active);
			foreach (GameObject o in settings.Objects)
			{
				if (o) o.SetActive(active);
			}
		}
	}

	public IEnumerable<Settings> GetEnabledSettings(WeatherType weather)
	{
		// Filters lazily by weather on enumeration; it does not look at which objects are active.
		return AllSettings.Where(e => e.Weather == weather);
	}
}
