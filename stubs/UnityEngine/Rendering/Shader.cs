// Stands in for UnityEngine.Shader: a named shader (Find always finds one) and stable property ids.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly List<string> names = new List<string>();
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        Shader(string name) { this.name = name; }


        public static Shader Find(string name)
        {
            if (name == null) return null;
            lock (found)
            {
                if (!found.TryGetValue(name, out var s) || s == null) found[name] = s = new Shader(name);
                return s;
            }
        }

        // Ids are handed out once per name and stay the same for the process, as the engine's do for a session.
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) { id = names.Count + 1; ids[name] = id; names.Add(name); }
                return id;
            }
        }
        internal static string IDToName(int id) { lock (ids) return id > 0 && id <= names.Count ? names[id - 1] : "#" + id; }
    }
}
