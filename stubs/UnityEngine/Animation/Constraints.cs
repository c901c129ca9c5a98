// Stands in for UnityEngine.Animations' constraints (Parent, Position, Rotation) and ConstraintSource: they keep their sources and settings; they do not move their transform.
using System.Collections.Generic;

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }

    /// <summary>
    /// No such base class exists in UnityEngine.Animations. There, each constraint is a sealed
    /// Behaviour implementing IConstraint. Here the three constraints share this base.
    /// </summary>
    public abstract class ConstraintBase : Behaviour
    {
        readonly List<ConstraintSource> sources = new List<ConstraintSource>();
        public bool constraintActive { get; set; }
        public bool locked { get; set; }
        public float weight { get; set; } = 1f;
        public int sourceCount { get { return sources.Count; } }
        public int AddSource(ConstraintSource source) { sources.Add(source); return sources.Count - 1; }
        public void RemoveSource(int index) { sources.RemoveAt(index); }
        public ConstraintSource GetSource(int index) { return sources[index]; }
        public void SetSource(int index, ConstraintSource source) { sources[index] = source; }
        public void GetSources(List<ConstraintSource> sources) { sources.Clear(); sources.AddRange(this.sources); }
        public void SetSources(List<ConstraintSource> sources) { this.sources.Clear(); this.sources.AddRange(sources); }
    }

    public class ParentConstraint : ConstraintBase
    {
        public Vector3 rotationAtRest { get; set; }
    }

    public class PositionConstraint : ConstraintBase
    {
        public Vector3 translationOffset { get; set; }
    }

    public class RotationConstraint : ConstraintBase
    {
        public Vector3 rotationOffset { get; set; }
    }
}
