// Stand-in for the Unity engine: AnimationCurve and Keyframe. Evaluate is linear between keys,
// a stand-in's simplification of Unity's smooth tangents.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A Keyframe here holds only a time and a value; Unity's Keyframe also carries in and out
    /// tangents and weights.
    /// </summary>
    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public class AnimationCurve
    {
        readonly List<Keyframe> list = new List<Keyframe>();

        public Keyframe[] keys => list.ToArray();

        public int AddKey(float time, float value)
        {
            int index = list.FindIndex(k => k.time >= time);
            if (index < 0)
            {
                index = list.Count;
            }
            else if (list[index].time == time)
            {
                return -1;
            }
            list.Insert(index, new Keyframe(time, value));
            return index;
        }

        public float Evaluate(float time)
        {
            if (list.Count == 0)
            {
                return 0;
            }
            int next = list.FindIndex(k => k.time > time);
            if (next == 0)
            {
                return list[0].value;
            }
            if (next < 0)
            {
                return list[list.Count - 1].value;
            }
            Keyframe a = list[next - 1], b = list[next];
            return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
        }
    }
}
