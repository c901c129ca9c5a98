/*
 * Serializable per-axis X, Y and Z flags, editable in the inspector.
 */
using System;
using UnityEngine;

namespace BRATAREL
{ 
    [System.Serializable] // To show in inspector
    public struct AxisConstraints
    {
        public bool x;
        public bool y;
        public bool z;
    }
} 
