using System;
using System.Reflection;
using TMPro;
using UnityEngine;

namespace Program.Tests.E2Subjects
{
    // Sets a component's serialized field as the scene would (private [SerializeField] ones included).
    static class Fields
    {
        public static T With<T>(this T target, string field, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var f = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f == null) continue;
                f.SetValue(target, value);
                return target;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        // Gives each unset [SerializeField] engine reference of a component (GameObject, Transform,
        // Material, audio, renderers, texts, buttons...) a child object of its own, as the scene or
        // prefab wires it. References to the project's own classes are left for the test to set.
        public static T Wire<T>(this T target) where T : Component
        {
            for (var type = target.GetType(); type != null && type.Assembly == typeof(AlgebraRobot).Assembly; type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.GetCustomAttribute<SerializeField>() == null) continue;
                    var current = f.GetValue(target);
                    if (current != null && !(current is UnityEngine.Object o && o == null)) continue;
                    var value = Make(f.FieldType, target.transform, f.Name);
                    if (value != null) f.SetValue(target, value);
                }
            return target;
        }

        static object Make(Type t, Transform parent, string name)
        {
            if (t == typeof(Material)) return new Material((Shader)null);
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            if (t == typeof(GameObject)) return go;
            if (t == typeof(Transform)) return go.transform;
            if (t == typeof(Renderer)) t = typeof(MeshRenderer);
            if (t == typeof(TMP_Text)) t = typeof(TextMeshPro);
            if (t == typeof(Collider)) t = typeof(BoxCollider);
            if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t.Assembly != typeof(AlgebraRobot).Assembly) return go.AddComponent(t);
            UnityEngine.Object.DestroyImmediate(go);
            return null;
        }
    }
}
