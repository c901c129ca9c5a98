// Stands in for Unity.Collections' NativeArray<T> and Allocator (a managed array here) and Unity.Burst's BurstCompile attribute.
using System;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] items;

        /// <summary>
        /// The allocator is ignored here; Unity throws for Invalid and None and allocates native
        /// memory.
        /// </summary>
        public NativeArray(int length, Allocator allocator) { items = new T[length]; }

        public bool IsCreated => items != null;
        public int Length => items?.Length ?? 0;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public void Dispose() { items = null; }
    }
}

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class | AttributeTargets.Method)]
    public class BurstCompileAttribute : Attribute { }
}
