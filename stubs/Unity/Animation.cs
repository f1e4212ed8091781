// Stand-in for Unity's Animator, AnimatorStateInfo, AnimatorClipInfo and AnimationClip: the animator holds its
// parameters and the state last played; nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; internal set; } = 1f;
    }

    public struct AnimatorStateInfo
    {
        internal string state;

        public bool IsName(string name) => state == name;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly HashSet<string> triggers = new HashSet<string>();
        string state;
        AnimationClip stateClip;

        public float speed { get; set; } = 1f;
        public bool isInitialized => gameObject.activeInHierarchy;

        public int GetInteger(string name) => ints.TryGetValue(name, out int v) ? v : 0;
        public void SetInteger(string name, int value) => ints[name] = value;
        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetTrigger(string name) => triggers.Add(name);
        public void ResetTrigger(string name) => triggers.Remove(name);

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            state = stateName;
            stateClip = new AnimationClip { name = stateName };
        }

        public void StopPlayback() { }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { state = state };

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) =>
            stateClip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = stateClip } };
    }
}
