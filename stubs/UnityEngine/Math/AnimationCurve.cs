// Stand-in for Unity (UnityEngine): keyframed curve evaluated with Hermite interpolation.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A curve through keys sorted by time; outside the keys it holds the end values.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// Editing an element here changes the curve, since the field and the constructor share the
        /// array; Unity's keys property hands out a copy.
        /// </summary>
        public Keyframe[] keys = new Keyframe[0];

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys ?? new Keyframe[0];
        }

        public int length => keys.Length;

        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0)
            {
                return 0f;
            }
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe k0 = keys[i - 1], k1 = keys[i];
                if (time > k1.time)
                {
                    continue;
                }
                float dt = k1.time - k0.time;
                if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
                {
                    return k0.value;
                }
                float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
                return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * k0.outTangent * dt
                    + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * k1.inTangent * dt;
            }
            return keys[keys.Length - 1].value;
        }
    }
}
