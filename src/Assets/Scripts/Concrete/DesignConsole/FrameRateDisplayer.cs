/*
 * Shows a smoothed frames-per-second figure in a UI Text, easing toward each frame's instant rate
 * and rewriting the text only when the rounded value changes.
 */
namespace Rebar.Util.DesignConsole {
    using UnityEngine;
    using UnityEngine.UI;

    using Object = UnityEngine.Object;

    public class FrameRateDisplayer : MonoBehaviour {
        private float frameRate;
        public Text textBox;
        private int lastFrameRate;

        private void Start () {
            this.frameRate = Application.targetFrameRate;
        }

        private void Update () {
            var delta = Time.unscaledDeltaTime;
            var value = 1.0f/delta;

            // Exponential smoothing with a 0.2 s time constant: at 60 fps the step is
            // 0.0167/0.2167, about 0.077 of the gap.
            this.frameRate += delta/(delta + .2f)*(value - this.frameRate);
            var frameRateRounded = (int)Mathf.Round(this.frameRate);

            if (frameRateRounded != this.lastFrameRate) {
                this.lastFrameRate = frameRateRounded;
                this.textBox.text = frameRateRounded + " fps";
            }
        }
    }
}
