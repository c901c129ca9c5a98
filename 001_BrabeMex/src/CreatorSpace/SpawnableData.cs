/*
 * Holds one object's spawn settings: its rigidbody, grab component, bounding collider, pivot, cone
 * angle, bubble size and an optional local-scale range, one component per GameObject.
 */
using Autohand;
using NaughtyAttributes;
using UnityEngine;

namespace CreatorSpace
{
    [DisallowMultipleComponent]
    public sealed class SpawnableData : MonoBehaviour
    {
        public bool hasWiring = false;
        public Rigidbody rigidbody;
        public Grabbable grabbable;
        public Collider bounds;
        public Transform customPivot;
        public float coneAngle;
        public float bubbleSize;

        [Header("Scale Limits")] public bool overrideMaxOrMinScale;

        /// <summary>
        /// Drawn in the Inspector only while overrideMaxOrMinScale is ticked, and it defaults to
        /// local scales from 0.25 up to 10.
        /// </summary>
        [ShowIf("overrideMaxOrMinScale")]
        [Tooltip("X = minimum allowed local scale. Y = maximum allowed local scale.")]
        public Vector2 overriddenMinMaxScale = new Vector2(0.25f, 10);

        /// <summary>
        /// Copies every setting except hasWiring, which keeps this instance's own value. The
        /// component fields receive source's references, so they still point at source's objects.
        /// </summary>
        public void CloneData(SpawnableData source)
        {
            rigidbody = source.rigidbody;
            grabbable = source.grabbable;
            bounds = source.bounds;
            customPivot = source.customPivot;
            coneAngle = source.coneAngle;
            bubbleSize = source.bubbleSize;
            overrideMaxOrMinScale = source.overrideMaxOrMinScale;
            overriddenMinMaxScale = source.overriddenMinMaxScale;
        }
    }
}
