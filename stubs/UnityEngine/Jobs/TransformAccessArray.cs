// Stands in for Unity's job system over transforms: a scheduled job runs at once on the calling thread.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Jobs;

namespace Unity.Jobs
{
    /// <summary>
    /// Schedule runs Execute for indices 0 to length-1 in order before it returns, where the job
    /// system promises no order; so the handle's Complete has nothing to wait for.
    /// </summary>
    public struct JobHandle
    {
        public void Complete() { }
    }
}

namespace UnityEngine.Jobs
{
    public struct TransformAccessArray : System.IDisposable
    {
        private List<Transform> transforms;
        private int maxCapacity;

        public TransformAccessArray(int capacity) { transforms = new List<Transform>(capacity); maxCapacity = capacity; }

        public bool isCreated => transforms != null;
        public int capacity => maxCapacity;
        public int length => transforms?.Count ?? 0;
        public Transform this[int index] => transforms[index];
        public void Add(Transform transform) => transforms.Add(transform);
        public void SetTransforms(Transform[] newTransforms) { transforms.Clear(); transforms.AddRange(newTransforms); }
        public void Dispose() { transforms = null; }
    }

    public struct TransformAccess
    {
        private readonly Transform transform;
        internal TransformAccess(Transform transform) { this.transform = transform; }

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
    }

    public interface IJobParallelForTransform
    {
        void Execute(int index, TransformAccess transform);
    }

    public static class IJobParallelForTransformExtensions
    {
        public static Unity.Jobs.JobHandle Schedule<T>(this T jobData, TransformAccessArray transforms) where T : struct, IJobParallelForTransform
        {
            for (int i = 0; i < transforms.length; i++)
                jobData.Execute(i, new TransformAccess(transforms[i]));
            return default;
        }
    }
}
