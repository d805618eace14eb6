// Stand-in for Unity's Standard Assets water: a component that holds its reflection texture size; nothing is rendered.
using UnityEngine;

namespace UnityStandardAssets.Water {
	public class Water : MonoBehaviour {
		public int textureSize = 256;
	}
}
