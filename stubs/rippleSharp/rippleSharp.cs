// Stand-in for the rippleSharp water-ripple script: a splash draws no ripples.
using UnityEngine;

public class rippleSharp : MonoBehaviour {
	public void MoveAndSplash(Vector3 position, int strength) {
	}
}
