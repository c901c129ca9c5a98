/*
 * Once SelectionBubble reports this object's bubble ready, each configured route searches the
 * bubble's registry entry for extraData whose type matches the route's type name. It passes that
 * object[] payload to the route's UnityEvent. A delivered payload is removed from the entry so it
 * is handled once, and types with a registered peer are left in place. The execution order of 1000
 * makes this Start run after components with a lower order.
 */
using CreatorSpace;
using System;
using UnityEngine;
using UnityEngine.Events;

// Routes typed extraData payloads of a selection bubble onto named UnityEvents,
// unless a peer component is registered for that data type.
[DefaultExecutionOrder(1000)]
public class LayoutCompatibilityRouter : MonoBehaviour
{
    [Serializable]
    public class DataRoute
    {
        [Tooltip("Name, FullName, or AssemblyQualifiedName of the extraData Type to intercept.")]
        public string Type;
        public UnityEvent<object[]> Event;
    }

    [SerializeField]
    private DataRoute[] dataRoutes;

    private void Start()
    {
        SelectionBubble.OnBubbleReady(gameObject, Route);
    }

    private void Route(SelectionBubble bubble)
    {
        if (!bubble || dataRoutes == null || dataRoutes.Length == 0) return;

        SelectionBubble.RegistryEntry entry = SelectionBubble.Registry[bubble];
        if (entry == null) return;

        foreach (DataRoute route in dataRoutes)
        {
            if (route == null || string.IsNullOrWhiteSpace(route.Type)) continue;
            // The route's name is trimmed before matching, and only the first entry whose type
            // matches is used.
            if (!TryFindData(entry, route.Type.Trim(), out Type dataType, out object[] data))
                continue;

            // A peer registered for this data type handles it instead.
            if (dataType != null && entry.GetPeer(dataType) != null) continue;

            route.Event?.Invoke(data);
            // Once removed, the data is not found by a later route naming the same type. The
            // removal happens after TryFindData's loop has finished, so the collection is not
            // changed while being enumerated.
            if (dataType != null) entry.Data.Remove(dataType);
        }
    }

    private static bool TryFindData(SelectionBubble.RegistryEntry entry, string typeName,
                                    out Type dataType, out object[] data)
    {
        dataType = null;
        data = null;

        foreach (var keyValue in entry.Data)
        {
            if (keyValue.Key == null || !TypeMatches(keyValue.Key, typeName)) continue;

            dataType = keyValue.Key;
            data = keyValue.Value;
            return true;
        }
        return false;
    }

    // Exact simple, full and assembly-qualified names match first. The remaining comparisons
    // ignore case and the version/culture/public-key text of the assembly-qualified name.
    private static bool TypeMatches(Type type, string typeName)
    {
        if (type.Name == typeName || type.FullName == typeName || type.ToString() == typeName)
            return true;

        string assemblyQualifiedName = type.AssemblyQualifiedName;
        if (string.IsNullOrEmpty(assemblyQualifiedName)) return false;
        if (assemblyQualifiedName == typeName) return true;

        // Example: for an assembly-qualified name of the form "Ns.Foo, MyAsm, Version=...", the
        // first comparison uses "Ns.Foo" and the second "Ns.Foo, MyAsm", both ignoring case. With
        // no second comma, the whole name is compared.
        int firstSeparator = assemblyQualifiedName.IndexOf(',');
        if (firstSeparator < 0) return false;

        string fullName = assemblyQualifiedName.Substring(0, firstSeparator).Trim();
        if (string.Equals(fullName, typeName, StringComparison.OrdinalIgnoreCase))
            return true;

        int secondSeparator = assemblyQualifiedName.IndexOf(',', firstSeparator + 1);
        string assemblyName = secondSeparator < 0
            ? assemblyQualifiedName
            : assemblyQualifiedName.Substring(0, secondSeparator);
        return string.Equals(assemblyName.Trim(), typeName, StringComparison.OrdinalIgnoreCase);
    }
}
