// Stand-in for the Unity engine: Mathf, angles in degrees.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

        public static float Max(float a, float b) => a > b ? a : b;

        public static float Round(float f) => (float)Math.Round(f);

        public static float Sign(float f) => f >= 0 ? 1 : -1;

        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp((value - a) / (b - a), 0, 1) : 0;

        public static float Repeat(float t, float length) => Clamp(t - (float)Math.Floor(t / length) * length, 0, length);

        public static float DeltaAngle(float current, float target)
        {
            float delta = Repeat(target - current, 360);
            return delta > 180 ? delta - 360 : delta;
        }

        public static float MoveTowardsAngle(float current, float target, float maxDelta)
        {
            float delta = DeltaAngle(current, target);
            // Within reach, this gives current plus delta, which can be off target by whole turns;
            // Unity gives target itself.
            if (Math.Abs(delta) <= maxDelta)
            {
                return current + delta;
            }
            return current + Sign(delta) * maxDelta;
        }
    }
}
