// Stand-in for UnityEngine.AnimationCurve and Keyframe: Hermite interpolation between keys by their tangents, clamped before the first and after the last key.
using System;
using System.Linq;

namespace UnityEngine
{
    public struct Keyframe
    {
        public Keyframe(float time, float value) : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }

        public float time { get; set; }

        public float value { get; set; }

        public float inTangent { get; set; }

        public float outTangent { get; set; }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] keyframes;

        public AnimationCurve() : this(Array.Empty<Keyframe>())
        {
        }

        public AnimationCurve(params Keyframe[] keys) => keyframes = (keys ?? Array.Empty<Keyframe>()).OrderBy(k => k.time).ToArray();

        /// <summary>
        /// Keyframe weights and the curve's preWrapMode and postWrapMode are not modelled.
        /// Evaluation is always unweighted and clamped at both ends, whereas Unity can also loop or
        /// ping-pong.
        /// </summary>
        public float Evaluate(float time)
        {
            Keyframe[] keys = keyframes;
            if (keys.Length == 0)
            {
                return 0f;
            }
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            if (time >= keys[keys.Length - 1].time)
            {
                return keys[keys.Length - 1].value;
            }
            int i = 1;
            while (keys[i].time < time)
            {
                i++;
            }
            Keyframe a = keys[i - 1], b = keys[i];
            float dt = b.time - a.time;
            if (dt <= 0f || float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
            {
                return a.value;
            }
            float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt +
                   (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * b.inTangent * dt;
        }
    }
}
