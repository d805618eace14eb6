/*
 * Holds a SoundCategory, through a plain get/set property, on an object that must also carry an
 * AudioSource.
 */
using Rebar;
using Rebar.Util;
using UnityEngine;

[RequireComponent (typeof (AudioSource))]
public class AudioController : MonoBehaviour
{
	private SoundCategory category;

	public SoundCategory Category
	{
		get
		{
			return category;
		}

		set
		{
			category = value;
		}
	}
}
