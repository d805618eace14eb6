/*
 * Animates an AudioSource's volume along one curve of control points, writing each evaluated value
 * to source.volume.
 */
using UnityEngine;

namespace Rebar.Ui
{
    public class FadeAudioAction : BezierAction
    {
        private bool resetFirstPoint;
        
        private AudioSource source;
        
        public FadeAudioAction(AudioSource source, float duration, float startVolume, float endVolume) : this(source, duration, new float[]{startVolume, endVolume}, false)
        {
            
        }
        
        /// <summary>
        /// The 0 start is a placeholder. With resetFirstPoint set, PrepareForFirstUpdate replaces
        /// it with the source's volume when the action starts, so {0, 1} becomes {0.4, 1} if the
        /// volume is 0.4.
        /// </summary>
        public FadeAudioAction(AudioSource source, float duration, float endVolume) : this(source, duration, new float[]{0.0f, endVolume}, true)
        {

        }

        /// <summary>
        /// Zero duration and a single point, so the volume is set straight to the given value.
        /// </summary>
        public FadeAudioAction(AudioSource source, float volume) : this(source, 0, new float[]{volume}, false)
        {
            
        }

        public FadeAudioAction(AudioSource source, float duration, float[] controlPoints, bool shouldResetFirstPoint) : base(duration, new float[][]{controlPoints})
        {
            this.source = source;
            resetFirstPoint = shouldResetFirstPoint;
        }

        protected override void PrepareForFirstUpdate()
        {
            if (resetFirstPoint)
            {
                ControlPoints[0][0] = source.volume;
            }
        }

        protected override void Update(float[] values)
        {
            source.volume = values[0];
        }
    }
}
