// Stand-in for UnityEngine's Animator and its controllers, written from this project's calls: float parameters,
// an override controller with clips by name, and a current state whose normalizedTime counts up from 0 each time
// a controller is assigned, at one per length of the override clip (one second when none). No pose is computed.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length = 1f;
    }

    public class RuntimeAnimatorController : Object { }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        internal readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();
        internal AnimationClip lastClip;

        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            runtimeAnimatorController = controller;
            if (controller is AnimatorOverrideController o)
            {
                foreach (var pair in o.overrides) overrides[pair.Key] = pair.Value;
                lastClip = o.lastClip;
            }
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimationClip this[string name]
        {
            get => overrides.TryGetValue(name, out var c) ? c : null;
            set { overrides[name] = value; if (value) lastClip = value; }
        }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime;
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        [SerializeField] private RuntimeAnimatorController controller;
        private float stateTime;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => controller;
            set { controller = value; stateTime = 0; }
        }

        public Vector3 velocity => Vector3.zero;
        public Quaternion rootRotation => transform.rotation;

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var clip = (controller as AnimatorOverrideController)?.lastClip;
            return new AnimatorStateInfo { normalizedTime = stateTime / (clip ? clip.length : 1f) };
        }

        /// <summary>Advances the state and hands root motion to OnAnimatorMove, once a frame.</summary>
        internal static void Step()
        {
            foreach (var a in Loop.Live().OfType<Animator>().Where(a => a.enabled).ToList())
            {
                a.stateTime += Time.deltaTime;
                foreach (var c in a.GetComponents<MonoBehaviour>()) if (c.enabled && c.started) Loop.Send(c, "OnAnimatorMove");
            }
        }
    }
}
