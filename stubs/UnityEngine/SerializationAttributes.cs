// Stands in for the Unity engine's serialization and scripting attributes (UnityEngine.Serialization, .Scripting.APIUpdating, .Internal).
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public string oldName { get; }
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
    }
}

namespace UnityEngine.Scripting.APIUpdating
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Delegate)]
    public class MovedFromAttribute : Attribute
    {
        public bool autoUpdateAPI { get; }
        public string sourceNamespace { get; }
        public string sourceAssembly { get; }
        public string sourceClassName { get; }

        public MovedFromAttribute(bool autoUpdateAPI, string sourceNamespace = null, string sourceAssembly = null, string sourceClassName = null)
        {
            this.autoUpdateAPI = autoUpdateAPI;
            this.sourceNamespace = sourceNamespace;
            this.sourceAssembly = sourceAssembly;
            this.sourceClassName = sourceClassName;
        }
    }
}

namespace UnityEngine.Internal
{
    public sealed class ExcludeFromDocsAttribute : Attribute
    {
    }
}
