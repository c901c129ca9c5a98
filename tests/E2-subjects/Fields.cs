using System;
using System.Reflection;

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
    }
}
