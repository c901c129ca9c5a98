// Stands in for UnityEngine.Object: identity, names, destruction with the engine's null semantics, Instantiate and Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        static int nextId;
        /// <summary>
        /// IDs here count up from 1 for every object, whereas Unity gives negative IDs to objects
        /// created at runtime.
        /// </summary>
        readonly int instanceId = System.Threading.Interlocked.Increment(ref nextId);
        internal bool destroyed;
        string objectName;

        /// <summary>
        /// This still returns the stored name after the object is destroyed, where Unity throws a
        /// MissingReferenceException.
        /// </summary>
        public virtual string name { get { return objectName ?? ""; } set { objectName = value; } }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() { return instanceId; }
        public EntityId GetEntityId() { return new EntityId { id = instanceId }; }
        public override int GetHashCode() { return instanceId; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && !IsAlive(this); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        internal static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static implicit operator bool(Object o) { return IsAlive(o); }
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !IsAlive(a), bNull = !IsAlive(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        /// <summary>
        /// allowDestroyingAssets is ignored and an asset is destroyed like any other object, where
        /// Unity refuses to destroy an asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (IsAlive(obj)) obj.DestroyNow(); }

        internal virtual void DestroyNow() { destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)CloneObject(original, parent, worldPositionStays, null, null);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)CloneObject(original, null, false, position, rotation);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)CloneObject(original, parent, false, position, rotation);
        }
        public static Object Instantiate(Object original) { return CloneObject(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return CloneObject(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return CloneObject(original, parent, instantiateInWorldSpace, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return CloneObject(original, null, false, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return CloneObject(original, parent, false, position, rotation); }

        static Object CloneObject(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                Cloner.CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) so.RunCreated();
                return copy;
            }
            GameObject clone = Cloner.CloneHierarchy(sourceGo, out var objectMap);
            clone.name = sourceGo.name + "(Clone)";
            Transform t = clone.transform;
            if (parent != null) t.SetParent(parent, worldPositionStays);
            if (position.HasValue) t.position = position.Value;
            else if (parent != null && !worldPositionStays) { t.localPosition = sourceGo.transform.localPosition; }
            if (rotation.HasValue) t.rotation = rotation.Value;
            clone.ActivateClone(sourceGo.activeSelf);
            return original is GameObject ? clone : (Object)objectMap[original];
        }

        static IEnumerable<Object> Live(bool includeInactive)
        {
            foreach (var go in EngineLoop.AllGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                yield return go;
                foreach (var c in go.ComponentList) yield return c;
            }
            foreach (var so in EngineLoop.AllAssets()) yield return so;
        }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectOfType<T>(false); }
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object { return Live(includeInactive).OfType<T>().FirstOrDefault(); }
        public static Object FindObjectOfType(Type type) { return FindObjectOfType(type, false); }
        public static Object FindObjectOfType(Type type, bool includeInactive) { return Live(includeInactive).FirstOrDefault(type.IsInstanceOfType); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType<T>(false); }
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object { return Live(includeInactive).OfType<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type) { return FindObjectsOfType(type, false); }
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) { return Live(includeInactive).Where(type.IsInstanceOfType).ToArray(); }
        /// <summary>
        /// sortMode is ignored in every overload below, so results come in enumeration order even
        /// for InstanceID, which in Unity sorts them by instance ID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object { return FindObjectsOfType<T>(false); }
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object { return FindObjectsOfType<T>(inactive == FindObjectsInactive.Include); }
        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode) { return FindObjectsOfType(type, false); }
        public static Object[] FindObjectsByType(Type type, FindObjectsInactive inactive, FindObjectsSortMode sortMode) { return FindObjectsOfType(type, inactive == FindObjectsInactive.Include); }
        public static T FindFirstObjectByType<T>() where T : Object { return FindObjectOfType<T>(false); }
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object { return FindObjectOfType<T>(inactive == FindObjectsInactive.Include); }
        public static Object FindFirstObjectByType(Type type) { return FindObjectOfType(type, false); }
        public static T FindAnyObjectByType<T>() where T : Object { return FindObjectOfType<T>(false); }
        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object { return FindObjectOfType<T>(inactive == FindObjectsInactive.Include); }
        public static Object FindAnyObjectByType(Type type) { return FindObjectOfType(type, false); }
    }

    // Copies what the engine serializes (public and [SerializeField] fields), remapping references inside a cloned hierarchy.
    internal static class Cloner
    {
        internal static GameObject CloneHierarchy(GameObject source, out Dictionary<object, object> map)
        {
            map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone = CreateShell(source, null, map, pairs);
            clone.activeSelfRaw = false;
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
            return clone;
        }

        static GameObject CreateShell(GameObject source, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = GameObject.CreateInactiveShell(source.name);
            go.tag = source.tag;
            go.layer = source.layer;
            go.activeSelfRaw = source.activeSelf;
            map[source] = go;
            if (source.transform.GetType() != typeof(Transform))
            {
                go.SwapTransform(source.transform.GetType());
                pairs.Add(new KeyValuePair<Component, Component>(source.transform, go.transform));
            }
            map[source.transform] = go.transform;
            Transform st = source.transform, t = go.transform;
            if (parent != null) t.SetParentRaw(parent);
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            foreach (var c in source.ComponentList)
            {
                if (c is Transform) continue;
                var copy = go.AddComponentShell(c.GetType());
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in st.Children.ToArray()) CreateShell(child.gameObject, t, map, pairs);
            return go;
        }

        internal static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type type = from.GetType(); type != null && type != typeof(Object) && type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f)) continue;
                    f.SetValue(to, CloneValue(f.GetValue(from), map, 0));
                }
            }
            if (from is Behaviour b) ((Behaviour)to).enabledRaw = b.enabled;
        }

        // The engine never leaves a serialized string, list, array or serializable class null on a component or asset.
        internal static void InitSerializedFields(object target, int depth = 0)
        {
            for (Type type = target.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((depth == 0 ? !IsSerialized(f) : f.IsNotSerialized || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true))) || f.GetValue(target) != null) continue;
                    Type ft = f.FieldType;
                    object value = null;
                    if (ft == typeof(string)) value = "";
                    else if (ft.IsArray && ft.GetArrayRank() == 1) value = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(ft);
                    else if (depth < 3 && ft.IsClass && !ft.IsAbstract && ft.IsSerializable && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft) && !ft.IsGenericTypeDefinition && ft.GetConstructor(Type.EmptyTypes) != null && ft != type)
                    {
                        value = Activator.CreateInstance(ft);
                        InitSerializedFields(value, depth + 1);
                    }
                    if (value != null) f.SetValue(target, value);
                }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true);
        }

        static object CloneValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || depth > 8) return value;
            if (t.IsArray)
            {
                var src = (Array)value;
                var dst = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) dst.SetValue(CloneValue(src.GetValue(i), map, depth + 1), i);
                return dst;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var dst = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value) dst.Add(CloneValue(item, map, depth + 1));
                return dst;
            }
            if (t.IsValueType || !t.IsSerializable || t.GetConstructor(Type.EmptyTypes) == null) return value;
            var copy = Activator.CreateInstance(t, true);
            for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                foreach (var f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly) f.SetValue(copy, CloneValue(f.GetValue(value), map, depth + 1));
            return copy;
        }
    }
}
