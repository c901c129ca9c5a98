// Stands in for UnityEngine.MaterialPropertyBlock: per-renderer values, kept by property name.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool isEmpty { get { return values.Count == 0; } }
        public void Clear() { values.Clear(); }
        public bool HasProperty(string name) { return values.ContainsKey(name); }
        public bool HasProperty(int nameID) { return HasProperty(Shader.IDToName(nameID)); }
        public void SetColor(string name, Color value) { values[name] = value; }
        public void SetColor(int nameID, Color value) { SetColor(Shader.IDToName(nameID), value); }
        public Color GetColor(string name) { return values.TryGetValue(name, out var v) && v is Color c ? c : default(Color); }
        public Color GetColor(int nameID) { return GetColor(Shader.IDToName(nameID)); }
    }
}
