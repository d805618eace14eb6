/*
 * Sets the attached Text at start to Format, filled with the app's version number, build name and
 * build number.
 */
using UnityEngine;

using UnityEngine.UI;
using Rebar.Sauron;

[RequireComponent(typeof(Text))]
public class VersionInfoTextField : MonoBehaviour {

	[Tooltip("Parameters: version number, build name, build number")]
	public string Format = "Version {0} {1} (Build {2})";

	// Use this for initialization
	void Start () {
		GetComponent<Text>().text = string.Format( this.Format, AppVersion.VersionNumber, AppVersion.BuildName, AppVersion.BuildNumber );
	}
}
