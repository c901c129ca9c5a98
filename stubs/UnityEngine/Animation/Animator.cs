// Stands in for UnityEngine.Animator and its state and parameter types: parameters keep their values by name and by hash, Play keeps the state per layer, and time moves only through Update; no pose is animated.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal int fullPath, shortName;
        internal float time;
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == fullPath || h == shortName; }
        public bool IsTag(string tag) { return false; }
        public int fullPathHash { get { return fullPath; } }
        public int shortNameHash { get { return shortName; } }
        public float normalizedTime { get { return time; } }
        public float length { get { return 1f; } }
    }

    public class Animator : Behaviour
    {
        class Param { public string name; public AnimatorControllerParameterType type; public float value; }
        class LayerState { public int fullPath, shortName; public float time; public float weight; }

        readonly Dictionary<int, Param> parametersRaw = new Dictionary<int, Param>();
        readonly Dictionary<int, LayerState> layers = new Dictionary<int, LayerState>();
        [SerializeField] RuntimeAnimatorController m_Controller;
        [SerializeField] Avatar m_Avatar;
        [SerializeField] bool m_ApplyRootMotion;

        // The engine's hash of a name: CRC-32 of its UTF-8 bytes, the same in every run.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; } }
        public Avatar avatar { get { return m_Avatar; } set { m_Avatar = value; } }
        public bool isHuman { get { return m_Avatar != null && m_Avatar.isHuman; } }
        public bool applyRootMotion { get { return m_ApplyRootMotion; } set { m_ApplyRootMotion = value; } }
        public float speed { get; set; } = 1f;
        public float playbackTime { get; set; } = -1f;
        /// <summary>
        /// This counts up to the highest layer index touched by Play or SetLayerWeight, or gives 1
        /// when none was touched, while the engine counts the controller's layers.
        /// </summary>
        public int layerCount { get { return layers.Count == 0 ? 1 : layers.Keys.Max() + 1; } }
        /// <summary>
        /// Only "Base Layer" is known here, so any other name gives -1.
        /// </summary>
        public int GetLayerIndex(string layerName) { return layerName == "Base Layer" ? 0 : -1; }

        /// <summary>
        /// Setting an unknown parameter creates it here, while the engine knows only its
        /// controller's parameters and warns about others.
        /// </summary>
        Param Find(int id, AnimatorControllerParameterType type, string name)
        {
            if (!parametersRaw.TryGetValue(id, out var p)) parametersRaw[id] = p = new Param { name = name ?? id.ToString(), type = type };
            return p;
        }
        float Read(int id) { return parametersRaw.TryGetValue(id, out var p) ? p.value : 0f; }

        public void SetBool(string name, bool value) { Find(StringToHash(name), AnimatorControllerParameterType.Bool, name).value = value ? 1f : 0f; }
        public void SetBool(int id, bool value) { Find(id, AnimatorControllerParameterType.Bool, null).value = value ? 1f : 0f; }
        public bool GetBool(string name) { return Read(StringToHash(name)) != 0f; }
        public bool GetBool(int id) { return Read(id) != 0f; }
        public void SetFloat(string name, float value) { Find(StringToHash(name), AnimatorControllerParameterType.Float, name).value = value; }
        public void SetFloat(int id, float value) { Find(id, AnimatorControllerParameterType.Float, null).value = value; }
        /// <summary>
        /// Damping is ignored and the value is set at once, while the engine moves toward it over
        /// dampTime.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public float GetFloat(string name) { return Read(StringToHash(name)); }
        public float GetFloat(int id) { return Read(id); }
        public void SetInteger(string name, int value) { Find(StringToHash(name), AnimatorControllerParameterType.Int, name).value = value; }
        public void SetInteger(int id, int value) { Find(id, AnimatorControllerParameterType.Int, null).value = value; }
        public int GetInteger(string name) { return (int)Read(StringToHash(name)); }
        public int GetInteger(int id) { return (int)Read(id); }
        /// <summary>
        /// A trigger stays set until ResetTrigger, while the engine also clears it when a
        /// transition consumes it.
        /// </summary>
        public void SetTrigger(string name) { Find(StringToHash(name), AnimatorControllerParameterType.Trigger, name).value = 1f; }
        public void SetTrigger(int id) { Find(id, AnimatorControllerParameterType.Trigger, null).value = 1f; }
        public void ResetTrigger(string name) { Find(StringToHash(name), AnimatorControllerParameterType.Trigger, name).value = 0f; }
        public void ResetTrigger(int id) { Find(id, AnimatorControllerParameterType.Trigger, null).value = 0f; }

        // The parameters this animator has been given so far (there is no controller asset to list them).
        public AnimatorControllerParameter[] parameters
        {
            get { return parametersRaw.Values.Select(p => new AnimatorControllerParameter { name = p.name, type = p.type }).ToArray(); }
        }

        LayerState Layer(int layer)
        {
            if (layer < 0) layer = 0;
            if (!layers.TryGetValue(layer, out var s)) layers[layer] = s = new LayerState { weight = layer == 0 ? 1f : 0f };
            return s;
        }
        public void SetLayerWeight(int layerIndex, float weight) { if (layerIndex >= 0) Layer(layerIndex).weight = weight; }
        public float GetLayerWeight(int layerIndex) { return layers.TryGetValue(layerIndex, out var s) ? s.weight : layerIndex == 0 ? 1f : 0f; }

        /// <summary>
        /// A layer of -1 plays on layer 0 here, while the engine plays the first state with that
        /// name it finds.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            string shortName = stateName.Contains(".") ? stateName.Substring(stateName.LastIndexOf('.') + 1) : stateName;
            string full = stateName.Contains(".") ? stateName : "Base Layer." + stateName;
            var s = Layer(layer);
            s.shortName = StringToHash(shortName); s.fullPath = StringToHash(full);
            s.time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            var s = Layer(layer);
            s.shortName = stateNameHash; s.fullPath = stateNameHash;
            s.time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            layers.TryGetValue(layerIndex, out var s);
            return s == null ? new AnimatorStateInfo() : new AnimatorStateInfo { fullPath = s.fullPath, shortName = s.shortName, time = s.time };
        }
        /// <summary>
        /// There are never transitions here, so this is always the empty state.
        /// </summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return default(AnimatorStateInfo); }

        // Moves every layer's state on by the given time, as though each state's clip lasted one second (the engine does this each frame; the stand-in only when asked).
        public void Update(float deltaTime) { foreach (var s in layers.Values) s.time += deltaTime * speed; }
        public void Rebind() { layers.Clear(); parametersRaw.Clear(); }

        // A human animator's bone is the child named after it.
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            if (!isHuman || humanBoneId < 0 || humanBoneId >= HumanBodyBones.LastBone) return null;
            string boneName = humanBoneId.ToString();
            return GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == boneName);
        }
    }
}
