// Stands in for UnityEngine.Material: keeps its shader, values and keywords by property name; nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        Shader shaderRaw;

        public Material(Shader shader) { shaderRaw = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source) { CopyPropertiesFromMaterial(source); shaderRaw = source.shaderRaw; name = source.name; }
        Material() { }

        public Shader shader { get { return shaderRaw; } set { shaderRaw = value; } }
        public int renderQueue { get; set; } = -1;
        public bool enableInstancing { get; set; }

        /// <summary>
        /// An unset colour reads white here, and GetColor reads a zero colour for any other name;
        /// in Unity a new material starts with the shader's default for each property.
        /// </summary>
        public Color color { get { return values.TryGetValue("_Color", out var v) && v is Color c ? c : Color.white; } set { values["_Color"] = value; } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public void SetTexture(string name, Texture value) { values[name] = value; }
        public void SetTexture(int nameID, Texture value) { SetTexture(Shader.IDToName(nameID), value); }
        public Texture GetTexture(string name) { return values.TryGetValue(name, out var v) ? v as Texture : null; }
        public Texture GetTexture(int nameID) { return GetTexture(Shader.IDToName(nameID)); }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        // The stand-in shader has every property.
        public bool HasProperty(string name) { return true; }
        public bool HasProperty(int nameID) { return true; }
        public bool HasFloat(string name) { return true; }
        public bool HasFloat(int nameID) { return true; }
        public bool HasVector(string name) { return true; }
        public bool HasVector(int nameID) { return true; }
        public bool HasColor(string name) { return true; }
        public bool HasColor(int nameID) { return true; }

        public void SetColor(string name, Color value) { values[name] = value; }
        public void SetColor(int nameID, Color value) { SetColor(Shader.IDToName(nameID), value); }
        public Color GetColor(string name) { return name == "_Color" ? color : values.TryGetValue(name, out var v) && v is Color c ? c : default(Color); }
        public Color GetColor(int nameID) { return GetColor(Shader.IDToName(nameID)); }
        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetFloat(int nameID, float value) { SetFloat(Shader.IDToName(nameID), value); }
        /// <summary>
        /// Unset floats read 0 and unset vectors read zero here; in Unity they start at the
        /// shader's defaults.
        /// </summary>
        public float GetFloat(string name) { return values.TryGetValue(name, out var v) && v is float f ? f : 0f; }
        public float GetFloat(int nameID) { return GetFloat(Shader.IDToName(nameID)); }
        public void SetInt(string name, int value) { values[name] = (float)value; }
        public void SetInt(int nameID, int value) { SetInt(Shader.IDToName(nameID), value); }
        public void SetInteger(string name, int value) { values[name] = (float)value; }
        public void SetInteger(int nameID, int value) { SetInteger(Shader.IDToName(nameID), value); }
        public void SetVector(string name, Vector4 value) { values[name] = value; }
        public void SetVector(int nameID, Vector4 value) { SetVector(Shader.IDToName(nameID), value); }
        public Vector4 GetVector(string name) { return values.TryGetValue(name, out var v) && v is Vector4 x ? x : default(Vector4); }
        public Vector4 GetVector(int nameID) { return GetVector(Shader.IDToName(nameID)); }
        public void SetTextureOffset(string name, Vector2 value) { values[name + "_Offset"] = value; }
        public Vector2 GetTextureOffset(string name) { return values.TryGetValue(name + "_Offset", out var v) && v is Vector2 x ? x : Vector2.zero; }
        public void SetTextureScale(string name, Vector2 value) { values[name + "_Scale"] = value; }
        public Vector2 GetTextureScale(string name) { return values.TryGetValue(name + "_Scale", out var v) && v is Vector2 x ? x : Vector2.one; }
        public void SetTextureOffset(int nameID, Vector2 value) { SetTextureOffset(Shader.IDToName(nameID), value); }
        public Vector2 GetTextureOffset(int nameID) { return GetTextureOffset(Shader.IDToName(nameID)); }
        public void SetTextureScale(int nameID, Vector2 value) { SetTextureScale(Shader.IDToName(nameID), value); }
        public Vector2 GetTextureScale(int nameID) { return GetTextureScale(Shader.IDToName(nameID)); }

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
        void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            values.Clear(); foreach (var p in mat.values) values[p.Key] = p.Value;
            keywords.Clear(); keywords.UnionWith(mat.keywords);
            renderQueue = mat.renderQueue; enableInstancing = mat.enableInstancing;
        }

        public void Lerp(Material start, Material end, float t)
        {
            foreach (var key in start.values.Keys.Union(end.values.Keys).ToArray())
            {
                start.values.TryGetValue(key, out var a); end.values.TryGetValue(key, out var b);
                if (a is Color ca && b is Color cb) values[key] = Color.Lerp(ca, cb, t);
                else if (a is float fa && b is float fb) values[key] = Mathf.Lerp(fa, fb, t);
            }
        }

        // The copy a renderer hands out from `material`, as the engine does.
        internal Material InstanceCopy() { var m = new Material(this); m.name = name + " (Instance)"; return m; }
    }
}
