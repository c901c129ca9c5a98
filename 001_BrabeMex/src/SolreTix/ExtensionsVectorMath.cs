/*
 * Line kinds, axis names and range type choices for vector math.
 */
using System;
using UnityEngine;

namespace SolreTix
{
    public enum LineType { Line, Ray, Segment }

    [Serializable]
    public enum MathAxis { X, Y, Z }

    public enum RangeType { Default, Positive, Axis }
}
