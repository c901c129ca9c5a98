/*
 * Walks from the runtime type up through its base types, because GetField on a derived type does
 * not return a base class's private fields. The first match is set, and a name found on no type
 * throws MissingFieldException.
 */
using System;
using System.Reflection;

namespace Program.Tests.DInteraction
{
    // Sets a component's serialized private field, as the scene would.
    static class Fields
    {
        public static T With<T>(this T target, string field, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var f = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f == null) continue;
                f.SetValue(target, value);
                return target;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
