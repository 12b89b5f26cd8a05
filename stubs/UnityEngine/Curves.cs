// Stand-in for Unity's AnimationCurve (Hermite keyframes, evaluated for real), Keyframe and Gradient,
// written from the calls in src/.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Keyframe, this stub has no weights or weighted mode, so curves evaluate as
    /// unweighted Hermite segments only.
    /// </summary>
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    /// <summary>
    /// Unlike Unity's AnimationCurve, this stub has no AddKey, MoveKey or wrap modes; keys change
    /// only through the constructor or by assigning keys.
    /// </summary>
    public class AnimationCurve
    {
        Keyframe[] keyframes;
        public AnimationCurve() : this(new Keyframe[0]) { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public Keyframe[] keys
        {
            get => (Keyframe[])keyframes.Clone();
            set => keyframes = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToArray();
        }
        public int length => keyframes.Length;
        public Keyframe this[int index] => keyframes[index];

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        /// <summary>The curve's value at time: Hermite between keys, clamped to the end keys outside.</summary>
        public float Evaluate(float time)
        {
            if (keyframes.Length == 0) return 0f;
            if (time <= keyframes[0].time) return keyframes[0].value;
            var last = keyframes[keyframes.Length - 1];
            if (time >= last.time) return last.value;
            int i = 1;
            while (keyframes[i].time < time) i++;
            Keyframe a = keyframes[i - 1], b = keyframes[i];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
                + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    /// <summary>
    /// Unlike Unity's Gradient, this stub has no mode or SetKeys, so Evaluate always blends
    /// linearly and the key arrays are assigned directly.
    /// </summary>
    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        /// <summary>The colour at time: linear between keys, clamped to the end keys outside.</summary>
        public Color Evaluate(float time)
        {
            var c = Blend(colorKeys.Select(k => (k.time, (Vector4)k.color)), time);
            c.w = Blend(alphaKeys.Select(k => (k.time, new Vector4(k.alpha, 0f, 0f, 0f))), time).x;
            return c;
        }

        static Vector4 Blend(IEnumerable<(float time, Vector4 value)> keys, float time)
        {
            var k = keys.OrderBy(x => x.time).ToArray();
            if (time <= k[0].time) return k[0].value;
            for (int i = 1; i < k.Length; i++)
                if (time <= k[i].time)
                {
                    float t = (time - k[i - 1].time) / (k[i].time - k[i - 1].time);
                    var a = k[i - 1].value; var b = k[i].value;
                    return new Vector4(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t);
                }
            return k[k.Length - 1].value;
        }
    }
}
