// Stands in for Unity.XR.CoreUtils: GameObject.GetNamedChild.

namespace Unity.XR.CoreUtils
{
    public static class GameObjectExtensions
    {
        // The first descendant (or the object itself) with this name, or null.
        public static UnityEngine.GameObject GetNamedChild(this UnityEngine.GameObject go, string name)
        {
            foreach (var t in go.GetComponentsInChildren<UnityEngine.Transform>(true))
                if (t.name == name) return t.gameObject;
            return null;
        }
    }
}
