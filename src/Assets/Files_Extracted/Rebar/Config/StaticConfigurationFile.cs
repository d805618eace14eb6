/*
 * Loads a property-list text asset from Unity resources and exposes its root dictionary, with a
 * shared copy for staticconfig.plist created on first access.
 */
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Config {
public class StaticConfigurationFile {
	private const string FileName = "staticconfig.plist";

	private static Dictionary<string, object> staticConfig;

	public static Dictionary<string, object> StaticConfig { get {
		// A missing asset leaves the cache null, so each access retries the load.
		if (staticConfig == null) {
			// Instantiate if necessary
			StaticConfigurationFile staticConfigEntry = new StaticConfigurationFile(FileName);
			staticConfig = staticConfigEntry.Configuration;
		}
		return staticConfig;
	} }

	public Dictionary<string, object> Configuration { get; set; }

	public StaticConfigurationFile(string resourceName) {
		TextAsset staticConfigData = (TextAsset)UnityEngine.Resources.Load(resourceName, typeof(TextAsset));
		if (staticConfigData != null) {
			byte[] confData = staticConfigData.bytes;
			PropertyList confPList = new PropertyList(confData, 0, confData.Length);
			// The root must be a dictionary or the cast throws.
			Configuration = (Dictionary<string, object>)confPList.RootObject;
		}
	}
}
}
