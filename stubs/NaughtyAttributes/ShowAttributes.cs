// Stands in for NaughtyAttributes' ShowNativePropertyAttribute and ShowNonSerializedFieldAttribute: show a property or a plain field in the inspector.
using System;

namespace NaughtyAttributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class ShowNativePropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class ShowNonSerializedFieldAttribute : Attribute { }
}
