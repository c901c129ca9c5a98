/*
 * A serializable value snapshot of a position, rotation and scale, built from raw values or copied
 * from a Transform.
 */
using System;
using UnityEngine;

[System.Serializable]
public struct TransformWrapper
{
    public Vector3 Position;
    public Quaternion Rotation;
    public Vector3 Scale;

    public TransformWrapper(Vector3 position, Quaternion rotation, Vector3 scale)
    {
        this.Position = position;
        this.Rotation = rotation;
        this.Scale = scale;
    }

    public TransformWrapper(Vector3 position, Quaternion rotation)
    {
        this.Position = position;
        this.Rotation = rotation;
        this.Scale = Vector3.one;
    }

    /// <summary>
    /// Reads local values, not world values, so the snapshot is relative to the parent.
    /// </summary>
    public TransformWrapper(Transform transform)
    {
        this.Position = transform.localPosition;
        this.Rotation = transform.localRotation;
        this.Scale = transform.localScale;
    }
}
