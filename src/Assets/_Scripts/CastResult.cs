/*
 * Immutable record of one cast: where the lure landed, the overall, speed and angle accuracy, the
 * hotspot type and the distance. All values are set once in the constructor.
 */
using UnityEngine;

public class CastResult
{
	public CastResult(Vector3 location, float accuracy, int speedAccuracy, int angleAccuracy, HotspotType hotspot, float distance)
	{
		Location = location;
		Accuracy = accuracy;
		SpeedAccuracy = speedAccuracy;
		AngleAccuracy = angleAccuracy;
		Hotspot = hotspot;
		Distance = distance;
	}

	public Vector3 Location { get; private set; }

	public float Accuracy { get; private set; }

	public int SpeedAccuracy { get; private set; }

	public int AngleAccuracy { get; private set; }

	public HotspotType Hotspot { get; private set; }

	public float Distance { get; private set; }
}
