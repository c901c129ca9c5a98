// Stands in for UnityEngine.AnimationClip, RuntimeAnimatorController and AnimatorOverrideController: plain assets that keep their values.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public class RuntimeAnimatorController : Object { }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();

        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        // The clip put in place of the base controller's clip of that name.
        public AnimationClip this[string name]
        {
            get { return overrides.TryGetValue(name, out var c) ? c : null; }
            set { overrides[name] = value; }
        }
    }
}
