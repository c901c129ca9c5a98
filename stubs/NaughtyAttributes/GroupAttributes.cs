// Stands in for NaughtyAttributes' FoldoutAttribute and BoxGroupAttribute: inspector groups of fields.
using System;

namespace NaughtyAttributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class FoldoutAttribute : Attribute
    {
        public string Name { get; private set; }
        public FoldoutAttribute(string name) { Name = name; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class BoxGroupAttribute : Attribute
    {
        public string Name { get; private set; }
        public BoxGroupAttribute(string name = "") { Name = name; }
    }
}
