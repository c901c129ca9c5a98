// Stands in for UnityEngine.EntityId: the identity of an engine object, as handed to engine calls that take one.
namespace UnityEngine
{
    public struct EntityId
    {
        internal int id;
        public override string ToString() { return id.ToString(); }
    }
}
