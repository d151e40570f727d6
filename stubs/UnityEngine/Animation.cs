// Stand-in for Unity's Animator and legacy Animation: plain state, nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;
        protected internal override void OnCloned(Component original) => bools = new Dictionary<string, bool>(bools);
    }

    public class AnimationState
    {
        public float time, length = 1;
    }

    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public class Animation : Behaviour
    {
        Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        public WrapMode wrapMode;
        public bool isPlaying { get; private set; }
        public bool Play() => isPlaying = true;
        public AnimationState this[string name] => states.TryGetValue(name, out var s) ? s : states[name] = new AnimationState();
        protected internal override void OnCloned(Component original)
        {
            var old = states;
            states = new Dictionary<string, AnimationState>();
            foreach (var p in old)
                states[p.Key] = new AnimationState { time = p.Value.time, length = p.Value.length };
        }
    }
}
