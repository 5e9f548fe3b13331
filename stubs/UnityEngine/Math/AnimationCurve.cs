// Stand-in for the Unity engine: AnimationCurve and Keyframe, a curve evaluated by Hermite interpolation between keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        // Named as the engine writes them in its JSON ("time", "value", "inSlope", "outSlope").
        public float time;
        public float value;
        [SerializeField]
        float inSlope;
        [SerializeField]
        float outSlope;

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            inSlope = inTangent;
            outSlope = outTangent;
        }

        public float inTangent { get { return inSlope; } set { inSlope = value; } }
        public float outTangent { get { return outSlope; } set { outSlope = value; } }
    }

    // Outside its keys the curve holds the first or last value (the engine's default clamp).
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField]
        Keyframe[] m_Curve = new Keyframe[0];

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get { return (Keyframe[])Curve.Clone(); }
            set
            {
                List<Keyframe> sorted = new List<Keyframe>(value ?? new Keyframe[0]);
                sorted.Sort((a, b) => a.time.CompareTo(b.time));
                m_Curve = sorted.ToArray();
            }
        }

        // A curve read from data may come with a null key array.
        Keyframe[] Curve { get { return m_Curve ?? (m_Curve = new Keyframe[0]); } }

        public float Evaluate(float time)
        {
            Keyframe[] curve = Curve;
            if (curve.Length == 0)
            {
                return 0f;
            }
            if (curve.Length == 1 || time <= curve[0].time)
            {
                return curve[0].value;
            }
            Keyframe last = curve[curve.Length - 1];
            if (time >= last.time)
            {
                return last.value;
            }
            int index = 0;
            while (index < curve.Length - 2 && time >= curve[index + 1].time)
            {
                index++;
            }
            return Interpolate(curve[index], curve[index + 1], time);
        }

        static float Interpolate(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                // A constant (stepped) tangent holds the left key's value.
                return k0.value;
            }
            float t = (time - k0.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            float m0 = k0.outTangent * dt;
            float m1 = k1.inTangent * dt;
            return (2f * t3 - 3f * t2 + 1f) * k0.value
                + (t3 - 2f * t2 + t) * m0
                + (t3 - t2) * m1
                + (-2f * t3 + 3f * t2) * k1.value;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }
    }
}
