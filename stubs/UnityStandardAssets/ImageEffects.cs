// Stand-in for Unity's Standard Assets image effects: components that hold their settings; nothing is rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects {
	public class VignetteAndChromaticAberration : MonoBehaviour {
	}

	public class DepthOfField : MonoBehaviour {
		public Transform focalTransform;
	}

	public class BlurOptimized : MonoBehaviour {
	}

	public class Twirl : MonoBehaviour {
	}

	public class Vortex : MonoBehaviour {
	}
}
