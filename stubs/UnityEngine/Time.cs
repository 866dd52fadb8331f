// Stand-in for the Unity engine: Time, and RunFrame, the stand-in's own frame runner.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }

        public static float time { get; private set; }

        // Stand-in only: advances Time by step, calls Start once on each enabled behaviour
        // before its first Update, then Update on each enabled behaviour.
        public static void RunFrame(float step)
        {
            deltaTime = step;
            time += step;
            List<MonoBehaviour> behaviours;
            lock (MonoBehaviour.all)
            {
                behaviours = new List<MonoBehaviour>(MonoBehaviour.all);
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.enabled && !behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.enabled)
                {
                    behaviour.Call("Update");
                }
            }
        }
    }
}
