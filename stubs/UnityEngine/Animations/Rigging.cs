// Stands in for UnityEngine.Animations.Rigging (Rig, RigBuilder, RigLayer, MultiAimConstraint and its data): they keep what they are set to; no pose is solved.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Animations.Rigging
{
    public class Rig : MonoBehaviour
    {
        float weightRaw = 1f;
        public float weight { get { return weightRaw; } set { weightRaw = Mathf.Clamp01(value); } }
    }

    public class RigLayer
    {
        public Rig rig { get; private set; }
        public bool active { get; set; }
        public RigLayer(Rig rig, bool active = true) { this.rig = rig; this.active = active; }
    }

    public class RigBuilder : MonoBehaviour
    {
        public List<RigLayer> layers { get; set; } = new List<RigLayer>();

        // Building keeps the layers as they are: the stand-in has no animation stream to bind them to.
        public bool Build() { return isActiveAndEnabled; }
    }

    public struct WeightedTransform
    {
        public Transform transform;
        public float weight;
        public WeightedTransform(Transform transform, float weight) { this.transform = transform; this.weight = weight; }
    }

    public struct WeightedTransformArray : IEnumerable<WeightedTransform>
    {
        /// <summary>
        /// There is no cap on the number of items, and copies of this struct share one list once
        /// Add has created it. Unity's WeightedTransformArray holds at most eight items inline, so
        /// its copies are independent and a ninth Add throws.
        /// </summary>
        List<WeightedTransform> items;
        public int Count { get { return items == null ? 0 : items.Count; } }
        public WeightedTransform this[int index] { get { return items[index]; } set { items[index] = value; } }
        public void Add(WeightedTransform value) { (items ?? (items = new List<WeightedTransform>())).Add(value); }
        public IEnumerator<WeightedTransform> GetEnumerator() { return (items ?? new List<WeightedTransform>()).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public struct MultiAimConstraintData
    {
        public enum Axis { X, X_NEG, Y, Y_NEG, Z, Z_NEG }
        public enum WorldUpType { None, SceneUp, ObjectUp, ObjectRotationUp, Vector }

        public Transform constrainedObject { get; set; }
        public WeightedTransformArray sourceObjects { get; set; }
        public Axis aimAxis { get; set; }
        public Axis upAxis { get; set; }
        public bool constrainedXAxis { get; set; }
        public bool constrainedYAxis { get; set; }
        public bool constrainedZAxis { get; set; }
        public Axis worldUpAxis { get; set; }
        public WorldUpType worldUpType { get; set; }
        public bool maintainOffset { get; set; }
        public Vector3 offset { get; set; }
        public Vector2 limits { get; set; }
    }

    public class MultiAimConstraint : MonoBehaviour
    {
        float weightRaw = 1f;
        public MultiAimConstraintData data;
        public float weight { get { return weightRaw; } set { weightRaw = Mathf.Clamp01(value); } }
    }
}
