// Stand-in for the Unity engine: Animator and AnimatorStateInfo. The states' lengths and loop
// flags, which Unity's controller asset holds, are given through the stand-in-only AddState.
// Crossfade durations are in seconds here.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string name;
        public bool loop;
        public float length;
        public float normalizedTime;

        /// <summary>
        /// IsName matches only the bare state name here; Unity also accepts the layer-qualified
        /// path.
        /// </summary>
        public bool IsName(string name) => name != null && name == this.name;
    }

    public class Animator : Behaviour
    {
        class Layer
        {
            public string state;
            public float start;
            public float duration;
            public float offset;
            public float weight;
        }

        readonly Dictionary<string, AnimatorStateInfo> states = new Dictionary<string, AnimatorStateInfo>();
        readonly Dictionary<int, Layer> layers = new Dictionary<int, Layer>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public bool applyRootMotion;
        public float speed = 1;

        // Stand-in only: a state of the controller asset.
        public void AddState(string name, float length, bool loop)
        {
            states[name] = new AnimatorStateInfo { name = name, length = length, loop = loop };
        }

        Layer GetLayer(int layer)
        {
            if (!layers.TryGetValue(layer, out Layer l))
            {
                layers[layer] = l = new Layer { weight = layer == 0 ? 1 : 0 };
            }
            return l;
        }

        /// <summary>
        /// Any name works here: SetFloat adds it, and GetFloat gives 0 for a name never set. Unity
        /// knows only the controller's parameters and warns on any other name.
        /// </summary>
        public void SetFloat(string name, float value) => floats[name] = value;

        public float GetFloat(string name) => floats.TryGetValue(name, out float value) ? value : 0;

        public void SetLayerWeight(int layer, float weight) => GetLayer(layer).weight = weight;

        public float GetLayerWeight(int layer) => GetLayer(layer).weight;

        public void CrossFade(string stateName, float duration, int layer, float normalizedTime = 0)
        {
            if (stateName == null || !states.ContainsKey(stateName))
            {
                Debug.LogWarning("Animator has no state " + stateName);
                return;
            }
            Layer l = GetLayer(layer);
            l.state = stateName;
            l.start = Time.time;
            l.duration = duration;
            l.offset = normalizedTime;
        }

        public bool IsInTransition(int layer) => Time.time - GetLayer(layer).start < GetLayer(layer).duration;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            Layer l = GetLayer(layer);
            if (l.state == null)
            {
                return new AnimatorStateInfo();
            }
            AnimatorStateInfo info = states[l.state];
            info.normalizedTime = l.offset + (info.length > 0 ? (Time.time - l.start) * speed / info.length : 0);
            return info;
        }
    }
}
