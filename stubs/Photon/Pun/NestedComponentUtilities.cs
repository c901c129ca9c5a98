// Stands in for Photon.Pun.NestedComponentUtilities: finds the components of a type under a transform, leaving out the
// children that hold a component of the nesting type (they belong to a nested object of their own).
using System.Collections.Generic;
using UnityEngine;

namespace Photon.Pun
{
    public static class NestedComponentUtilities
    {
        public static List<T> GetNestedComponentsInChildren<T, NestedT>(Transform t, List<T> list, bool includeInactive = true)
            where T : class where NestedT : Component
        {
            if (list == null) list = new List<T>();
            else list.Clear();
            Collect<T, NestedT>(t, list, includeInactive);
            return list;
        }

        static void Collect<T, NestedT>(Transform t, List<T> list, bool includeInactive) where T : class where NestedT : Component
        {
            if (!includeInactive && !t.gameObject.activeSelf) return;
            foreach (Component c in t.GetComponents<Component>())
                if (c is T found) list.Add(found);
            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                if (child.GetComponent<NestedT>() != null) continue;
                Collect<T, NestedT>(child, list, includeInactive);
            }
        }
    }
}
