// Stands in for UnityEngine.GameObject: holds components, active state, tags and layers; lookups over live objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> ComponentList = new List<Component>();
        internal bool activeSelfRaw = true;
        internal bool dontDestroyOnLoad;
        internal Scene sceneRaw;
        Transform transformRaw;
        string tagRaw = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components) AddComponent(t);
        }
        GameObject(string name, bool activate)
        {
            this.name = name;
            transformRaw = new Transform();
            transformRaw.Attach(this);
            ComponentList.Add(transformRaw);
            sceneRaw = SceneManager.GetActiveScene();
            EngineLoop.Register(this);
        }

        internal static GameObject CreateInactiveShell(string name)
        {
            var go = new GameObject(name, false);
            go.activeSelfRaw = false;
            return go;
        }

        internal void ActivateClone(bool active)
        {
            activeSelfRaw = false;
            SetActive(active);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            Vector3 size = type == PrimitiveType.Plane ? new Vector3(10f, 0f, 10f) : type == PrimitiveType.Quad ? new Vector3(1f, 1f, 0f)
                : type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? new Vector3(1f, 2f, 1f) : Vector3.one;
            var mesh = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder) go.AddComponent<CapsuleCollider>();
            else if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            else go.AddComponent<MeshCollider>().sharedMesh = mesh;
            return go;
        }

        public Transform transform { get { return transformRaw; } }
        public GameObject gameObject { get { return this; } }
        public Scene scene { get { return transformRaw.root.gameObject.dontDestroyOnLoad ? SceneManager.DontDestroyScene : transformRaw.root.gameObject.sceneRaw; } }
        /// <summary>
        /// Any string, including one not in the project's tag list, is stored here, whereas Unity
        /// rejects a tag that is not defined with an error.
        /// </summary>
        public string tag { get { return tagRaw; } set { tagRaw = value ?? "Untagged"; } }
        /// <summary>
        /// Any int is stored here; Unity accepts only layers 0 to 31 and reports an error for other
        /// values.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool activeSelf { get { return activeSelfRaw; } }
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                for (Transform t = transformRaw; t != null; t = t.parent)
                    if (!t.gameObject.activeSelfRaw) return false;
                return true;
            }
        }
        [Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public bool CompareTag(string tag) { return tagRaw == tag; }

        public void SetActive(bool value)
        {
            if (destroyed) return;
            if (activeSelfRaw == value) return;
            var before = Snapshot();
            activeSelfRaw = value;
            EngineLoop.ApplyActivation(before, Snapshot());
        }

        // The objects below this one (itself included) with whether each is active in the hierarchy.
        internal List<KeyValuePair<GameObject, bool>> Snapshot()
        {
            var list = new List<KeyValuePair<GameObject, bool>>();
            Collect(this, list);
            return list;
        }
        static void Collect(GameObject go, List<KeyValuePair<GameObject, bool>> list)
        {
            list.Add(new KeyValuePair<GameObject, bool>(go, go.activeInHierarchy));
            foreach (var child in go.transformRaw.Children.ToArray()) Collect(child.gameObject, list);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            if (destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(componentType))
                return componentType.IsInstanceOfType(transformRaw) ? transformRaw : SwapTransform(componentType);
            var attr = componentType.GetCustomAttributes<RequireComponent>(true);
            foreach (var r in attr)
                foreach (var needed in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (needed != null && !needed.IsAbstract && GetComponent(needed) == null) AddComponent(needed);
            var c = AddComponentShell(componentType);
            EngineLoop.OnComponentAdded(c);
            return c;
        }

        // Like the engine, adding a RectTransform (or a UI component that requires one) replaces the Transform,
        // keeping its local values, its place under the parent and its children; the old Transform is gone.
        internal Transform SwapTransform(Type transformType)
        {
            var replacement = (Transform)Component.Construct(transformType, this);
            transformRaw.MoveInto(replacement);
            ComponentList[ComponentList.IndexOf(transformRaw)] = replacement;
            transformRaw.destroyed = true;
            transformRaw = replacement;
            return replacement;
        }

        internal Component AddComponentShell(Type componentType)
        {
            Component c = Component.Construct(componentType, this);
            ComponentList.Add(c);
            return c;
        }

        internal void RemoveComponent(Component c) { ComponentList.Remove(c); }

        public T GetComponent<T>() { return transformRaw.GetComponent<T>(); }
        public Component GetComponent(Type type) { return transformRaw.GetComponent(type); }
        public Component GetComponent(string type) { return ComponentList.FirstOrDefault(c => c.GetType().Name == type); }
        public bool TryGetComponent<T>(out T component) { return transformRaw.TryGetComponent(out component); }
        public bool TryGetComponent(Type type, out Component component) { return transformRaw.TryGetComponent(type, out component); }
        public T[] GetComponents<T>() { return transformRaw.GetComponents<T>(); }
        public void GetComponents<T>(List<T> results) { transformRaw.GetComponents(results); }
        public Component[] GetComponents(Type type) { return transformRaw.GetComponents(type); }
        public T GetComponentInChildren<T>() { return transformRaw.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return transformRaw.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type type) { return transformRaw.GetComponentInChildren(type); }
        public Component GetComponentInChildren(Type type, bool includeInactive) { return transformRaw.GetComponentInChildren(type, includeInactive); }
        public T[] GetComponentsInChildren<T>() { return transformRaw.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return transformRaw.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(List<T> results) { transformRaw.GetComponentsInChildren(results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { transformRaw.GetComponentsInChildren(includeInactive, results); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return transformRaw.GetComponentsInChildren(type, includeInactive); }
        public T GetComponentInParent<T>() { return transformRaw.GetComponentInParent<T>(); }
        public T GetComponentInParent<T>(bool includeInactive) { return transformRaw.GetComponentInParent<T>(includeInactive); }
        public Component GetComponentInParent(Type type) { return transformRaw.GetComponentInParent(type); }
        public T[] GetComponentsInParent<T>() { return transformRaw.GetComponentsInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return transformRaw.GetComponentsInParent<T>(includeInactive); }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in ComponentList.ToArray())
            {
                if (c is Behaviour b && !b.enabled) continue;
                received |= EngineLoop.CallMessage(c, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored and every level is sent DontRequireReceiver, so no
            // error is ever logged when nothing receives the message, whereas Unity logs one under
            // RequireReceiver.
            for (Transform t = transformRaw; t != null; t = t.parent) t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // As with SendMessageUpwards, options is ignored here, so a broadcast no object
            // receives logs nothing, unlike Unity under RequireReceiver.
            foreach (var pair in Snapshot())
                if (pair.Value) pair.Key.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            EngineLoop.DestroyGameObject(this);
        }

        internal void MarkDestroyed() { destroyed = true; }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split('/');
                foreach (var root in EngineLoop.AllGameObjects().Where(g => g.transform.parent == null && g.activeInHierarchy && g.name == parts[0]))
                {
                    var found = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            return EngineLoop.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        /// <summary>
        /// A tag that is not defined gives null here (or an empty array below), unlike Unity, which
        /// throws a UnityException for an undefined tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) { return EngineLoop.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.CompareTag(tag)); }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return EngineLoop.AllGameObjects().Where(g => g.activeInHierarchy && g.CompareTag(tag)).ToArray(); }
    }
}
